using Azure.Storage.Blobs;
using System.IO;
using System.Threading.Tasks;

namespace Evdevio.Helpers
{
    public static class AzureStorage
    {
        /// <summary>
        /// Upload di un file su Azure Storage Service
        /// </summary>
        /// <param name="stream">Stream contenente il file da salvare</param>
        /// <param name="name">Nome del file</param>
        /// <returns>Ritorna il nome del file salvato oppure "" se il nome non è valido/la connsessione non è valida</returns>
        public static async Task<string> UploadFileAsync(Stream stream, string name)
        {
            if (name == null)
            {
                name = "";
            }
            if (App.StorageConnection == null)
            {
                App.StorageConnection = "";
            }

            if (name != "" && App.StorageConnection != "")
            {
                BlobContainerClient container = new BlobContainerClient(new System.Uri(App.StorageConnection));
                string nome = "";
                if (name.Contains(".jpg"))
                {
                    nome = name;
                }
                else
                {
                    nome = name + ".jpg";
                }

                BlobClient blob = container.GetBlobClient(nome);
                await blob.UploadAsync(stream);

                return blob.Name;
            }
            else
            { return ""; }
        }

        /// <summary>
        /// Eliminazione di un file da Azure Storage Service
        /// </summary>
        /// <param name="name">Nome del file</param>
        public static void DeleteBlob(string name)
        {
            if (name == null)
            {
                name = "";
            }
            if (App.StorageConnection == null)
            {
                App.StorageConnection = "";
            }

            if (name != "" && App.StorageConnection != "")
            {
                BlobContainerClient container = new BlobContainerClient(new System.Uri(App.StorageConnection));
                string nome = "";
                if (name.Contains(".jpg"))
                {
                    nome = name;
                }
                else
                {
                    nome = name + ".jpg";
                }

                BlobClient blob = container.GetBlobClient(nome);
                blob.DeleteIfExists();
            }
        }

        /// <summary>
        /// Controlla l'esistenza di un file su Azure Storage Service
        /// </summary>
        /// <param name="name">Nome del file/blob</param>
        public static bool CheckBlob(string name)
        {
            if (name == null)
            {
                name = "";
            }
            if (App.StorageConnection == null)
            {
                App.StorageConnection = "";
            }

            if (name != "" && App.StorageConnection != "")
            {
                BlobContainerClient container = new BlobContainerClient(new System.Uri(App.StorageConnection));
                BlobClient blob = container.GetBlobClient(name);
                if (blob.Exists())
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            { return false; }
        }
    }
}
