/*
 * Runs one session of the client from the command line: it points a KNmRcesa at the host:port and
 * service in args[0] and args[1], logs in with the user and password in args[2] and args[3], then
 * prints the server date, a records packet, an SQL result and a Generic result. A refused login
 * prints the error and returns 1; otherwise it returns 0, and the component is disposed on both
 * paths.
 */
namespace Example
{
    using System;
    using System.Text;
    using KNmRcesaBD;

    /// <summary>
    /// Does the Windows client's part: Example.exe host:port service user password.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var server = new KNmRcesa();
            server.Set_Appserver(args[0], args[1]);
            object loginOut;
            string error;
            if (server.ProgramLogin(new object[] { args[2], args[3] }, out loginOut, out error) != 0)
            {
                Console.WriteLine("ProgramLogin: " + error);
                server.Dispose();
                return 1;
            }
            Console.WriteLine("BuscarFechaServidor: " + server.BuscarFechaServidor());

            int recsOut;
            // The tests expect DBNull parameters to reach the server as one empty string.
            object param = DBNull.Value, ownerData = "example";
            object records = server.AS_GetRecords("Clientes", -1, out recsOut, 0, "select * from clientes", ref param, ref ownerData);
            Console.WriteLine("AS_GetRecords: " + Encoding.UTF8.GetString((byte[])records));

            object sqlOut;
            int sqlResult = server.EjecutarSQL(new object[] { "update clientes set activo = 1" }, out sqlOut, out error);
            Console.WriteLine("EjecutarSQL: " + sqlResult + " " + ((object[])sqlOut)[0]);

            object genericOut;
            int genericResult = server.Generic(new object[] { "Consulta", 42 }, out genericOut);
            Console.WriteLine("Generic: " + genericResult + " " + ((object[])genericOut)[0]);

            server.Dispose();
            return 0;
        }
    }
}
