/*
 * Shows the step of a series-communication wizard that lists the counters to communicate and
 * reports per-document progress. DocSeriesCommunicationATWizardObject carries only a KeyId and
 * builds a fresh slide from it. The caller fills the slide through SetListCountersToCommunicate,
 * which first runs Init to create the grid columns. It then flattens a nested series, nature and
 * document dictionary into TreeLine rows linked by Id and ParentId, sorted by description.
 * ValidateLine later updates one document row's state and validation text on the UI thread, and
 * Result collects the document configs back from the grid's rows. Once a call marks the run as
 * processed, moving back is refused.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.UI;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views.Wizard
{
    public class DocSeriesCommunicationATWizardObject : IWizardObject
    {
        /// <summary>
        /// A null barItem yields an empty KeyId and a null BarItem instead of throwing.
        /// </summary>
        public DocSeriesCommunicationATWizardObject(WizardBarItem barItem) : this(barItem != null ? barItem.KeyId : "")
        {
            this.BarItem = barItem;
        }

        public DocSeriesCommunicationATWizardObject(string keyId)
        {
            this.KeyId = keyId;
        }

        public IWizardSlide CreateNew()
        {
            // Only KeyId is passed on; each call returns a new slide with no rows until
            // SetListCountersToCommunicate is called on it.
            return new DocSeriesCommunicationATWizardSlide(this.KeyId);
        }

        public Type GetSlideType()
        {
            return typeof(DocSeriesCommunicationATWizardSlide);
        }

        public string KeyId { get; set; }
        public WizardBarItem BarItem { get; set; }
    }

    public partial class DocSeriesCommunicationATWizardSlide : UserControl, IWizardSlide
    {
        #region Fields

        /// <summary>
        /// Set by each SetListCountersToCommunicate call; while true, CanNavigatePreviousSlide
        /// returns false.
        /// </summary>
        private bool _proccessed;

        #endregion Fields

        #region Constructors

        public DocSeriesCommunicationATWizardSlide(string keyId)
        {
            this.KeyId = keyId;
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Events

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        #endregion Events

        #region Properties

        public string KeyId { get; set; }

        public string NextButtonText
        {
            get { return null; }
        }

        public object Result
        {
            get
            {
                // A new list is built on every read, so later changes to it do not reach the grid.
                List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig> result = new List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>();

                // Every row of the source list is collected, including rows hidden by a filter or
                // under a collapsed node. Series and nature lines have a null Value
                // and are skipped.
                System.Collections.IEnumerable rows = this.ListControl.ItemsSource as System.Collections.IEnumerable ?? new object[0];
                foreach (object row in rows)
                {
                    // Rows of any other type are skipped without error.
                    if (row != null && row is TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)
                    {
                        TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig> line = (TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>)row;
                        if (line.Value != null)
                        {
                            result.Add(line.Value);
                        }
                    }
                }

                return result;
            }
        }

        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        #endregion Properties

        #region Methods

        public void SlideLoaded()
        {
        }

        public void SlideUnLoaded()
        {
        }

        /// <summary>
        /// False before any SetListCountersToCommunicate call, so moving back is allowed until a
        /// call passes proccessed = true.
        /// </summary>
        public bool CanNavigatePreviousSlide()
        {
            return this._proccessed == false;
        }

        public bool CanNavigateNextSlide()
        {
            return true;
        }

        /// <summary>
        /// Outer key is the series id, inner key the nature key, and each list holds the document
        /// configs. For example, series 5 with nature "A" holding two configs gives a series row
        /// with Id 1, a nature row with Id 2 and ParentId 1, and document rows with Ids 3 and 4 and
        /// ParentId 2.
        /// </summary>
        public void SetListCountersToCommunicate(Dictionary<int, Dictionary<string, List<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>>> listCountersToCommunicate, bool proccessed)
        {
            this._proccessed = proccessed;

            this.Init();

            // Ids start at 1, so the default ParentId 0 left on series rows matches no row's Id.
            int id = 1;
            List<TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>> data = new List<TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>>();

            // Nature descriptions come only from the natures of the Documento_de_Transporte
            // document type; if that type is absent, nature rows show just the key.
            RalnoRa.Entities.DocumentType docIn = GlobalVars.GlobalListDocumentTypes2.FirstOrDefault(x => x.Id == Entities.EDocumentType.Documento_de_Transporte);
            List<RalnoRa.Entities.DocumentNature> natureDocs = docIn != null ? docIn.DocumentNatures : new List<Entities.DocumentNature>();

            foreach (var serie in listCountersToCommunicate)
            {
                // Gives text such as "Serie: 5 (description)", with the parenthesised part added
                // only when the series is found in GlobalListXConfigDocumentsSeries.
                string description = "Serie: " + serie.Key.ToString();
                XConfigDocumentsSeriesBE docSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(x => x.Id == serie.Key);
                if (docSerie != null)
                {
                    description += " (" + docSerie.Description + ")";
                }

                // Series and nature rows carry no Value and state None; only document rows get a
                // Value and start as Holding, which is why Result and ValidateLine see document
                // rows alone.
                TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig> lineSeries = new TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>()
                {
                    Id = id++,
                    Description = description,
                    Proccess = ATComunicationProcess.None
                };
                data.Add(lineSeries);

                foreach (var nature in serie.Value)
                {
                    description = "Natureza: " + nature.Key;
                    RalnoRa.Entities.DocumentNature natureDoc = natureDocs.FirstOrDefault(x => x.KeyId == nature.Key);
                    if (natureDoc != null)
                    {
                        description += " (" + natureDoc.Description + ")";
                    }

                    TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig> lineNature = new TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>()
                    {
                        Id = id++,
                        ParentId = lineSeries.Id,
                        Description = description,
                        Proccess = ATComunicationProcess.None
                    };
                    data.Add(lineNature);

                    foreach (SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig docType in nature.Value)
                    {
                        description = "Documento: " + docType.Doc.ToString();
                        XConfigDocumentsTypesBE doc = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == docType.Doc);
                        if (doc != null)
                        {
                            description += " (" + doc.Description + ")";
                        }

                        data.Add(new TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>()
                        {
                            Id = id++,
                            ParentId = lineNature.Id,
                            Description = description,
                            Proccess = ATComunicationProcess.Holding,
                            Value = docType
                        });
                    }
                }
            }

            // Sorting by Description mixes all levels, so with the default string comparer every
            // "Documento:" row comes before every "Natureza:" row, and those before every "Serie:"
            // row. The hierarchy survives only through Id and ParentId. ToList yields the IList
            // that ValidateLine casts to.
            this.DataContext = data.OrderBy(x => x.Description).ToList();

        }

        /// <summary>
        /// Marshalled to the UI thread with Dispatcher.Invoke at Send priority, so the caller waits
        /// until the row is updated. The row is found by comparing Value with line using ==, and
        /// only the first match is changed. If nothing matches, or ItemsSource is not an IList of
        /// TreeLine rows, nothing happens. The proccess values -1 to 3 map to None, Holding,
        /// Comunicating, Success and Fail.
        /// </summary>
        public void ValidateLine(SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig line, int proccess, string validation)
        {
            this.Dispatcher.Invoke(() =>
            {
                if (this.ListControl.ItemsSource != null && this.ListControl.ItemsSource is IList<TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>>)
                {
                    IList<TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>> data = (IList<TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>>)this.ListControl.ItemsSource;
                    TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig> lineDoc = data.FirstOrDefault(x => x.Value == line);
                    if (lineDoc != null)
                    {
                        // The list index is turned into a grid row handle because the grid's
                        // handles need not follow list order.
                        int rowHandle = this.ListControl.GetRowHandleByListIndex(data.IndexOf(lineDoc));
                        this.ListControl.SelectedItem = lineDoc;
                        // nameof(lineDoc.Proccess) gives "Proccess", matching the FieldName set in
                        // Init; the Validation column is found the same way.
                        this.ListControl.SetCellValue(rowHandle, this.ListControl.Columns.FirstOrDefault(x => x.FieldName == nameof(lineDoc.Proccess)), (ATComunicationProcess)proccess);
                        this.ListControl.SetCellValue(rowHandle, this.ListControl.Columns.FirstOrDefault(x => x.FieldName == nameof(lineDoc.Validation)), validation);
                        // Redraws the row so the state template re-runs its converters with the
                        // new value.
                        this.ListControl.RefreshRow(rowHandle);
                    }
                }
            }, System.Windows.Threading.DispatcherPriority.Send); 
        }

        #endregion Methods


        /// <summary>
        /// Builds the Estado cell template in code: a vertically centred StackPanel holding a 16x16
        /// state image and a 16x16 spinner box. It then sets the title and label texts, adds the
        /// three columns and turns off editing.
        /// </summary>
        private void Init()
        {
            #region Img

            FrameworkElementFactory imgFactory = new FrameworkElementFactory(typeof(Image));
            imgFactory.SetValue(Image.WidthProperty, 16d);
            imgFactory.SetValue(Image.HeightProperty, 16d);
            // The binding path is the string "Value". The converter returns an image only for
            // Holding, Success and Fail, and null for anything else.
            imgFactory.SetBinding(Image.SourceProperty, new Binding(nameof(TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>.Value))
            {
                Converter = new ATComunicationProcessToImageConverter(),
                Mode = BindingMode.OneWay,
            });
            // Binds to the image's own Source through RelativeSource Self, so visibility follows
            // the result of the state conversion above.
            imgFactory.SetBinding(Image.VisibilityProperty, new Binding(nameof(Image.Source))
            {
                Converter = new ValueExistToVisible(),
                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                Mode = BindingMode.OneWay
            });

            #endregion Img

            #region Wait indicator

            FrameworkElementFactory waitIndicatorFactory = new FrameworkElementFactory(typeof(Viewbox));
            waitIndicatorFactory.SetValue(Viewbox.StretchDirectionProperty, StretchDirection.Both);
            waitIndicatorFactory.SetValue(Viewbox.StretchProperty, Stretch.Uniform);
            // Image.WidthProperty and Image.HeightProperty are the FrameworkElement properties, so
            // these size the Viewbox to 16x16.
            waitIndicatorFactory.SetValue(Image.WidthProperty, 16d);
            waitIndicatorFactory.SetValue(Image.HeightProperty, 16d);

            // Tag becomes true only while the state is Comunicating and null otherwise; the
            // visibility binding below reads that Tag from the Viewbox itself.
            waitIndicatorFactory.SetBinding(Viewbox.TagProperty, new Binding(nameof(TreeLine<SeriesCommunicationWizardViewModel.DocSerieCommunicationConfig>.Value))
            {
                Converter = new ATComunicationProcessToSpinConverter(),
                Mode = BindingMode.OneWay,
            });
            waitIndicatorFactory.SetBinding(Viewbox.VisibilityProperty, new Binding(nameof(Image.Tag))
            {
                Converter = new ValueExistToVisible(),
                RelativeSource = new RelativeSource(RelativeSourceMode.Self),
                Mode = BindingMode.OneWay
            });

            // The spinner is scaled uniformly to fit the 16x16 Viewbox.
            waitIndicatorFactory.AppendChild(new FrameworkElementFactory(typeof(ucSpinnerSwirl)));

            #endregion Wait indicator

            #region Panel

            FrameworkElementFactory presenterFactory = new FrameworkElementFactory(typeof(StackPanel));
            presenterFactory.SetValue(StackPanel.VerticalAlignmentProperty, VerticalAlignment.Center);
            presenterFactory.AppendChild(imgFactory);
            presenterFactory.AppendChild(waitIndicatorFactory);

            #endregion Panel

            this.Title.Header = "Comunicação de Contadores";
            this.LabelDescription.Content = "Está tudo pronto para a comunicação.\nSeleccione a opção 'Comunicar' para comunicar as séries à AT e finalizar o processo.";

            this.ListControl.Columns.Add(new GridColumn { FieldName = "Description", Header = "Contador", Width = 170 });
            // The Estado column shows the image or spinner template instead of the raw enum value.
            this.ListControl.Columns.Add(new GridColumn { FieldName = "Proccess", Header = "Estado", Width = 50, DisplayTemplate = new ControlTemplate { VisualTree = presenterFactory } });
            this.ListControl.Columns.Add(new GridColumn { FieldName = "Validation", Header = "Validação", Width = 100 });
            // With editing off, cell values change only through SetCellValue in ValidateLine.
            this.ListControl.View.AllowEditing = false;
        }
        #region classes

        /// <summary>
        /// One grid row; Value is set only on document rows.
        /// </summary>
        private class TreeLine<T>
        {
            public int Id { get; set; }
            public int ParentId { get; set; }
            public string Description { get; set; }
            public ATComunicationProcess Proccess { get; set; }
            public string Validation { get; set; }
            public T Value { get; set; }
        }

        /// <summary>
        /// The int values match the proccess argument that ValidateLine casts to this enum.
        /// </summary>
        private enum ATComunicationProcess : int
        {
            None = -1,
            Holding = 0,
            Comunicating = 1,
            Success = 2,
            Fail = 3,
        }

        private class ATComunicationProcessToImageConverter : IValueConverter
        {
            /// <summary>
            /// None and Comunicating have no entry, so they show no image; Comunicating shows the
            /// spinner instead.
            /// </summary>
            private Dictionary<ATComunicationProcess, string> _dic = new Dictionary<ATComunicationProcess, string> {
                { ATComunicationProcess.Holding, "pack://application:,,,/RalnoRa.Resources;component/Images/32x32/exclamation.png" },
                { ATComunicationProcess.Success, "pack://application:,,,/RalnoRa.Resources;component/Images/32x32/ok_button.png" },
                { ATComunicationProcess.Fail, "pack://application:,,,/RalnoRa.Resources;component/Images/diverse/critical48x48.png" }
            };

            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A new absolute pack Uri is created on each conversion from the table entry.
                if (value != null && value is ATComunicationProcess && this._dic.ContainsKey((ATComunicationProcess)value))
                {
                    return new Uri(this._dic[(ATComunicationProcess)value]);
                }

                return null;
            }

            /// <summary>
            /// Never used to write back, since the bindings are OneWay.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
            #endregion IValueConverter Members
        }

        private class ATComunicationProcessToSpinConverter : IValueConverter
        {
            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Returns a boxed true only for Comunicating and null otherwise, never false, so
                // Tag is empty outside that state.
                if (value != null && value is ATComunicationProcess && ATComunicationProcess.Comunicating.Equals((ATComunicationProcess)value))
                {
                    return true;
                }

                return null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return null;
            }
            #endregion IValueConverter Members
        }

        #endregion classes
    }
}
