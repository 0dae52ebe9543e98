// Stand-in for the shop's backend (Azure Functions): ChiediSAS, the SAS URL of the blob container
// "barbershop", here on Azurite (development account devstoreaccount1), made with Azure.Storage.Blobs.
using Azure.Storage.Blobs;
using Azure.Storage.Sas;

namespace Server
{
    public static class FunzioniBlob
    {
        const string ChiaveAzurite = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";

        // --blob: Azurite's blob endpoint (http://127.0.0.1:10000/devstoreaccount1) or a whole connection string.
        public static string Collegamento { get; set; }

        static bool contenitoreCreato;

        public static void Aggiungi(Dictionary<string, Funzione> funzioni)
        {
            funzioni["ChiediSAS"] = ChiediSAS;
        }

        // tipo R read, L list, W write (upload), D delete. Answer: the container's full URL with the SAS,
        // which the app passes to new BlobContainerClient(new Uri(url)). Every kind can also read,
        // so a blob's Exists() works whichever SAS the app holds last.
        static object ChiediSAS(Archivio dati, Richiesta r)
        {
            var permessi = r["tipo"].Trim().ToUpperInvariant() switch
            {
                "R" => BlobContainerSasPermissions.Read,
                "L" => BlobContainerSasPermissions.Read | BlobContainerSasPermissions.List,
                "W" => BlobContainerSasPermissions.Read | BlobContainerSasPermissions.Create | BlobContainerSasPermissions.Write,
                "D" => BlobContainerSasPermissions.Read | BlobContainerSasPermissions.Delete,
                _ => (BlobContainerSasPermissions)0
            };
            if (permessi == 0)
            {
                return "";
            }
            var stringa = Collegamento.Contains("AccountKey=") || Collegamento.Contains("UseDevelopmentStorage")
                ? Collegamento
                : "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=" + ChiaveAzurite + ";BlobEndpoint=" + Collegamento + ";";
            var contenitore = new BlobContainerClient(stringa, "barbershop");
            if (!contenitoreCreato)
            {
                contenitore.CreateIfNotExists();
                contenitoreCreato = true;
            }
            return contenitore.GenerateSasUri(permessi, DateTimeOffset.UtcNow.AddHours(12)).ToString();
        }
    }
}
