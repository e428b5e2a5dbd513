using System;
using System.ComponentModel;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The options step of the XD Cloud web API wizard (the object is the step's result): how the
    /// store joins the cloud (XDCloudType 0: a new account, 1: under a main store's account,
    /// 2: the account already set up, offered only when there is one) and whether the local web
    /// API service is installed.
    /// </summary>
    public class XDCloudWebApiOptionsWizardObject : IWizardObject, INotifyPropertyChanged
    {
        private int _xdCloudType;

        public XDCloudWebApiOptionsWizardObject(WizardBarItem barItem)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        /// <summary>The store has no account yet (the existing-account choice is off).</summary>
        public bool NotHasAccount { get; set; }

        public bool HasAccount => !NotHasAccount;

        public bool AcceptInstall { get; set; }

        public int XDCloudType
        {
            get => _xdCloudType;
            set
            {
                _xdCloudType = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(XDCloudType)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsNewAccount)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsMainStore)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExisting)));
            }
        }

        public bool IsNewAccount
        {
            get => _xdCloudType == 0;
            set { if (value) XDCloudType = 0; }
        }

        public bool IsMainStore
        {
            get => _xdCloudType == 1;
            set { if (value) XDCloudType = 1; }
        }

        public bool IsExisting
        {
            get => _xdCloudType == 2;
            set { if (value) XDCloudType = 2; }
        }

        public IWizardSlide CreateNew()
        {
            if (!NotHasAccount && _xdCloudType == 0)
                XDCloudType = 2;
            return new XDCloudWebApiOptionsWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(XDCloudWebApiOptionsWizardSlide);
        }
    }
}
