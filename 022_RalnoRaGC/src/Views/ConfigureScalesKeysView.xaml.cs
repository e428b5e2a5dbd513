using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// A scale section's keyboard keys (the scales screen's keys button): each of the 128 keys the scale takes may sell
    /// an item with a PLU, chosen among the section's item groups (all groups when it has none). OK keeps the keys with
    /// an item in the section's KeyboardKeys, which the scales screen sends to the scale.
    /// </summary>
    public partial class ConfigureScalesKeysView : DXWindow
    {
        private const int KeyCount = 128;

        /// <summary>One key and the item it sells (none: a blank key).</summary>
        public class KeyRow
        {
            public int Key { get; set; }

            public ItemBE Item { get; set; }
        }

        private readonly ScaleSection _section;
        private readonly List<KeyRow> _rows;

        public ConfigureScalesKeysView(ScaleSection section)
        {
            _section = section;
            InitializeComponent();
            Title = section.ScaleSectionDescriptionHolder;

            List<ItemBE> items = GlobalVars.GlobalListItemBE
                .Where(x => x.PLU > 0 && (section.ItemGroups == null || section.ItemGroups.Count == 0 || section.ItemGroups.ContainsKey(x.GroupId)))
                .OrderBy(x => x.PLU)
                .ToList();
            uiItemColumn.ItemsSource = items;

            var keys = section.KeyboardKeys ?? new Dictionary<int, MaximaPLUKey>();
            _rows = Enumerable.Range(1, KeyCount).Select(key => new KeyRow
            {
                Key = key,
                Item = keys.TryGetValue(key, out MaximaPLUKey pluKey) && int.TryParse(pluKey.Plu, out int plu) ? items.FirstOrDefault(x => x.PLU == plu) : null
            }).ToList();
            uiKeys.ItemsSource = _rows;
        }

        private void OkClick(object sender, RoutedEventArgs e)
        {
            uiKeys.CommitEdit();
            _section.KeyboardKeys = _rows.Where(x => x.Item != null).ToDictionary(x => x.Key, x => new MaximaPLUKey
            {
                Section = _section.SectionNumber.ToString(),
                Key = x.Key.ToString(),
                Plu = x.Item.PLU.ToString(),
                Description = x.Item.Description
            });
            DialogResult = true;
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
