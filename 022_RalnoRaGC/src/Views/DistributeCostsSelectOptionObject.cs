namespace RalnoRa.GC.Views {
    using System;
    using RalnoRa.Framework;
    using RalnoRa.GC.Core.Model;
    using RalnoRa.GC.Views.Wizard;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    /// <summary>
    /// Object for the select option slide.
    /// </summary>
    public class DistributeCostsSelectOptionObject : IWizardObject, System.ComponentModel.INotifyPropertyChanged {
        private string _keyId;
        private DistributeCostsWizardOption _selectOption;

        /// <summary>
        /// Public delegate field, raised on every set of SelectOption, even when the value is
        /// unchanged.
        /// </summary>
        public EventHandler OptionChangedEvent;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="barItem">The WizardBarItem associated.</param>
        public DistributeCostsSelectOptionObject(WizardBarItem barItem) {
            _keyId = barItem.KeyId;
            this.BarItem = barItem;
            
            // Transfers is preselected, so the step is valid without any user choice.
            this._selectOption = DistributeCostsWizardOption.Transfers;
        }

        /// <summary>
        /// Gets / Sets the selected option
        /// </summary>
        public DistributeCostsWizardOption SelectOption {
            get {
                return _selectOption;
            }
            set {
                // No PropertyChanged is raised here. Listeners are notified only through
                // OptionChangedEvent.
                _selectOption = value;
                if (OptionChangedEvent != null) {
                    OptionChangedEvent(this, new EventArgs());
                }
            }
        }

        public bool IsValid() {
            // A negative option value is treated as no choice. It shows a warning and blocks
            // moving to the next step.
            if (_selectOption < 0) {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(40448), Language.Translate(40457));
                return false;
            }
            return true;
        }

        #region Wizard Object Methods

        /// <summary>
        /// Gets / Sets the KeyId.
        /// </summary>
        public string KeyId {
            get { return _keyId; }
            set { _keyId = value; }
        }

        /// <summary>
        /// Gets / Sets the used barItem.
        /// </summary>
        public WizardBarItem BarItem {
            get;
            set;
        }

        /// <summary>
        /// Returns a new instance of a control.
        /// </summary>
        public IWizardSlide CreateNew() {
            return new DistributeCostsSelectOptionView(this.KeyId, this);
        }

        /// <summary>
        /// Gets the type of the user control.
        /// </summary>
        public Type GetSlideType() {
            return typeof(DistributeCostsSelectOptionView);
        }

        #endregion

        #region INotifyPropertyChanged Methods

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName) {
            if (this.PropertyChanged != null) {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
