namespace AppServer
{
    using System;
    using System.Threading;

    /// <summary>
    /// Starts the stand-in application server: AppServer.exe [port] [name], 8523 and AppServer by
    /// default. It runs until it is stopped, without reading standard input.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            string name = args.Length > 1 ? args[1] : "AppServer";
            AppServerService.Start(port, name);
            Console.WriteLine("Listening on net.tcp://localhost:" + port + "/" + name);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
