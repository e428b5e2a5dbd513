using System;
using System.IO;
using System.Net;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Keeps the PDF of electronic invoices in the cloud document store, one document per database
    /// and document guid, at {BaseUrl}/documents/{database}/{document}: it is uploaded once
    /// (PUT) and its address is what the customer receives.
    /// </summary>
    public partial class EInvoicingManager
    {
        /// <summary>Address of the cloud document store.</summary>
        public static string BaseUrl { get; set; } = "http://localhost:8448/einvoicing";

        private readonly DbUniversal _context;

        public EInvoicingManager()
            : this(Db.CurrentDatabase)
        {
        }

        public EInvoicingManager(DbUniversal context)
        {
            _context = context;
        }

        /// <summary>The address of a document in the store.</summary>
        public string GetDocumentUrl(string databaseIdentifier, string documentGuid)
        {
            return BaseUrl.TrimEnd('/') + "/documents/" + Uri.EscapeDataString(databaseIdentifier) + "/" + Uri.EscapeDataString(documentGuid);
        }

        /// <summary>Whether the store holds the document.</summary>
        public bool DocumentExists(string databaseIdentifier, string documentGuid)
        {
            var request = WebRequest.Create(GetDocumentUrl(databaseIdentifier, documentGuid));
            request.Method = "HEAD";
            try
            {
                using (request.GetResponse())
                    return true;
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return false;
            }
        }

        /// <summary>
        /// Uploads the file unless the store already holds the document; the document's address.
        /// </summary>
        public string VerifyAndUploadDocumentToCloud(string databaseIdentifier, string documentGuid, string filePath)
        {
            string url = GetDocumentUrl(databaseIdentifier, documentGuid);
            if (!DocumentExists(databaseIdentifier, documentGuid))
            {
                using (var client = new WebClient())
                {
                    client.Headers[HttpRequestHeader.ContentType] = "application/pdf";
                    client.UploadData(url, "PUT", File.ReadAllBytes(filePath));
                }
            }
            return url;
        }

        /// <summary>
        /// Downloads a stored document to a local file, without counting it as a view by the
        /// customer; the file's path, or null when it cannot be downloaded.
        /// </summary>
        public string DownloadDocumentUntraced(string url, string filePath)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers["X-Untraced"] = "true";
                    client.DownloadFile(url, filePath);
                }
                return filePath;
            }
            catch (WebException ex)
            {
                Log.Write(ex);
                return null;
            }
        }
    }
}
