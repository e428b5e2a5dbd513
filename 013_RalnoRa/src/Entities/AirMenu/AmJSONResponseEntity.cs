/*
 * Models the common fields of JSON responses, such as action, status and error code, mapped
 * through Newtonsoft JsonProperty names. A nested subtype adds the endpoint and token used for the
 * notification connection.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.AirMenu
{
    public class AmJSONResponseEntity
    {
        public AmJSONResponseEntity()
        {

        }


        [JsonProperty("action")]
        public string Action { get; set; }


        [JsonProperty("description")]
        public string Description { get; set; }


        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }


        [JsonProperty("errorName")]
        public string ErrorName { get; set; }


        [JsonProperty("property")]
        public string Property { get; set; }


        [JsonProperty("version")]
        public string Version { get; set; }


        [JsonProperty("status")]
        public string Status { get; set; }


        [JsonProperty("statusCode")]
        public string StatusCode { get; set; }



        /// <summary>
        /// The port stays as text and is parsed by the notification service. The service connects
        /// only when ErrorCode is empty and Token is not blank.
        /// </summary>
        public class AirMenuNotificationServiceEntity : AmJSONResponseEntity
        {
            public AirMenuNotificationServiceEntity()
            {

            }


            [JsonProperty("host")]
            public string Host { get; set; }


            [JsonProperty("port")]
            public string Port { get; set; }


            [JsonProperty("token")]
            public string Token { get; set; }
        }
    }
}
