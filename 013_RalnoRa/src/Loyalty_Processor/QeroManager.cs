using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Loyalty_Processor
{
    /// <summary>
    /// Client of the Qero loyalty service ({BaseUrl}): subscribers known by their mobile phone,
    /// their points balance, and the purchases (held while the sale is open, then confirmed,
    /// returned or cancelled) that earn or spend points.
    /// </summary>
    public class QeroManager
    {
        /// <summary>Address of the Qero service.</summary>
        public static string BaseUrl { get; set; } = "http://localhost:8449/qero";

        /// <summary>
        /// Throws when the number is not a mobile phone number: optionally "+" and the country
        /// code, then 9 to 15 digits (spaces ignored).
        /// </summary>
        public void ValidatePhoneNumber(string phoneNumber)
        {
            string number = (phoneNumber ?? string.Empty).Replace(" ", string.Empty);
            if (!Regex.IsMatch(number, @"^\+?\d{9,15}$"))
                throw new ArgumentException("Número de telemóvel inválido: " + phoneNumber);
        }

        public QeroSubscriber CreateSubscriber(Entity customer)
        {
            return Send<QeroSubscriber>("POST", "subscribers", new
            {
                Phone = customer.MobilePhone1,
                customer.Name,
                Email = customer.Email1,
                customer.Vat,
                customer.Address,
                customer.PostalCode,
                customer.City
            });
        }

        /// <summary>The subscriber's balance, or null when the phone has no subscriber.</summary>
        public QeroSubscriberBalance GetSubscriberBalance(string phoneNumber)
        {
            try
            {
                return Send<QeroSubscriberBalance>("GET", "subscribers/" + Uri.EscapeDataString(phoneNumber) + "/balance", null);
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
            {
                return null;
            }
        }

        /// <summary>Holds the open purchase; the campaign discounts it gets.</summary>
        public QeroCampaignDiscounts HoldMovement(string phoneNumber, DocumentHeaderBE header, List<DocumentBodyBE> lines)
        {
            return Send<QeroCampaignDiscounts>("POST", "movements/hold", Movement(phoneNumber, header, lines));
        }

        public bool CancelHoldMovement(string subscriberId, decimal amountGross)
        {
            Send<object>("POST", "movements/hold/cancel", new { SubscriberId = subscriberId, AmountGross = amountGross });
            return true;
        }

        /// <summary>Confirms the purchase, which earns (and spends) its points.</summary>
        public void InsertMovement(string phoneNumber, DocumentHeaderBE header, List<DocumentBodyBE> lines)
        {
            Send<object>("POST", "movements", Movement(phoneNumber, header, lines));
        }

        /// <summary>Returns a purchase (all of it when voided) made by the original document.</summary>
        public void ReturnMovement(string phoneNumber, DocumentHeaderBE header, List<DocumentBodyBE> lines, bool isVoid, string originalDocumentIdentifier)
        {
            var movement = Movement(phoneNumber, header, lines);
            movement["IsVoid"] = isVoid;
            movement["OriginalDocument"] = originalDocumentIdentifier;
            Send<object>("POST", "movements/return", movement);
        }

        public void SetPointsManually(string phoneNumber, int points, LoyaltyPointMovementType movement, LoyaltyManualPointMovementReason reason, int pointsExpirationInDays, string documentId = null)
        {
            Send<object>("POST", "subscribers/" + Uri.EscapeDataString(phoneNumber) + "/points", new
            {
                Points = points,
                Movement = movement.ToString(),
                Reason = reason.ToString(),
                ExpirationInDays = pointsExpirationInDays,
                Document = documentId
            });
        }

        /// <summary>
        /// Registers the company as a Qero client; the service's keys for it are kept in
        /// <paramref name="qero"/>. False with the service's reason in <paramref name="error"/>.
        /// </summary>
        public bool CreateClient(QeroCompany qero, out string error)
        {
            error = string.Empty;
            try
            {
                var client = Send<Dictionary<string, string>>("POST", "clients", new { qero.Name, qero.Password, qero.Email, qero.Mobile, qero.Address, qero.StoreName });
                if (client == null || !client.TryGetValue("ExternalApiKey", out string externalApiKey) || !client.TryGetValue("QeroApiKey", out string qeroApiKey))
                    return false;
                qero.ExternalApiKey = externalApiKey;
                qero.QeroApiKey = qeroApiKey;
                return true;
            }
            catch (WebException ex)
            {
                Log.Write(ex);
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// A token that logs the store into the Qero back office site (empty when the service
        /// gives none).
        /// </summary>
        public string GetTokenGoSite()
        {
            var answer = Send<Dictionary<string, string>>("GET", "backoffice/token", null);
            return answer != null && answer.TryGetValue("Token", out string token) ? token : string.Empty;
        }

        /// <summary>Creates the company's store (its name is StoreName) under its Qero account.</summary>
        public bool CreateStore(QeroCompany qero)
        {
            return SendStore("POST", "clients/" + Uri.EscapeDataString(qero.ExternalApiKey ?? string.Empty) + "/stores", qero);
        }

        /// <summary>Renames the company's store number <paramref name="storeId"/> to StoreName.</summary>
        public bool ChangeStoreName(QeroCompany qero, int storeId)
        {
            return SendStore("PUT", "clients/" + Uri.EscapeDataString(qero.ExternalApiKey ?? string.Empty) + "/stores/" + storeId, qero);
        }

        private static bool SendStore(string method, string route, QeroCompany qero)
        {
            try
            {
                Send<object>(method, route, new { Name = qero.StoreName, ApiKey = qero.QeroApiKey });
                return true;
            }
            catch (WebException ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        private static Dictionary<string, object> Movement(string phoneNumber, DocumentHeaderBE header, List<DocumentBodyBE> lines)
        {
            return new Dictionary<string, object>
            {
                { "Phone", phoneNumber },
                { "Document", header.DocumentIdentifier },
                { "DocumentGuid", header.Guid },
                { "Date", header.CreationDate },
                { "AmountGross", header.Total },
                { "LoyaltyDiscount", header.LoyaltyDiscountAmount },
                { "Lines", lines.Select(l => new { ProductId = l.ItemKeyId, l.Quantity, Amount = l.TotalAmount }).ToList() }
            };
        }

        private static T Send<T>(string method, string route, object body)
        {
            using (var client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                string url = BaseUrl.TrimEnd('/') + "/" + route;
                string answer = method == "GET" ? client.DownloadString(url) : client.UploadString(url, method, JsonConvert.SerializeObject(body));
                return string.IsNullOrWhiteSpace(answer) ? default(T) : JsonConvert.DeserializeObject<T>(answer);
            }
        }
    }
}
