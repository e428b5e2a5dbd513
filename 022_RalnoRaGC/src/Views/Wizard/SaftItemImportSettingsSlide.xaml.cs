using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.GC.Core;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The items' choices: what to do with an existing code (SaftImportExisting)
    /// and the item model new ones start from (the default model first). When the wizard skips
    /// the page (ImportItem false) its result is null.
    /// </summary>
    public partial class SaftItemImportSettingsSlide : UserControl, IWizardSlide
    {
        public SaftItemImportSettingsSlide(SaftItemImportSettingsObject obj)
        {
            KeyId = obj.KeyId;
            InitializeComponent();
            Caption.Text = "Artigos";
            Existing.SelectedIndex = SaftImportExisting.Skip;
            var provider = new EntityModelProvider();
            Models.ItemsSource = provider.GetAllFromType(typeof(ItemBE));
            EntityModel model = provider.GetDefaultModel(typeof(ItemBE));
            Models.SelectedItem = model == null ? null : ((List<EntityModel>)Models.ItemsSource).Find(x => x.Guid == model.Guid);
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public bool ImportItem { get; set; }

        public string NextButtonText => null;

        /// <summary>The existing-code rule, the model and a new item with the model applied.</summary>
        public object Result
        {
            get
            {
                if (!ImportItem)
                    return null;
                var model = (EntityModel)Models.SelectedItem;
                ItemBE template = new EntityModelProvider().ApplyEntityModel(model, ItemBE.NewItem());
                return new KeyValuePair<int, KeyValuePair<EntityModel, ItemBE>>(Existing.SelectedIndex, new KeyValuePair<EntityModel, ItemBE>(model, template));
            }
        }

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
