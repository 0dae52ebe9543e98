using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Evdevio.Tests
{
    // Azurite and the replacement backend on this machine, started for the tests; the server keeps the outbox lines it prints.
    public sealed class Server
    {
        static readonly string radice = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        static readonly object chiave = new object();
        static string blob;
        static Server predefinito;

        public readonly List<string> Outbox = new List<string>();
        public string Indirizzo { get; }

        public static Server Predefinito
        {
            get
            {
                lock (chiave)
                    return predefinito ?? (predefinito = new Server(null));
            }
        }

        public static string Storage => Blob;

        static string Blob
        {
            get
            {
                lock (chiave)
                {
                    if (blob == null)
                    {
                        var porta = PortaLibera();
                        Avvia($"{radice}/stubs/node_modules/.bin/azurite-blob", $"--blobHost 127.0.0.1 --blobPort {porta} --location \"{Path.Combine(Path.GetTempPath(), "evdevio-azurite-" + porta)}\" --skipApiVersionCheck --loose --disableTelemetry --silent", null);
                        for (var i = 0; i < 600 && !Risponde(porta); i++)
                            Thread.Sleep(100);
                        blob = $"http://127.0.0.1:{porta}/devstoreaccount1";
                    }
                    return blob;
                }
            }
        }

        // A server with the shop's data file, or with the data changed by the test.
        public Server(Func<string, string> modificaDati)
        {
            var dati = "";
            if (modificaDati != null)
            {
                dati = Path.Combine(Path.GetTempPath(), "evdevio-dati-" + Guid.NewGuid().ToString("N") + ".json");
                File.WriteAllText(dati, modificaDati(File.ReadAllText(Path.Combine(radice, "stubs/Server/dati.json"))));
                dati = $" --dati \"{dati}\"";
            }
            var porta = PortaLibera();
            var pronto = new ManualResetEventSlim();
            Avvia("dotnet", $"\"{radice}/stubs/Server/bin/Debug/net10.0/Server.dll\" --urls http://127.0.0.1:{porta} --blob {Blob}{dati}", riga =>
            {
                lock (Outbox)
                    if (riga.StartsWith("outbox: "))
                        Outbox.Add(riga);
                pronto.Set();
            });
            pronto.Wait(TimeSpan.FromSeconds(60));
            Indirizzo = "http://127.0.0.1:" + porta;
        }

        public string UltimoMessaggio(string destinatario)
        {
            Thread.Sleep(200);
            lock (Outbox)
                return Outbox.FindLast(l => l.Contains(destinatario));
        }

        public string Chiama(string funzione, string json)
        {
            using (var client = new HttpClient())
                return client.PostAsync(Indirizzo + "/api/" + funzione, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        }

        static readonly List<Process> processi = new List<Process>();

        static void Avvia(string programma, string argomenti, Action<string> riga)
        {
            var processo = Process.Start(new ProcessStartInfo(programma, argomenti) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false });
            processo.OutputDataReceived += (s, e) => { if (e.Data != null) riga?.Invoke(e.Data); };
            processo.BeginOutputReadLine();
            processo.BeginErrorReadLine();
            lock (processi)
                processi.Add(processo);
        }

        // At the end of the tests: nothing they started is left running.
        public static void Ferma()
        {
            lock (processi)
                foreach (var processo in processi)
                    processo.Kill(true);
        }

        internal static int PortaLibera()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var porta = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return porta;
        }

        static bool Risponde(int porta)
        {
            try
            {
                using (new TcpClient("127.0.0.1", porta))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
