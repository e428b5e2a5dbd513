/*
 * Reports card counts and income per card status for the selected session, and reads per-card
 * data. GetCardStatus creates nine StatusCards with translated labels and zero totals, and opens
 * the connection once. It then calls FillCardTotals once per status view, writing each result back
 * through a ref parameter, and returns the entries in a fixed order. The remaining methods look up
 * a card's minimum consumption by series range and read a card's open or closed document lines.
 * ChangeSessionDate rewrites the single stored session row.
 */
using System.Collections.Generic;
using System.Data;
using System;
using System.Linq;

using DiscoCardVerification;
using RalnoRa.Utils;

using Function = VelteNex.Common;

namespace VelteNex
{
    public class XCardOnlineStatusController
    {
        private MainController controller;

        public XCardOnlineStatusController (MainController controller)
        {
            this.controller = controller;
        }

        public List<StatusCards> RetrieveCardsByStatus()
        {
            List<StatusCards> result = new List<StatusCards>();
            
			if (controller.SessionDate != controller.CurrentSessionDate)
				result = GetCardStatus ("xconfigsalezonesareaobjectshistory");
			else
				result = GetCardStatus ("xconfigsalezonesareaobjects");

            return result;
        }

        /// <summary>
        /// StatusCards is a struct, so ref is needed; without it the totals would be written to a
        /// copy. The caller must already have opened the connection. Only the first row is read,
        /// and when the table is null or has no rows the card keeps its zero totals.
        /// </summary>
        private void FillCardTotals(Database dbHelper, string viewname, ref StatusCards card) {
            int totalcards = 0;
            decimal total = 0;

            DataTable dt = dbHelper.GetDataTable($"select cardcount, total from {viewname} where date(SessionDate) = date('" + controller.sessionDate.ToString ("yyyy-MM-dd") + "');");

            Console.WriteLine("view: " + viewname);

            if (dt != null && dt.Rows.Count > 0) {
                // null es 0
                if(!int.TryParse (dt.Rows[0][0].ToString(), out totalcards)) {
                    totalcards = 0;
                }
                //null es 0
                if (!decimal.TryParse (dt.Rows[0][1].ToString(), out total)) {
                    total = 0;
                }
                card.TotalCards = totalcards;
                // Rounding is away from zero, so 2.345 becomes 2.35 rather than the 2.34 a
                // round-to-even default would give.
                card.TotalIncome = decimal.Round (total, 2, MidpointRounding.AwayFromZero);

                Console.WriteLine("viewTC: " + card.TotalCards.ToString ());
                Console.WriteLine("viewTI: " + card.TotalIncome.ToString("N2"));
            }
        }

        private List<StatusCards> GetCardStatus(string xcardDataTable)
        {
            List<StatusCards> result = new List<StatusCards>();
            Database dbHelper = controller.Database;
            
            if (dbHelper != null)
            {
                
                // Each status starts at zero, so a status whose view returns nothing or fails
                // still appears in the result with zero totals.
                StatusCards entrada = new StatusCards() { CardStatus = Common.Lang.Translate (15015), TotalCards = 0, TotalIncome = 0};
                StatusCards pagada = new StatusCards() { CardStatus = Common.Lang.Translate (15016), TotalCards = 0, TotalIncome = 0};
                StatusCards nopagada = new StatusCards() { CardStatus = Common.Lang.Translate (15017), TotalCards = 0, TotalIncome = 0};
                StatusCards bloqueada = new StatusCards() { CardStatus = Common.Lang.Translate (15018), TotalCards = 0, TotalIncome = 0};
                StatusCards cerrada = new StatusCards() { CardStatus = Common.Lang.Translate (15019), TotalCards = 0, TotalIncome = 0};
                StatusCards minconsumptions = new StatusCards() { CardStatus = Common.Lang.Translate (45113), TotalCards = 0, TotalIncome = 0};
                StatusCards paidentrance = new StatusCards() { CardStatus = Common.Lang.Translate (45114), TotalCards = 0, TotalIncome = 0};
                StatusCards cloakroom = new StatusCards() { CardStatus = Common.Lang.Translate (45115), TotalCards = 0, TotalIncome = 0};
                StatusCards internals = new StatusCards() { CardStatus = Common.Lang.Translate (45116), TotalCards = 0, TotalIncome = 0};

                // An exception in one FillCardTotals call skips every later call. Those statuses
                // stay at zero, the error is logged, and all nine entries are still returned.
                try
                {
                	dbHelper.OpenConnection();

                    FillCardTotals(dbHelper, $"zenvevel_totalentrance", ref entrada);
                    FillCardTotals(dbHelper, $"zenvevel_totalpaid", ref pagada);
                    FillCardTotals(dbHelper, $"zenvevel_totalnotpaid", ref nopagada);
                    FillCardTotals(dbHelper, $"zenvevel_totallocked", ref bloqueada);
                    FillCardTotals(dbHelper, $"zenvevel_totalsigned", ref cerrada);
                    FillCardTotals(dbHelper, $"zenvevel_totalminconsumptions", ref minconsumptions);
                    FillCardTotals(dbHelper, $"zenvevel_totalpaidentrances", ref paidentrance);
                    FillCardTotals(dbHelper, $"zenvevel_totalcloaks", ref cloakroom);
                    FillCardTotals(dbHelper, $"zenvevel_totalinternals", ref internals);
				}
				catch (Exception ex)
                {
                    VelteNex.Common.Log(ex.ToString());
                }
                finally
                {
                    try
                    {
                        dbHelper.CloseConnection();
                    }
                    catch { }
                }

                // The result always holds these nine entries in this order, whatever the queries
                // returned.
                result.Add (entrada);
                result.Add (pagada);
                result.Add (nopagada);
                result.Add (bloqueada);
                result.Add (cerrada);
                result.Add (minconsumptions);
                result.Add (paidentrance);
                result.Add (cloakroom);
                result.Add (internals);

                dbHelper.CloseConnection();
            }

            return result;
        }

