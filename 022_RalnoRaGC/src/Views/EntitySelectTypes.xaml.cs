using System.Collections.Generic;
using System.Linq;
using System.Windows;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The customer screen's dialog of the entity types an entity belongs to: every stored type, those of the entity
    /// picked at the start; OK hands the picked type ids back (EListTypesSelected).
    /// </summary>
    public partial class EntitySelectTypes : Window
    {
        public EntitySelectTypes(Entity entity)
        {
            InitializeComponent();
            Title = Language.Translate(32429);
            List<EntityTypes> types = new EntityTypesPresenter().GetEntityList() ?? new List<EntityTypes>();
            uiTypesList.ItemsSource = types;
            if (entity?.Types != null)
                foreach (EntityTypes type in types.Where(x => entity.Types.ContainsKey(x.Id)))
                    uiTypesList.SelectedItems.Add(type);
        }

        /// <summary>The ids of the picked types (set by OK).</summary>
        public List<int> EListTypesSelected { get; private set; } = new List<int>();

        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            EListTypesSelected = uiTypesList.SelectedItems.OfType<EntityTypes>().Select(x => x.Id).ToList();
            DialogResult = true;
        }
    }
}
