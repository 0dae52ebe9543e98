/*
 * Browses the documents that blob storage holds for the current shop and customer as a folder
 * tree. Initialize runs LeggiDati, which first asks a remote function for a container address and
 * stores it in App.StorageConnection. It then walks the container recursively under the
 * shop/customer prefix and flattens every virtual directory and blob into _listaElementiCompleta,
 * each with a folder path relative to that prefix. Moving between folders never contacts the
 * server again: the selection and back commands only rewrite CurrentFolder, and Filtra then picks
 * the items whose FolderName matches it. Selecting a document opens it in the browser.
 */
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Evdevio.Models;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using Polly;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
#nullable enable

namespace Evdevio.ViewModels
{
    /// <summary>
    /// View model for the document browser; its state is CurrentFolder, the flat item list, and the
    /// visibility flags for the list and the two back buttons.
    /// </summary>
    public class MieiDocumentiViewModel : ViewModelBase, IInitialize
    {
        INavigationService _navigationService;

        /// <summary>
        /// "/" at the root; deeper levels look like "/a/b" with no trailing slash, the same form
        /// stored in each item's FolderName.
        /// </summary>
        private string _currentFolder = "";
        /// <summary>
        /// Every folder and document found by the listing, flattened into one list; only the subset
        /// chosen by Filtra is shown.
        /// </summary>
        ObservableCollection<ElementoBlob> _listaElementiCompleta;
        // Lista di articoli filtrata da visualizzare
        private ObservableCollection<ElementoBlob> _listaElementiDaVisualizzare;

        // Variabili di appoggio per Xaml
        bool _isVisibleList;
        bool _isVisibleBack;
        bool _isVisibleBackHome;
        private string _currentFolderToDisplay;

        /// <summary>
        /// Created once and cached, unlike the two parameterless commands below, which build a new
        /// instance on each read.
        /// </summary>
        private DelegateCommand<ElementoBlob> _selItemCommand;

        public DelegateCommand<ElementoBlob> SelectItemCommand => _selItemCommand ?? (_selItemCommand = new DelegateCommand<ElementoBlob>(SceltaEffettuata));

        public DelegateCommand GoBackInList => new DelegateCommand(GoBackList);

        public DelegateCommand BackCommand => new DelegateCommand(GoBack);

        public bool IsVisibleBackHome
        {
            get { return _isVisibleBackHome; }
            set { SetProperty(ref _isVisibleBackHome, value); }
        }

        public bool IsVisibleBack
        {
            get { return _isVisibleBack; }
            set { SetProperty(ref _isVisibleBack, value); }
        }

        public string CurrentFolder
        {
            get { return _currentFolder; }
            set { SetProperty(ref _currentFolder, value); }
        }

        public string CurrentFolderToDisplay
        {
            get { return _currentFolderToDisplay; }
            set { SetProperty(ref _currentFolderToDisplay, value); }
        }

        public bool IsVisibleList
        {
            get
            {
                return _isVisibleList;
            }
            set
            {
                SetProperty(ref _isVisibleList, value);
            }
        }

        public ObservableCollection<ElementoBlob> ListaElementiDaVisualizzare
        {
            get
            {
                return _listaElementiDaVisualizzare;
            }
            set
            {
                SetProperty(ref _listaElementiDaVisualizzare, value);
            }
        }

        // Costruttore
        public MieiDocumentiViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            _listaElementiCompleta = new ObservableCollection<ElementoBlob>();
            IsVisibleList = false;
            IsVisibleBackHome = false;
            IsVisibleBack = false;
        }

        /// <summary>
        /// Drops the last path segment: "/a/b" becomes "/a". "/a" becomes empty and falls back to
        /// "/" (the root stays the root), and the display text becomes " &gt; a" or " &gt; ".
        /// </summary>
        private void GoBackList()
        {
            CurrentFolder = CurrentFolder.Substring(0, CurrentFolder.LastIndexOf("/"));
            if (CurrentFolder.Length == 0)
            {
                CurrentFolder = "/";
                IsVisibleBack = false;
            }
            CurrentFolderToDisplay = CurrentFolder.Replace("/", " > ");
            Filtra();
        }

        private void GoBack()
        {
            _navigationService.GoBackAsync();
        }

        private void SceltaEffettuata(ElementoBlob paramData)
        {
            // An item named "<-indietro" acts as a back entry with the same trimming as
            // GoBackList, and shows the home button once the root is reached.
            if (paramData.Nome == "<-indietro")
            {
                CurrentFolder = CurrentFolder.Substring(0, CurrentFolder.LastIndexOf("/"));
                if (CurrentFolder.Length == 0)
                {
                    CurrentFolder = "/";
                    IsVisibleBack = false;
                    IsVisibleBackHome = true;
                }
                CurrentFolderToDisplay = CurrentFolder.Replace("/", " > ");
                Filtra();
                return;
            }
            // "I" items are documents: they are opened by their full blob name, and the back
            // buttons follow whether the current folder is the root.
            if (paramData.Tipo == "I")
            {
                if (CurrentFolder == "/")
                {
                    IsVisibleBack = false;
                    IsVisibleBackHome = true;

                    OpenPdf(paramData.NomeCompleto);
                    return;
                }
                IsVisibleBack = true;
                IsVisibleBackHome = false;

                OpenPdf(paramData.NomeCompleto);
                return;
            }
            // "F" items are folders. At the root FolderName is "/", so "/" + "a" gives "/a";
            // deeper, "/a" + "/" + "b" gives "/a/b", which matches the FolderName of that folder's
            // children.
            if (paramData.Tipo == "F")
            {
                IsVisibleBack = true;
                IsVisibleBackHome = false;
                if (CurrentFolder == "/")
                {
                    CurrentFolder = paramData.FolderName + paramData.Nome;
                }
                else
                {
                    CurrentFolder = paramData.FolderName + "/" + paramData.Nome;
                }
                CurrentFolderToDisplay = CurrentFolder.Replace("/", " > ");
                Filtra();
                return;
            }
        }

