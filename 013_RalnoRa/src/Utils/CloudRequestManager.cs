using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using RalnoRa.Business.XDCloud;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Sends the fiscal files of a period to the store's XDCloud account (the service at
    /// XDCloudManager.BaseUrl, a setting): the SAF-T file to {BaseUrl}/saft, other files (the
    /// accountancy map) to {BaseUrl}/files, with the account, the store and the period. False
    /// (logged) when there is no active account or the service refuses the file.
    /// </summary>
    public class CloudRequestManager
    {
        public Task<bool> UploadSaftFile(DateTime initialDate, DateTime finalDate, DateTime sentDate, string filePath)
        {
            return Upload("saft", initialDate, finalDate, sentDate, filePath);
        }

        public Task<bool> UploadFile(DateTime initialDate, DateTime finalDate, DateTime sentDate, string filePath)
        {
            return Upload("files", initialDate, finalDate, sentDate, filePath);
        }

        private static async Task<bool> Upload(string route, DateTime initialDate, DateTime finalDate, DateTime sentDate, string filePath)
        {
            var settings = GlobalVars.GlobalXDCloudSettings;
            if (settings == null || !GlobalVars.IsXDCloudActive || !File.Exists(filePath))
                return false;

            try
            {
                using (var client = new HttpClient())
                using (var content = new MultipartFormDataContent())
                {
                    content.Add(new StringContent(settings.Account ?? string.Empty), "Account");
                    content.Add(new StringContent(settings.Pass ?? string.Empty), "Pass");
                    content.Add(new StringContent(settings.StoreId.ToString()), "StoreId");
                    content.Add(new StringContent(initialDate.ToString("o")), "InitialDate");
                    content.Add(new StringContent(finalDate.ToString("o")), "FinalDate");
                    content.Add(new StringContent(sentDate.ToString("o")), "SentDate");
                    content.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "File", Path.GetFileName(filePath));
                    using (var response = await client.PostAsync(XDCloudManager.BaseUrl.TrimEnd('/') + "/" + route, content).ConfigureAwait(false))
                    {
                        if (!response.IsSuccessStatusCode)
                            Log.Write("XDCloud: " + route + " refused " + Path.GetFileName(filePath) + " (" + (int)response.StatusCode + ")");
                        return response.IsSuccessStatusCode;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }
    }
}