        public decimal RetrieveMinimumConsumptionForCard(int cardId)
        {
            DataTable minTable = new DataTable();
            Database dbHelper = controller.Database;

            // The default of 0.1 applies when no series range contains the card id.
            decimal minConsumption = (decimal)0.1;

            dbHelper.OpenConnection();

            // Both range bounds are inclusive, so card 150 matches a range of 100 to 199. If
            // several ranges match, the first returned row wins.
            minTable = dbHelper.GetDataTable("SELECT MinConsumption FROM SeriesDiscount WHERE " + cardId.ToString() + " >= StartSerie AND " + cardId.ToString() + " <= Endserie");

            if (minTable != null && minTable.Rows.Count > 0)
            {
                minConsumption = Decimal.Parse(minTable.Rows[0][0].ToString());
            } else
            {
                minConsumption = (decimal)0.1;
            }
            dbHelper.CloseConnection();

            return minConsumption;
        }


        public List<DocumentBodyBE> RetrieveNonClosedDocumentBodyListForCard(int cardId)
        {
            List<DocumentBodyBE> body = new List<DocumentBodyBE>();
            DataTable bodyTable = new DataTable();

            Database dbHelper = controller.Database;

            dbHelper.OpenConnection();

            // TmpDocumentsTables holds lines not yet closed. A null table makes the method return
            // null rather than an empty list, so callers must handle both.
            bodyTable = dbHelper.GetDataTable("SELECT * FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = " + cardId.ToString());

            if (bodyTable != null)
            {
                body = CollectionsUtil.DatatableToList(bodyTable);
            }
            else
            {
                body = null;
            }
            dbHelper.CloseConnection();

            return body;
        }

        public List<DocumentBodyBE> RetrieveClosedDocumentBodyListForCard(int cardId)
        {
            List<DocumentBodyBE> body = new List<DocumentBodyBE>();
            DataTable bodyTable = new DataTable();

            Database dbHelper = controller.Database;

            dbHelper.OpenConnection();

            // Closed lines come from DocumentsBodys and are filtered by the same card id column.
            bodyTable = dbHelper.GetDataTable("SELECT * FROM DocumentsBodys WHERE SaleZoneAreaObjectId = " + cardId.ToString());

            body = CollectionsUtil.DatatableToList(bodyTable);
            
            dbHelper.CloseConnection();

            return body;
        }

        /// <summary>
        /// Instances are copied on assignment and when passed by value, which is why FillCardTotals
        /// takes them by ref.
        /// </summary>
        public struct StatusCards
        {
            public string CardStatus { get; set; }
            public int TotalCards { get; set; }
            public decimal TotalIncome { get; set; }
        }

        public struct StatusCardsBySerie
        {
            public string Serie { get; set; }
            public int TotalCards { get; set; }
        }

        public void ChangeSessionDate(DateTime currentDateTime) 
        {
            Database dbHelper = controller.Database;

            if (dbHelper == null)
                return;

            // Deleting and then inserting id 1 keeps exactly one session row, whether or not a row
            // existed before.
            string quotes = "delete from veltenexsession where id = 1;insert into veltenexsession(id, session) values (1, '<<DATE>>');";

            // Month and day are not zero-padded, so a single-digit month is written as "-3-"
            // rather than "-03-". The time is always midnight.
            quotes = quotes.Replace("<<DATE>>", currentDateTime.Year.ToString() + "-" + currentDateTime.Month.ToString() + "-" + currentDateTime.Day.ToString() + " 00:00:00");

            try 
            {
                dbHelper.OpenConnection ();
                // On failure the error is written to the console and logged, and the method
                // returns normally. The caller gets no sign that the session was not changed.
                dbHelper.ExecuteCommand(quotes);

            } catch (Exception ex) {
                Console.WriteLine ("Error!" + ex.Message);
                
                RalnoRa.Utils.Log.Write(ex);
            }
            finally {
                // Closing happens in finally, so the connection is released after both success and
                // failure; any error from closing is ignored.
                try {dbHelper.CloseConnection ();} catch{}
            }
            
        }
    }
}
