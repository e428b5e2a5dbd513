using System;
using Newtonsoft.Json;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The query assistant's dialog (IAQueryGeneratorView): the user writes a request in words
    /// (SqlPrompt), ExecutePrompt sends it to the query generator service (IAQueryGeneratorManager)
    /// and keeps the SQL it returns in Query, then asks the dialog to close; the opener reads Query.
    /// A refused or failed request is shown and the dialog stays open.
    /// </summary>
    public class IAQueryGeneratorViewModel : ViewModelBase
    {
        private string _sqlPrompt;
        private string _query;

        public event EventHandler RequestCancelClicked;

        public string SqlPrompt
        {
            get { return _sqlPrompt; }
            set { SetProperty(ref _sqlPrompt, value, nameof(SqlPrompt)); }
        }

        public string Query
        {
            get { return _query; }
            private set { SetProperty(ref _query, value, nameof(Query)); }
        }

        public void ExecutePrompt()
        {
            if (string.IsNullOrWhiteSpace(SqlPrompt))
                return;

            try
            {
                var request = JsonConvert.SerializeObject(new QueryRequest { Prompt = SqlPrompt });
                QueryResponse response = new IAQueryGeneratorManager().ExecutePrompt(request);

                if (response != null && response.Success)
                {
                    Query = response.Query;
                    RequestCancelClicked?.Invoke(this, EventArgs.Empty);
                    return;
                }

                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65),
                    response?.ErrorMessage ?? response?.Message ?? Language.Translate(14392));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(65), ex.Message);
            }
        }

        public override Type ModelType { get { return typeof(IAQueryGeneratorViewModel); } }
        public override string Title { get { return Language.Translate(46813); } }
        public override MenuGroups Menu { get { return null; } }
        public override PresenterBase BasePresenter { get { return null; } }
        public override object BaseModel { get { return null; } }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
    }
}
