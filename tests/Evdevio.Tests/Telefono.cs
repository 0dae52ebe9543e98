using System;
using System.Collections.Generic;
using System.IO;
using Evdevio.Droid;
using StandIn;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evdevio.Tests
{
    [CollectionDefinition("Telefono")]
    public sealed class ServiziDeiTest : ICollectionFixture<ServiziDeiTest>, IDisposable
    {
        public void Dispose() => Server.Ferma();
    }

    // A stand-in phone for one test: its own storage, the lines its screen shows, the user's answers.
    public sealed class Telefono
    {
        public readonly List<string> Schermo = new List<string>();
        public readonly Queue<string> Risposte = new Queue<string>();
        public MainActivity Activity { get; private set; }

        public Telefono(string cartella = null, Server server = null)
        {
            Cartella = cartella ?? Path.Combine(Path.GetTempPath(), "evdevio-test-" + Guid.NewGuid().ToString("N"));
            Server = server ?? Server.Predefinito;
        }

        public Server Server { get; }

        public string Cartella { get; }

        public Telefono Avvia()
        {
            Phone.DataFolder = Cartella;
            Evdevio.Helpers.Settings.IndirizzoServer = indirizzo ?? Server.Indirizzo;
            Evdevio.Helpers.Settings.IndirizzoStorage = Server.Storage;
            Phone.Screen = (riga, chiede) =>
            {
                Schermo.Add(riga);
                return chiede && Risposte.Count > 0 ? Risposte.Dequeue() : null;
            };
            Activity = new MainActivity();
            Activity.Create();
            Phone.RunUntilIdle();
            return this;
        }

        System.Threading.Timer rete;
        string indirizzo;

        // The network drops for a second, from now or from the start: what the phone sends meanwhile reaches a port where nothing listens.
        public void SenzaReteUnAttimo()
        {
            Evdevio.Helpers.Settings.IndirizzoServer = indirizzo = "http://127.0.0.1:" + Server.PortaLibera();
            rete = new System.Threading.Timer(_ => Evdevio.Helpers.Settings.IndirizzoServer = indirizzo = Server.Indirizzo, null, 1000, System.Threading.Timeout.Infinite);
        }

        public Page Pagina => Application.Current.CurrentPage;

        public T ViewModel<T>() => Assert.IsType<T>(Pagina.BindingContext);

        public void Attendi() => Phone.RunUntilIdle();

        // The result of an async call of the app, whose continuations run on the phone's main thread.
        public T Attendi<T>(System.Threading.Tasks.Task<T> lavoro)
        {
            do
                Phone.RunUntilIdle();
            while (!lavoro.IsCompleted); // a retry's wait leaves the phone idle before the call ends
            return lavoro.Result;
        }
    }
}
