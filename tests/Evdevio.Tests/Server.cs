using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Evdevio.Tests
{
    // The replacement backend on this machine, started once for the tests; keeps the outbox lines it prints.
    public static class Server
    {
        static readonly object chiave = new object();
        static string indirizzo;
        public static readonly List<string> Outbox = new List<string>();

        public static string Indirizzo
        {
            get
            {
                lock (chiave)
                {
                    if (indirizzo == null)
                        Avvia();
                    return indirizzo;
                }
            }
        }

        static void Avvia()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var porta = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var dll = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/Server/bin/Debug/net10.0/Server.dll"));
            var processo = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --urls http://127.0.0.1:{porta}") { RedirectStandardOutput = true });
            var pronto = new ManualResetEventSlim();
            processo.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null)
                    return;
                lock (Outbox)
                    if (e.Data.StartsWith("outbox: "))
                        Outbox.Add(e.Data);
                pronto.Set();
            };
            processo.BeginOutputReadLine();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => processo.Kill();
            pronto.Wait(TimeSpan.FromSeconds(60));
            indirizzo = "http://127.0.0.1:" + porta;
        }

        public static string UltimoMessaggio(string destinatario)
        {
            Thread.Sleep(200);
            lock (Outbox)
                return Outbox.FindLast(l => l.Contains(destinatario));
        }
    }
}
