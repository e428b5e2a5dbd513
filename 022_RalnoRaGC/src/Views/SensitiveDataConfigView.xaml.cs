using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The sensitive data settings of a record type (the list screen's settings, in a dialog whose OK saves them and
    /// whose Cancel reloads them): each field that can be sensitive and its level, set on the settings as it is chosen.
    /// </summary>
    public partial class SensitiveDataConfigView : UserControl
    {
        /// <summary>One field and its level.</summary>
        public class FieldLevel
        {
            private readonly SensitiveData _data;

            public FieldLevel(SensitiveData data, string field, string description)
            {
                _data = data;
                Field = field;
                Description = description;
            }

            public string Field { get; }

            public string Description { get; }

            public int Level
            {
                get { return _data.GetSensitiveLevel(Field); }
                set { _data.SetSensitiveData(Field, value); }
            }
        }

        public SensitiveDataConfigView(SensitiveData sensitiveData)
        {
            InitializeComponent();
            uiLevelColumn.ItemsSource = Enumerable.Range(0, SensitiveData.MaxSensitiveLevel + 1).ToList();
            uiFields.ItemsSource = sensitiveData.GetAllPropsWithDescription()
                .Select(x => new FieldLevel(sensitiveData, x.Key, x.Value))
                .OrderBy(x => x.Description)
                .ToList();
        }
    }
}
