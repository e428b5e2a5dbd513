namespace RENRELOR.MultiCompany.Views.Wizard
{


    public class WizardBarItem : RalnoRa.Framework.BindableBase
    {
        public WizardBarItem(string keyId) : this(keyId, null) { }
        public WizardBarItem(string keyId, string title, string description = null)
        {
            KeyId = keyId;
            Title = title;
            Description = description;
        }

        public string KeyId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }

        bool _isEnabled = false;
        public bool IsEnabled {
            get {
                return _isEnabled;
            } set {
                _isEnabled = value;
                RaisePropertyChanged("IsEnabled");
                }
        }
    }
}
