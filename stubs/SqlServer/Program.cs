// A stand-in for SQL Server, for running the library's SqlClient provider where no SQL Server can be
// had: it listens on 127.0.0.1 and hands every statement to SQLite. Not SQL Server itself.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    /// <summary>
    /// Starts the stand-in for SQL Server: dotnet run --project stubs/SqlServer -- PORT FILE
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + args[0] + " with SQLite file " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Listens on 127.0.0.1 at port and serves each client on a thread of its own, with its own
        /// connection to the SQLite file. Returns once the port is open.
        /// </summary>
        public static void Start(int port, string file)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.NoDelay = true;
                    new Thread(() => new TdsSession(client, file).Serve()) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
        }
    }
}
