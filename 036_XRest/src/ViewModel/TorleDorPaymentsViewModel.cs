/*
 * Queries payments from the TorleDor service for one card over a time range and shows them in a
 * grid. QueryCommand logs in with the globally configured credentials, asks for payments between
 * StartDate and EndDate after shifting them from local time to UTC, shifts each returned
 * UpdateDate back to local time and replaces the list. ResetCommand restores the default card and
 * range and empties the list.
 */
using System;
using System.Collections.Generic;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities.TorleDor;
using RalnoRa.Framework;
using RalnoRa.Service.TorleDor;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.ViewModel
{
    public class TorleDorPaymentsViewModel : BindableBase
    {
        TorleDorPaymentsViewData _torledorPaymentsSelection;

        public ICommand<CommandParameter> QueryCommand { get; set; }
        public ICommand<CommandParameter> ResetCommand { get; set; }

        public int CardId { get; set; } = 1;
        /// <summary>
        /// The defaults cover the twelve hours up to the moment the view model is built, with card
        /// 1.
        /// </summary>
        public DateTime StartDate { get; set; } = DateTime.Now.AddHours(-12);
        public DateTime EndDate { get; set; } = DateTime.Now;

        public List<TorleDorPaymentsViewData> TorleDorPaymentsList { get; set; } = new List<TorleDorPaymentsViewData>();

        public List<Settings> TorleDorPaymentsColumns { get; set; } = new List<Settings>
        {
            new Settings("UpdateDate") { Caption = Language.Translate(10151) },
            new Settings("CardId") { Caption = Language.Translate(12271) },
            new Settings("PaymentStatus") { Caption = Language.Translate(14544) },
            new Settings("Value") { Caption = Language.Translate(10153) },
            new Settings("PaymentMethod"){ Caption = Language.Translate(20018) },
            new Settings("TorleDorTransactionId") { Caption = Language.Translate(47192) }   
        };

        public TorleDorPaymentsViewData TorleDorPaymentsSelection {
            get { return _torledorPaymentsSelection; }
            set { _torledorPaymentsSelection = value; }
        }

        public TorleDorPaymentsViewModel()
        {
            this.QueryCommand = new DelegateCommand<CommandParameter>(
                "QueryCommand",
                parameter => GetTorleDorPaymentsSelection());

            this.ResetCommand = new DelegateCommand<CommandParameter>(
                "ResetCommand",
                parameter => ResetTorleDorPaymentsParameters());
        }

        private void GetTorleDorPaymentsSelection()
        {
            try
            {
                // Offset from local time to UTC: with local time three hours behind UTC, Now 09:00
                // and UtcNow 12:00 give +3h, so a StartDate of 09:00 is sent as 12:00.
                TimeSpan difference = DateTime.UtcNow - DateTime.Now;

                var torleDorRequestService = new TorleDorDirectRequestService();
                var loginRequest = new RalnoRa.Entities.TorleDor.Request.TorleDorLoginRequest
                {
                    Username = GlobalVars.GlobalTorleDorSettings.Username,
                    Password = GlobalVars.GlobalTorleDorSettings.Password
                };
                // Both service calls block on their tasks through GetAwaiter().GetResult(), so the
                // command's thread waits for the login and for the query, and a failure surfaces
                // as the task's own exception rather than an AggregateException.
                var torledorToken = torleDorRequestService.AuthenticateGetToken(loginRequest).GetAwaiter().GetResult();

                List<TorleDorPaymentsViewData> torledorPaymentsResult = torleDorRequestService.RequestPaymentsFromTorleDor(torledorToken, GlobalVars.GlobalTorleDorSettings.BusinessId, CardId, StartDate.Add(difference), EndDate.Add(difference)).GetAwaiter().GetResult();
                foreach (TorleDorPaymentsViewData item in torledorPaymentsResult)
                {
                    // Subtracting the same offset turns the service's UTC times back into local
                    // time for display.
                    item.UpdateDate = item.UpdateDate.Subtract(difference);
                }

                this.TorleDorPaymentsList = torledorPaymentsResult;
                RaisePropertyChanged("TorleDorPaymentsList");
            }
            catch(Exception e)
            {
                // On any failure the exception is logged and the previous list stays in place; the
                // user sees no message.
                Log.Write(e);
                return;
            }
        }

        private void ResetTorleDorPaymentsParameters()
        {
            this.CardId = 1;
            RaisePropertyChanged("CardId");
            this.StartDate = DateTime.Now.AddHours(-12);
            RaisePropertyChanged("StartDate");
            this.EndDate = DateTime.Now;
            RaisePropertyChanged("EndDate");
            // A new empty list replaces the old one, so the grid is cleared when the change is
            // raised.
            this.TorleDorPaymentsList = new List<TorleDorPaymentsViewData>();
            RaisePropertyChanged("TorleDorPaymentsList");
        }
    }
}