        /// <summary>
        /// Appends the full blob name to the fixed storage base, passes the result through
        /// Helpers.Settings.Indirizzo and opens it with Xamarin.Essentials Browser.
        /// </summary>
        public Task OpenPdf(string url, BrowserLaunchOptions browserLaunchOptions = null)
        {
            return Browser.OpenAsync(Helpers.Settings.Indirizzo("https://storage.example/barbershop/" + url));
        }

        /// <summary>
        /// Hides the list while replacing it. Folders ("F") sort before documents ("I") and then by
        /// name. The back button is shown below the root and the home button at the root.
        /// </summary>
        private void Filtra()
        {
            IsVisibleList = false;
            ListaElementiDaVisualizzare = new ObservableCollection<ElementoBlob> (from item in _listaElementiCompleta where item.FolderName == CurrentFolder orderby item.Tipo, item.Nome select item);
            if (CurrentFolder != "/")
            {
                IsVisibleBack = true;
                IsVisibleBackHome = false;
            } else
            {
                IsVisibleBack = false;
                IsVisibleBackHome = true;
            }
            IsVisibleList = true;
        }

        /// <summary>
        /// Prism calls this async void method once; only RequestFailedException is caught, so on
        /// that failure the list simply stays hidden.
        /// </summary>
        public async void Initialize(INavigationParameters parameters)
        {
            try
            {
                await LeggiDati();
            }
            catch (RequestFailedException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private async Task LeggiDati()
        {
            // Cleared first so that a failed request leaves it empty and the listing is skipped,
            // instead of reusing an earlier address.
            App.StorageConnection = "";
            await ChiediSAS("L", "bc1f480a-95c5-40e8-bef2-cb55efc838a9");
            if (!string.IsNullOrEmpty(App.StorageConnection))
            {
                // The returned text is used directly as the container URI, so it must be an
                // absolute address that already grants access.
                BlobContainerClient container = new BlobContainerClient(new Uri(App.StorageConnection));

                IsVisibleList = false;

                _listaElementiCompleta = new ObservableCollection<ElementoBlob>();

                // The starting prefix has no trailing slash, so the first level returns that
                // prefix as a directory, and the recursion then lists its contents.
                await ListBlobsHierarchicalListing(container, App.GUIDBarbierePerPdf.ToString() + "/" + App.GUIDClienteNeutroPerPdf.ToString(), null);

                CurrentFolder = "/";
                CurrentFolderToDisplay = CurrentFolder.Replace("/", " > ");
                Filtra();
                IsVisibleList = true;
                IsVisibleBackHome = true;
                IsVisibleBack = false;

            }
        }

        /// <summary>
        /// Does nothing without connectivity. It posts {"tipo": TipoAccesso} as JSON and keeps the
        /// response body only for a success status. Exceptions are caught and leave
        /// App.StorageConnection unchanged.
        /// </summary>
        private async Task ChiediSAS(string TipoAccesso, string GUID)
        {
            if (Helpers.NetworkCheck.IsInternet())
            {
                Exception error = null;
                string risultato = "";

                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        // La function App odierna richiede un'autorizzazione
                        string FUNCTION_URL = "https://functions.example/api/ChiediSAS";
                        client.DefaultRequestHeaders.Add("x-functions-key", "<FUNCTION_KEY>");

                        Dictionary<string, string> myValues = new Dictionary<string, string>
                        {
                            { "tipo", TipoAccesso},
                        };

                        StringContent requestBody = new StringContent(JsonConvert.SerializeObject(myValues), Encoding.UTF8, "application/json");

                        var response = await client.PostAsync(Helpers.Settings.Indirizzo(string.Format(FUNCTION_URL)), requestBody);

                        var responseBody = await response.Content.ReadAsStringAsync();

                        risultato = response.IsSuccessStatusCode ? responseBody : "";
                    }
                }
                catch (Exception e)
                {
                    error = e;
                }

                // Bodies of two characters or fewer are ignored, as is any result after an
                // exception.
                if (error == null && risultato.Length > 2)
                {
                    App.StorageConnection = risultato;
                }
            }
        }

