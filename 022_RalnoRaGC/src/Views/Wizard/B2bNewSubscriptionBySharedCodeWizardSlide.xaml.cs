using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The B2B subscription wizard's step for a subscription with a shared code: the customer (among the program's
    /// entities) and the code it shared; its result is (customer's code, shared code), both checked by the wizard.
    /// </summary>
    public partial class B2bNewSubscriptionBySharedCodeWizardSlide : UserControl, IWizardSlide
    {
        public B2bNewSubscriptionBySharedCodeWizardSlide(string keyId)
        {
            KeyId = keyId;
            InitializeComponent();
            uiEntity.ItemsSource = (GlobalVars.GlobalListEntity ?? new List<Entity>()).Where(x => x.IsCustomer).ToList();
            uiEntity.DisplayMemberPath = "Name";
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText => null;

        public object Result => new Tuple<string, string>((uiEntity.SelectedItem as Entity)?.KeyId, uiSharedCode.Text?.Trim());

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide() => true;

        public bool CanNavigateNextSlide() => true;
    }
}
