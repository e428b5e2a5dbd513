/*
 * Builds a dialog that marks MB references as manually validated, in one of two modes chosen by
 * the constructor. With one reference it shows that reference's entity, reference and amount, lets
 * the user pick a sales document from those loaded for it, and asks for a motive; with a list it
 * only asks for one motive shared by all of them. Each constructor prepares _panel and
 * _firstElement and then calls ShowDialog. WizardStarted places _panel in the Intro slide and
 * SlideLoaded focuses _firstElement. OnWizarFinish decides whether the input is complete, and
 * Result returns the chosen values once the dialog ends with a true result.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    public class MBReferenceManualValidationWizardManager : WizardManager, INotifyPropertyChanged
    {
        #region VARIABLES

        /// <summary>
        /// Set only by the single-reference constructor; whether it is null is what selects single
        /// mode in OnWizarFinish and Result.
        /// </summary>
        private MBReference _item;
        /// <summary>
        /// Set only by the list constructor and checked after _item, so it decides the mode only
        /// when _item is null.
        /// </summary>
        private List<MBReference> _items;
        /// <summary>
        /// Content that WizardStarted places in the Intro slide: a lone motive box in list mode,
        /// the full info and document grid in single mode.
        /// </summary>
        private FrameworkElement _panel;
        /// <summary>
        /// Sales documents loaded for _item and passed to the search when the document button is
        /// clicked; stays null in list mode.
        /// </summary>
        private List<SalesDocument> _documents;
        /// <summary>
        /// Document chosen through the search; single mode cannot finish without it, and it is the
        /// first item in Result.
        /// </summary>
        private SalesDocument _document;
        private string _validationMotive;
        /// <summary>
        /// Control focused on each slide load: the motive box in list mode, the document box in
        /// single mode.
        /// </summary>
        private IInputElement _firstElement;

        #endregion VARIABLES

        #region CONSTRUCTORS

        /// <summary>
        /// List mode: one motive for all listed references and no document.
        /// </summary>
        public MBReferenceManualValidationWizardManager(List<MBReference> list)
        {
            _items = list;
            // Only a one-element list inherits its reference's existing motive; with zero or
            // several elements the motive starts empty, so the user must type one before
            // finishing.
            if (_items != null && _items.Count == 1)
                _validationMotive = _items[0].ValidationMotive;

            _panel = new TextEdit()
            {
                AllowNullInput = false,
                VerticalContentAlignment = VerticalAlignment.Top,
                Margin = new Thickness(-5, 5, -5, 0)
            };
            // Bound to ValidationMotive with this manager as source, the property backed by
            // _validationMotive, which OnWizarFinish and Result read.
            _panel.SetBinding(TextEdit.TextProperty, new System.Windows.Data.Binding("ValidationMotive") { Source = this });
            _firstElement = _panel;

            ObjectsList.Add(new IntroWizardObject("", "Todas as referências selecionadas ainda por resolver serão marcadas como resolvidas com a seguinte descrição de validação:", "Intro"));
            // Called last, after _panel, _firstElement and the Intro object exist, because
            // WizardStarted and SlideLoaded use them; the factory reads Result only after this
            // constructor returns.
            ShowDialog("Validar referências", 400, 140, true, true, true);
        }

        /// <summary>
        /// Single mode: shows the reference's data read-only and asks for a document and a motive.
        /// </summary>
        public MBReferenceManualValidationWizardManager(MBReference data)
        {
            _item = data;

            // Prefills the motive with the reference's current one; data is dereferenced here, so
            // it must not be null.
            _validationMotive = _item.ValidationMotive;

            var textBlock_entity = new TextBlock() { Text = "Entidade", VerticalAlignment = VerticalAlignment.Center };
            // The entity number is left-padded with zeros to five characters, so 42 shows as
            // 00042.
            var textEdit_entity = new TextEdit() { Text = _item.Entity.ToString().PadLeft(5, '0'), IsReadOnly = true, HorizontalContentAlignment = HorizontalAlignment.Right };
            textEdit_entity.SetValue(Grid.ColumnProperty, (int)2);
            var textBlock_reference = new TextBlock() { Text = "Referência", VerticalAlignment = VerticalAlignment.Center };
            textBlock_reference.SetValue(Grid.RowProperty, 2);
            // The reference is left-padded to nine digits, so 12345 becomes 000012345, matching
            // the nine positions of the ### ### ### mask.
            var textEdit_reference = new TextEdit() { Text = _item.Reference.ToString().PadLeft(9, '0'), IsReadOnly = true, HorizontalContentAlignment = HorizontalAlignment.Right, Mask = "### ### ###", MaskType = MaskType.Numeric, MaskUseAsDisplayFormat = true };
            textEdit_reference.SetValue(Grid.ColumnProperty, (int)2);
            textEdit_reference.SetValue(Grid.RowProperty, (int)2);
            var textBlock_amount = new TextBlock() { Text = "Valor", VerticalAlignment = VerticalAlignment.Center };
            textBlock_amount.SetValue(Grid.RowProperty, (int)4);
            var textEdit_amount = new TextEdit() { EditValue = _item.Amount, IsReadOnly = true, HorizontalContentAlignment = HorizontalAlignment.Right, Mask = "N2", MaskType = MaskType.Numeric, MaskUseAsDisplayFormat = true };
            textEdit_amount.SetValue(Grid.ColumnProperty, (int)2);
            textEdit_amount.SetValue(Grid.RowProperty, (int)4);
            var textBlock_euro = new TextBlock() { Text = "€", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(5, 0, 0, 0) };
            textBlock_euro.SetValue(Grid.ColumnProperty, (int)3);
            textBlock_euro.SetValue(Grid.RowProperty, (int)4);
            // Four columns: labels, a 10-pixel gap, the stretching value boxes, and an auto column
            // used only by the euro sign in the amount row; rows 0, 2 and 4 hold data, with
            // 2-pixel spacer rows between them.
            var grid_mbrefInfo = new Grid() { HorizontalAlignment = HorizontalAlignment.Center };
            grid_mbrefInfo.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid_mbrefInfo.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Pixel) });
            grid_mbrefInfo.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid_mbrefInfo.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid_mbrefInfo.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid_mbrefInfo.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Pixel) });
            grid_mbrefInfo.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid_mbrefInfo.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Pixel) });
            grid_mbrefInfo.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid_mbrefInfo.Children.Add(textBlock_entity);
            grid_mbrefInfo.Children.Add(textEdit_entity);
            grid_mbrefInfo.Children.Add(textBlock_reference);
            grid_mbrefInfo.Children.Add(textEdit_reference);
            grid_mbrefInfo.Children.Add(textBlock_amount);
            grid_mbrefInfo.Children.Add(textEdit_amount);
            grid_mbrefInfo.Children.Add(textBlock_euro);
            var separator = new Separator() { VerticalAlignment = VerticalAlignment.Center };
            // Sits in the 10-pixel middle row of the outer panel, between the info grid and the
            // document grid.
            separator.SetValue(Grid.RowProperty, (int)1);
            var docLabel = new TextBlock() { Text = "Documento:", VerticalAlignment = VerticalAlignment.Center };
            var docBox = new TextButtonBox() { Width = 150, HorizontalAlignment = HorizontalAlignment.Left, IsReadOnly = true };
            docBox.SetValue(Grid.ColumnProperty, (int)2);
            // One-way binding: the box shows DocIdentifier but never writes back, so the document
            // changes only through the button handler.
            docBox.SetBinding(TextButtonBox.EditValueProperty,
                              new System.Windows.Data.Binding("DocIdentifier")
                              {
                                  Source = this,
                                  Mode = System.Windows.Data.BindingMode.OneWay,
                                  UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                              });
            // _document takes whatever the search returns for _documents. The change must be
            // announced here because DocIdentifier has no setter; without the event the bound box
            // would keep showing the old identifier.
            docBox.EventButtonClick += (a, b) =>
            {
                _document = Search.FindEntity<SalesDocument>(_documents, null, null);
                RaisePropertyChanged("DocIdentifier");
            };
            var motiveLabel = new TextBlock() { Text = "Motivo:" };
            motiveLabel.SetValue(Grid.RowProperty, (int)2);
            var motiveBox = new TextEdit() { AllowNullInput = false, VerticalContentAlignment = VerticalAlignment.Top };
            motiveBox.SetValue(Grid.ColumnProperty, (int)2);
            motiveBox.SetValue(Grid.RowProperty, (int)2);
            motiveBox.SetBinding(TextEdit.TextProperty, new System.Windows.Data.Binding("ValidationMotive") { Source = this });
            // Document row on top, motive below in a star-height row, so the motive box takes the
            // remaining height.
            var grid_docInfo = new Grid();
            grid_docInfo.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            grid_docInfo.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Pixel) });
            grid_docInfo.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            grid_docInfo.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            grid_docInfo.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(2, GridUnitType.Pixel) });
            grid_docInfo.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid_docInfo.Children.Add(docLabel);
            grid_docInfo.Children.Add(docBox);
            grid_docInfo.Children.Add(motiveLabel);
            grid_docInfo.Children.Add(motiveBox);
            grid_docInfo.SetValue(Grid.RowProperty, 2);

            var panel = new Grid();
            panel.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(10, GridUnitType.Pixel) });
            panel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            panel.Children.Add(grid_mbrefInfo);
            panel.Children.Add(separator);
            panel.Children.Add(grid_docInfo);
            _panel = panel;
            // Focus starts on the document box, the first field the user must fill.
            _firstElement = docBox;
            // Loaded before ShowDialog so the list is ready when the document button is first
            // clicked.
            _documents = new SalesDocumentProvider().GetDocumentsForMBReference(_item);

            ObjectsList.Add(new IntroWizardObject("", "Associar um documento à referência selecionada.", "Intro"));
            ShowDialog("Associar documento à referência", 400, 200, true, true, true);
        }

        #endregion CONSTRUCTORS

        #region ENTITY PROPERTIES

        /// <summary>
        /// Null until a document is chosen, which leaves the document box empty.
        /// </summary>
        public string DocIdentifier
        {
            get
            {
                if (_document != null)
                    return _document.DocumentIdentifier;
                else
                    return null;
            }
        }

        public string ValidationMotive
        {
            get
            {
                return _validationMotive;
            }
            set
            {
                _validationMotive = value;
            }
        }

        #endregion ENTITY PROPERTIES

        #region METHODS

        /// <summary>
        /// Renames the finish button to Gravar and sets its width to NaN so it sizes to the new
        /// text, shows Cancel, and fills the Intro slide with _panel; the key Intro must match the
        /// one given to IntroWizardObject.
        /// </summary>
        public override void WizardStarted()
        {
            ButtonFinish.Content = "Gravar";
            ButtonFinish.Width = double.NaN;
            ButtonCancel.Visibility = Visibility.Visible;
            ((IntroWizardSlide)getWizardSlide("Intro")).SetExtraPanelContent(_panel);
        }

        /// <summary>
        /// Moves keyboard focus to the field chosen by the constructor each time a slide loads.
        /// </summary>
        public override void SlideLoaded()
        {
            if (_firstElement != null)
                _firstElement.Focus();
        }

        /// <summary>
        /// Single mode needs a chosen document and a non-empty motive, while list mode needs only
        /// the motive. With neither _item nor _items set, as after a null list, finishing is
        /// refused.
        /// </summary>
        public override bool OnWizarFinish()
        {
            if (_item != null)
                return _document != null && !string.IsNullOrEmpty(_validationMotive);
            else if (_items != null)
                return !string.IsNullOrEmpty(_validationMotive);
            else
                return false;
        }

        #endregion METHODS

        #region GETTERS

        /// <summary>
        /// Null unless the dialog ended with a true result. Otherwise single mode gives document
        /// then motive and list mode gives only the motive, so the list has two items or one.
        /// </summary>
        public List<object> Result
        {
            get
            {
                if (Slider.DialogResult == true)
                {
                    if (_item != null)
                        return new List<object> { _document, _validationMotive };
                    else if (_items != null)
                        return new List<object> { _validationMotive };
                    else
                        return null;
                }
                return null;
            }
        }

        #endregion GETTERS

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