        /// <summary>
        /// Prints every blob name in the container to the console page by page, optionally limiting
        /// the page size; request failures are logged and rethrown.
        /// </summary>
        private static async Task ListBlobsFlatListing(BlobContainerClient blobContainerClient, int? segmentSize)
        {
            try
            {
                // Call the listing operation and enumerate the result segment.
                // When the continuation token is empty, the last segment has been returned
                // and execution can exit the loop.
                var resultSegment = blobContainerClient.GetBlobsAsync()
                    .AsPages(default, segmentSize);

                await foreach (Page<BlobItem> blobPage in resultSegment)
                {
                    foreach (BlobItem blobItem in blobPage.Values)
                    {
                        Console.WriteLine("Blob name: {0}", blobItem.Name);
                    }

                    Console.WriteLine();
                }
            }
            catch (RequestFailedException e)
            {
                Console.WriteLine(e.Message);
                Console.ReadLine();
                throw;
            }
        }

        /// <summary>
        /// Depth-first walk with "/" as delimiter. Each virtual directory becomes an "F" item and
        /// is then listed with its own prefix as the new prefix; each blob becomes an "I" item.
        /// Items are appended in traversal order, and Filtra sorts them later.
        /// </summary>
        private async Task ListBlobsHierarchicalListing(BlobContainerClient container, string prefix, int? segmentSize)
        {
            try
            {
                // Call the listing operation and enumerate the result segment.
                var resultSegment = container.GetBlobsByHierarchyAsync(prefix: prefix, delimiter: "/")
                    .AsPages(default, segmentSize);

                await foreach (Page<BlobHierarchyItem> blobPage in resultSegment)
                {
                    // A hierarchical listing may return both virtual directories and blobs
                    foreach (BlobHierarchyItem blobItem in blobPage.Values)
                    {
                        if (blobItem.IsPrefix)
                        {
                            // Write out the prefix of the virtual directory
                            Console.WriteLine("Virtual directory prefix: {0}", blobItem.Prefix);

                            // The directory equal to the shop/customer base itself gives an empty
                            // remainder, so it is not added as an item but is still recursed into.
                            if (blobItem.Prefix.Replace(App.GUIDBarbierePerPdf.ToString() + "/" + App.GUIDClienteNeutroPerPdf.ToString() + "/", "").Length > 0)
                            {
                                // Creazione di una directory
                                ElementoBlob el = new ElementoBlob
                                {
                                    ImageFolder = "resource://Evdevio.Resources.emptyfolder.svg",
                                    Nome = blobItem.Prefix.Replace(prefix, ""),
                                };
                                // Drops the trailing slash of the directory prefix: "a/" becomes
                                // "a".
                                if (el.Nome.Length > 1)
                                    el.Nome = el.Nome.Substring(0, el.Nome.Length - 1);
                                el.NomeCompleto = blobItem.Prefix;
                                // Example with base P: "P/a/b/" becomes "/a/b/", then "/a/b" after
                                // the slash trim, "/a/" after removing "b", and finally "/a", the
                                // parent path. A first-level "P/a/" ends as "/".
                                el.FolderName = blobItem.Prefix.Replace(App.GUIDBarbierePerPdf.ToString() + "/" + App.GUIDClienteNeutroPerPdf.ToString(), "");
                                if (el.FolderName.Length > 1)
                                {
                                    el.FolderName = el.FolderName.Substring(0, el.FolderName.Length - 1);
                                    el.FolderName = el.FolderName.Substring(0, el.FolderName.Length - el.Nome.Length);
                                    if (el.FolderName.Length>1)
                                       el.FolderName = el.FolderName.Substring(0, el.FolderName.Length - 1);
                                }
                                el.Tipo = "F";
                                _listaElementiCompleta.Add(el);
                            }
                            
                             
                            // The recursion runs inside the page loop, so a folder's contents are
                            // listed before its next sibling.
                            await ListBlobsHierarchicalListing(container, blobItem.Prefix, null);

                        }
                        else
                        {
                            // Write out the name of the blob
                            Console.WriteLine("Blob name: {0}", blobItem.Blob.Name);
                            // With the current prefix "P/a/", a blob "P/a/x" gets the name "x" and
                            // the folder "/a/" (trimmed to "/a" below); for "P/" the folder is
                            // "/", which stays as is.
                            ElementoBlob el = new ElementoBlob
                            {
                                ImageFolder = "resource://Evdevio.Resources.doc.svg",
                                Nome = blobItem.Blob.Name.Replace(prefix, ""),
                                FolderName = prefix.Replace(App.GUIDBarbierePerPdf.ToString() + "/" + App.GUIDClienteNeutroPerPdf.ToString(), ""),
                            };
                            if (el.FolderName.Length > 1)
                                el.FolderName = el.FolderName.Substring(0, el.FolderName.Length - 1);
                            el.NomeCompleto = blobItem.Blob.Name;
                            el.Tipo = "I";
                            _listaElementiCompleta.Add(el);
                        }
                    }

                    Console.WriteLine();
                }
            }
            catch (RequestFailedException e)
            {
                // Logs the error and rethrows, so a failure at any depth goes up through the
                // recursion to the catch in Initialize.
                Console.WriteLine(e.Message);
                Console.ReadLine();
                throw;
            }
        }
    }
}
