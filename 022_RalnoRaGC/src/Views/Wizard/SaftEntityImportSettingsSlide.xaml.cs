using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.GC.Core;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The customers' or suppliers' choices: what to do with an existing code (SaftImportExisting)
    /// and the entity model new ones start from (the default model first). When the wizard skips
    /// the page (ImportEntity false) its result is null.
    /// </summary>
    public partial class SaftEntityImportSettingsSlide : UserControl, IWizardSlide
    {
        public SaftEntityImportSettingsSlide(SaftEntityImportSettingsObject obj)
        {
            KeyId = obj.KeyId;
            InitializeComponent();
            Caption.Text = obj.IsClient ? "Clientes" : "Fornecedores";
            Existing.SelectedIndex = SaftImportExisting.Skip;
            var provider = new EntityModelProvider();
            Models.ItemsSource = provider.GetAllFromType(typeof(Entity));
            EntityModel model = provider.GetDefaultModel(typeof(Entity));
            Models.SelectedItem = model == null ? null : ((List<EntityModel>)Models.ItemsSource).Find(x => x.Guid == model.Guid);
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public bool ImportEntity { get; set; }

        public string NextButtonText => null;

        /// <summary>The existing-code rule, the model and a new entity with the model applied.</summary>
        public object Result
        {
            get
            {
                if (!ImportEntity)
                    return null;
                var model = (EntityModel)Models.SelectedItem;
                Entity template = new EntityModelProvider().ApplyEntityModel(model, new Entity());
                return new KeyValuePair<int, KeyValuePair<EntityModel, Entity>>(Existing.SelectedIndex, new KeyValuePair<EntityModel, Entity>(model, template));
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
