// Stand-in for the application server, a whole program of its own that is not rebuilt here. It
// serves the KNmRcesaBD contract so that the component's code runs end to end: each operation
// prints its name and what it got, and answers from that input and from its session's login.
namespace AppServer
{
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.Text;
    using System.Threading;
    using KNmRcesaBD.ServiceReference;

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class AppServerService : IAppServerService
    {
        private static int sessions;

        /// <summary>
        /// Milliseconds that every call waits, after it is printed, before it answers; 0 unless set.
        /// </summary>
        public static int Delay;

        /// <summary>
        /// Set by a successful ProgramLogin; every operation but BuscarFechaServidor needs it.
        /// </summary>
        private string user;
        private int session;

        public static ServiceHost Start(int port, string name)
        {
            var host = new ServiceHost(typeof(AppServerService));
            host.AddServiceEndpoint(typeof(IAppServerService), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + port + "/" + name);
            host.Open();
            return host;
        }

        /// <summary>
        /// Prints the call, refuses it with a fault when the session has not logged in or an AS_
        /// call names no provider, and returns the session's answer: who asked and what arrived.
        /// </summary>
        private string Call(string operation, params object[] input)
        {
            string shown = operation + " " + string.Join(" ", input.Select(Show));
            Console.WriteLine(shown);
            Thread.Sleep(Delay);
            if (user == null)
                throw new FaultException(operation + " refused: the session has not logged in");
            if (operation.StartsWith("AS_") && input.Length > 0 && string.IsNullOrEmpty((string)input[0]))
                throw new FaultException(operation + " refused: no ProviderName");
            return "session " + session + " user " + user + ": " + shown;
        }

        private static string Show(object value)
        {
            if (value == null) return "null";
            if (value is string) return "'" + value + "'";
            if (value is byte[]) return "<" + Encoding.UTF8.GetString((byte[])value) + ">";
            if (value is object[]) return "{ " + string.Join(", ", ((object[])value).Select(Show)) + " }";
            return value.ToString();
        }

        private static byte[] Packet(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            string answer = Call("AS_ApplyUpdates", ProviderName, Delta, MaxErrors, OwnerData);
            // A delta applies whole; an empty one is one error, sent back as the error packet.
            ErrorCount = Delta is byte[] && ((byte[])Delta).Length > 0 ? 0 : 1;
            return ErrorCount == 0 ? null : Packet(answer);
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            string answer = Call("AS_GetRecords", ProviderName, Count, Options, CommandText, Params, OwnerData);
            RecsOut = 1;
            return Packet(answer);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Call("AS_DataRequest", ProviderName, Data);
        }

        public object AS_GetProviderNames()
        {
            return Call("AS_GetProviderNames");
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Packet(Call("AS_GetParams", ProviderName, OwnerData));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            return Packet(Call("AS_RowRequest", ProviderName, Row, RequestType, OwnerData));
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Call("AS_Execute", ProviderName, CommandText, Params, OwnerData);
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Console.WriteLine("ProgramLogin " + Show(pDataIN));
            pDataOUT = pDataIN;
            if (pDataIN == null || pDataIN.Length == 0 || string.IsNullOrEmpty(pDataIN[0] as string))
            {
                pStError = "login refused: no user";
                return 1;
            }
            user = (string)pDataIN[0];
            session = Interlocked.Increment(ref sessions);
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            pDataOUT = new object[] { Call("Generic", (object)pDataIN) };
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            Console.WriteLine("BuscarFechaServidor");
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Call("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            Call("BuscarPathProgramaArreglo", pArrPrograma, pStParams, pStTipUsua, pStCodUsua);
            pDataOUT = pArrPrograma.Select(p => (object)(pStTipUsua + "/" + pStCodUsua + "/" + p + "?" + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            Call("GenerarRMT", (object)pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Call("AsignaEmpresa", (object)pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { Call("EjecutarSQL", (object)pDataIN) };
            pStError = "";
            return 0;
        }
    }
}
