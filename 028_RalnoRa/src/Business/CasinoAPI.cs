/*
 * Offers four operations (discount validation, discount confirmation, plafond verification and
 * card listing), each returning its own result entity. Each method builds an HttpRequestClient and
 * returns a newly constructed entity whose properties keep their defaults. If anything inside the
 * try throws, the exception goes to Log.Write and the method returns null, so callers must check
 * for null before reading Result or ErrorMessage. No state is shared between calls.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class CasinoAPI
    {
        private const string BASE_URL = "http://localhost";

        public CasinoAPI()
        {
        }

        public RalnoRa.Entities.DiscountValidation ValidateDiscount()
        {
            HttpRequestClient client = new HttpRequestClient();

            try
            {
                // The returned entity has Result, RequestNo and ErrorMessage as null strings and
                // Value as zero, since the constructor sets nothing.
                return new RalnoRa.Entities.DiscountValidation();
            }
            catch (System.Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                return null;
            }
        }

        public RalnoRa.Entities.DiscountConfirmation ConfirmDiscount()
        {
            HttpRequestClient client = new HttpRequestClient();

            try
            {
                return new RalnoRa.Entities.DiscountConfirmation();
            }
            catch (System.Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                return null;
            }
        }

        public RalnoRa.Entities.PlafondVerification VerifyPlafond()
        {
            HttpRequestClient client = new HttpRequestClient();

            try
            {
                return new RalnoRa.Entities.PlafondVerification();
            }
            catch (System.Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                return null;
            }
        }

        public RalnoRa.Entities.CardListing GetCardList()
        {
            HttpRequestClient client = new HttpRequestClient();

            try
            {
                return new RalnoRa.Entities.CardListing();
            }
            catch (System.Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                return null;
            }
        }
    }
}
