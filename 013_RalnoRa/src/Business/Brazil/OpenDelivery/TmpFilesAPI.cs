/*
 * Uploads a local file to a temporary file-hosting service and returns a direct-download link.
 * GetUrl checks the path, posts the file as multipart form data, validates the response, and reads
 * data.url through the private response classes. ToDirectDownloadUrl then rewrites that URL. Every
 * failure throws rather than returning null.
 */
using Newtonsoft.Json;
using RestSharp;
using System;
using System.IO;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
    public class TmpFilesAPI
    {
        private readonly string _baseUrl = "https://tmpfiles.org/api/v1/upload";

        public string GetUrl(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                throw new ArgumentException("filePath inválido.", nameof(filePath));
            }

            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("Arquivo não encontrado.", filePath);
            }

            var client = new RestClient(_baseUrl);

            var request = new RestRequest(string.Empty, Method.Post);
            // Multipart is forced, and the file goes in the form field "file".
            request.AlwaysMultipartFormData = true;
            request.AddFile("file", filePath);

            var response = client.Execute(request);

            if (response == null)
            {
                throw new InvalidOperationException("Resposta nula ao tentar enviar arquivo.");
            }

            // A non-success status throws with the status code and raw body so the cause is
            // visible.
            if (!response.IsSuccessful)
            {
                throw new InvalidOperationException(
                    $"Erro ao enviar arquivo para tmpfiles. " +
                    $"Status: {(int)response.StatusCode} {response.StatusCode}. " +
                    $"Body: {response.Content}");
            }

            if (string.IsNullOrWhiteSpace(response.Content))
            {
                throw new InvalidOperationException("Resposta vazia do tmpfiles.");
            }

            // Invalid JSON lets the deserializer's exception propagate. A null object or a missing
            // data.url throws with the raw body.
            var jsonResponse = JsonConvert.DeserializeObject<TmpFilesUploadResponse>(response.Content);
            var url = jsonResponse?.Data?.Url;

            if (string.IsNullOrWhiteSpace(url))
            {
                throw new InvalidOperationException("Resposta inesperada do tmpfiles: " + response.Content);
            }

            return ToDirectDownloadUrl(url);
        }

        /// <summary>
        /// Rewrites only absolute URLs on the upload host that have a non-empty path, and returns
        /// any other input unchanged. For example, path "/123/a.pdf" becomes "dl/123/a.pdf" on the
        /// same scheme and host, and the query is kept.
        /// </summary>
        private static string ToDirectDownloadUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return url;
            }

            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                return url;
            }

            if (!uri.Host.Equals("tmpfiles.org", StringComparison.OrdinalIgnoreCase))
            {
                return url;
            }

            var path = uri.AbsolutePath.Trim('/');

            if (string.IsNullOrWhiteSpace(path))
            {
                return url;
            }

            var builder = new UriBuilder(uri.Scheme, uri.Host)
            {
                Path = "dl/" + path,
                Query = uri.Query?.TrimStart('?') ?? string.Empty
            };

            return builder.Uri.ToString();
        }
        /// <summary>
        /// Mirrors only the JSON fields that are read; "status" is mapped but never checked.
        /// </summary>
        private class TmpFilesUploadResponse
        {
            [JsonProperty("status")]
            public string Status { get; set; }

            [JsonProperty("data")]
            public TmpFilesUploadData Data { get; set; }
        }

        private class TmpFilesUploadData
        {
            [JsonProperty("url")]
            public string Url { get; set; }
        }
    }
}
