/*
 * Badges that show a sensitivity level for each field-bound element, and a manager that lets the
 * user set those levels by clicking. Elements opt in through the Field attached property. The
 * manager collects them in the container and keeps only fields the entity's SensitiveData allows.
 * It also puts a combo box into the background settings; its selection is the level a click
 * applies. A click updates every badge of the same field and the SensitiveData entry, which Close
 * saves or not.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Editors;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils.Adorners;
using RalnoRa.UI;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Utils
{
    public class SensitiveDataAdorner : CircleAdorner
    {
        public static readonly DependencyProperty FieldProperty = DependencyProperty.RegisterAttached("Field", typeof(string), typeof(SensitiveDataAdorner),
            new FrameworkPropertyMetadata((string)null, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(SetFieldProperty)));

        private string _field;
        private int _sensitiveLevel;

        private static void SetFieldProperty(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only the first assignment from null marks the element and copies the value to
            // SensitiveDataXaml.FieldProperty. Later changes between non-null values are not
            // copied.
            if (e.OldValue == null)
            {
                SetHasAdorner(d, e);
                d.SetValue(SensitiveDataXaml.FieldProperty, e.NewValue);
            }
        }

        public static void SetField(UIElement element, string value)
        {
            element.SetValue(FieldProperty, value);
        }

        public static string GetField(UIElement element)
        {
            object value = element.GetValue(FieldProperty);
            // Null when the property was never set.
            return value == null ? null : value.ToString();
        }

        public string Field
        {
            get { return _field; }
            set { _field = value; }
        }

        public int SensitiveLevel
        {
            get { return _sensitiveLevel; }
            set
            {
                _sensitiveLevel = value;
                // Redraws so the badge text follows the new level.
                this.InvalidateVisual();
            }
        }

        public SensitiveDataAdorner(UIElement adornedElement, string field, int sensitiveLevel) : base(adornedElement)
        {
            _field = field;
            _sensitiveLevel = sensitiveLevel;
        }

        protected override void SetCircleTextBeforeRender()
        {
            // Level 0 gives a blank badge; any other level is shown as its number.
            this.CircleText = _sensitiveLevel == 0 ? null : _sensitiveLevel.ToString();
        }
    }

    public class SensitiveDataAdornerManager : AdornerManager
    {
        private SensitiveData _sensitiveData;
        public int SensitiveLevel { get; set; }

        private AdornerBackground.Settings _adornerBackgroundSettings;
        public override AdornerBackground.Settings AdornerBackgroundSettings { get { return _adornerBackgroundSettings; } }


        /// <summary>
        /// Passing null lets the base resolve a window parent now; OnShow replaces it with the
        /// ribbon lookup when shown.
        /// </summary>
        public SensitiveDataAdornerManager(UIElement container, Type entityType) : base(null, container)
        {
            // Level applied by clicks until the combo box changes it.
            this.SensitiveLevel = 1;
            _sensitiveData = SensitiveDataManager.GetData(entityType);


            ComboBoxEdit cboAmbitos = new ComboBoxEdit();
            cboAmbitos.ItemsSource = SensitiveData.SensitiveLevels;
            cboAmbitos.Width = 35;
            cboAmbitos.Margin = new Thickness(5, 0, 0, 0);
            cboAmbitos.IsTextEditable = false;
            cboAmbitos.Focusable = false;
            // The PropertyChanged trigger pushes each selection into SensitiveLevel immediately.
            cboAmbitos.SetBinding(BaseEdit.EditValueProperty, new Binding("SensitiveLevel") { Source = this, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });


            StackPanel nView = new StackPanel();
            nView.Orientation = Orientation.Horizontal;
            nView.Children.Add(new TextBlock() { Text = Language.Translate(43493), VerticalAlignment = VerticalAlignment.Center });
            nView.Children.Add(cboAmbitos);

            _adornerBackgroundSettings = new AdornerBackground.Settings(nView);
        }

        protected override void OnShow()
        {
            // Runs before the base reads these values, so panels get ScrollViewer wrappers and the
            // ribbon is preferred as parent.
            this.SetScrollViewerInPanels(true);
            this.SetParentContainer(null);
        }

        protected override void OnClose()
        {
            // Runs after SaveSetting when Close was asked to save.
            _sensitiveData.LoadSavedData();
        }



        protected override void SaveSetting()
        {
            _sensitiveData.Save(false);
        }

        protected override void SetupAdorners()
        {

            List<UIElement> items = CircleAdorner.GetAllElementsInScope(this.Container, true);

            HashSet<UIElement> elementsWithAdorner = new HashSet<UIElement>();
            for ( int i = 0; i < items.Count; i++ )
            {
                UIElement element = items[i];
                string field = SensitiveDataAdorner.GetField(element);
                // The set guards against elements repeated in the search result, which would make
                // AddElement throw.
                if (_sensitiveData.CanBeSensitiveData(field) && !elementsWithAdorner.Contains(element))
                {
                    elementsWithAdorner.Add(element);
                    this.AddElement(element, new SensitiveDataAdorner(element, field, _sensitiveData.GetSensitiveLevel(field)));
                }
            }

        }

        protected override void ResetAdorners()
        {
            for(int i = 0; i < this.Adorners.Count; i++)
            {
                SensitiveDataAdorner adorner = ((SensitiveDataAdorner)this.Adorners[i]);
                adorner.SensitiveLevel = (int)Sensitivity.Sensitivity_None;
                _sensitiveData.SetSensitiveData(adorner.Field, (int)Sensitivity.Sensitivity_None);
            }
        }

        protected override void AdornerClick(CircleAdorner adorner)
        {
            SensitiveDataAdorner sensitiveElement = (SensitiveDataAdorner)adorner;
            // Toggles the level. If the clicked badge already shows the selected level, it returns
            // to Sensitivity_None; otherwise it takes the selected level. With level 2 selected, a
            // badge at 2 clears and a badge at 1 becomes 2.
            int sensitiveLevel = (sensitiveElement.SensitiveLevel == this.SensitiveLevel) ? (int)Sensitivity.Sensitivity_None : this.SensitiveLevel;
            string field = sensitiveElement.Field;
            int i;
            // Every badge bound to the same field is updated, so they stay in step with the single
            // SensitiveData entry.
            for (i = 0; i < this.Adorners.Count; i++)
            {
                sensitiveElement = (SensitiveDataAdorner)this.Adorners[i];
                if (sensitiveElement.Field == field)
                {
                    sensitiveElement.SensitiveLevel = sensitiveLevel;
                }
            }
            _sensitiveData.SetSensitiveData(field, sensitiveLevel);
        }

    }
}
