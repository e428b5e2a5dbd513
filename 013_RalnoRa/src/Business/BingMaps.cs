using System;
using System.Globalization;
using System.Net;
using Newtonsoft.Json.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Geocoding of addresses through the Bing Maps locations service (its REST API at BaseUrl, a
    /// setting: this machine unless set), with the installation's key.
    /// </summary>
    public static class BingMaps
    {
        public static string BaseUrl { get; set; } = "http://localhost:8455/bingmaps";

        /// <summary>
        /// The latitude and longitude of the address (its line, locality and country), or null when
        /// the service finds none or cannot be asked; a failure is logged, and shown when showError.
        /// </summary>
        public static double[] GetCoordinates(string addressLine, string locality, string country, string key, bool showError = true)
        {
            try
            {
                string url = string.Format("{0}/REST/v1/Locations?countryRegion={1}&locality={2}&addressLine={3}&maxResults=1&key={4}", BaseUrl.TrimEnd('/'),
                    Uri.EscapeDataString(country ?? ""), Uri.EscapeDataString(locality ?? ""), Uri.EscapeDataString(addressLine ?? ""), Uri.EscapeDataString(key ?? ""));
                string answer;
                using (var client = new WebClient())
                    answer = client.DownloadString(url);
                JToken coordinates = JObject.Parse(answer).SelectToken("resourceSets[0].resources[0].point.coordinates");
                return coordinates == null ? null : new[] { coordinates[0].Value<double>(), coordinates[1].Value<double>() };
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                if (showError)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Bing Maps", ex.Message);
                return null;
            }
        }
    }
}
