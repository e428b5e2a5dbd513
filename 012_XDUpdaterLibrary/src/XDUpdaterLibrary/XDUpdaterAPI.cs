/*
 * Wraps the update service's HTTP endpoints: an app's current version, the operations between two
 * versions, and posting one operation back. All requests share one HttpClient and go to BaseUrl,
 * which PassthroughArguments.BaseUrl overrides when set. Each call first enables TLS 1.0 to 1.2
 * for the whole process through ServicePointManager.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace XDUpdaterLibrary
{
    public static class XDUpdaterAPI
    {
        const string BASE_URL = "https://update-service.example/api";
        /// <summary>
        /// Read on every call, so a changed PassthroughArguments.BaseUrl applies to the next
        /// request.
        /// </summary>
        static string BaseUrl => PassthroughArguments.BaseUrl ?? BASE_URL;
        static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Returns null on a non-success status, or after logging JSON that fails to parse. Network
        /// exceptions from GetAsync are not caught and reach the caller.
        /// </summary>
        public static async Task<List<UpdateOperation>> GetFileList(int app, int localVersion, int serverversion)
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls |
                                                                          System.Net.SecurityProtocolType.Tls11 |
                                                                          System.Net.SecurityProtocolType.Tls12;

            // For example, app 2, installed 5 and upgrade 7 request
            // {BaseUrl}/Update/?app=2&installedVersion=5&upgradeVersion=7.
            string url = $"{BaseUrl}/Update/?app={app}&installedVersion={localVersion}&upgradeVersion={serverversion}";
            List<UpdateOperation> downloadList = null;

            var response = await client.GetAsync(url);

            if (!response.IsSuccessStatusCode) return null;

            try
            {
                downloadList = JsonConvert.DeserializeObject<List<UpdateOperation>>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                Log.Write(e);
            }

            return downloadList;
        }

        /// <summary>
        /// Returns 0 when the request throws, the status is not success, or the body is not an
        /// integer. Callers cannot tell these cases from a real version 0.
        /// </summary>
        public static async Task<int> GetServerVersion(int app)
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls |
                                                                          System.Net.SecurityProtocolType.Tls11 |
                                                                          System.Net.SecurityProtocolType.Tls12;
            string url = $"{BaseUrl}/Version/current/{app}";
            int serverVersion = 0;
            try
            {
                var response = await client.GetAsync(url);
                if (response.IsSuccessStatusCode)
                {
                    Int32.TryParse(await response.Content.ReadAsStringAsync(), out serverVersion);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                Log.Write(e);
            }
            return serverVersion;
        }

        /// <summary>
        /// Sends the operation as a UTF-8 JSON body. The response status is not checked, and
        /// exceptions propagate.
        /// </summary>
        public static async Task PostDownloadInfo(UpdateOperation download)
        {
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls |
                                                                          System.Net.SecurityProtocolType.Tls11 |
                                                                          System.Net.SecurityProtocolType.Tls12;

            var json = JsonConvert.SerializeObject(download);
            var content = new ByteArrayContent(Encoding.UTF8.GetBytes(json));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

            var url = $"{BaseUrl}/Update";

            await client.PostAsync(url, content);
        }
    }

}
