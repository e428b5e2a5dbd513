/*
 * Builds and edits a list of print jobs, each a PrintLayoutOpt holding copies, layout, HTML
 * layout, printer, output choices and extra flags, from the request arguments given to
 * PrintingOptionsControl. The constructor copies the request's defaults and lists into fields. It
 * then either repairs each supplied job with VerifyJobParameters or creates one default job, and
 * AddItem later builds new jobs from those same fields. Visibility and width properties read the
 * PrintLayoutControls settings, and the add and remove handlers raise change notices for the two
 * properties that depend on the job count. Three value converters turn a Layout into button
 * enablement or visibility, and turn printer lists into id-to-description dictionaries.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Framework;
using DevExpress.Xpf.Editors;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Interop;
using System.ComponentModel;
using RalnoRa.GC.Core.ViewModel;
using System.Globalization;
using System.Windows.Data;
using RalnoRa.Utils.Printing;
using RalnoRa.ViewModel;
using System.Security;
using RalnoRa.UI;
using System.Configuration;
using System.IO;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Interaction logic for PrintingOptionsControl.xaml
    /// </summary>
    public partial class PrintingOptionsControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Jobs shown by the control; jobs created by the constructor's default path or by AddItem
        /// reference the same list collections held in the fields below, not copies of them.
        /// </summary>
        private ObservableCollection<PrintLayoutOpt> _printLayoutOpts;
        private ObservableCollection<string> _printersList;
        private ObservableCollection<string> _cupponPrintersList;
        private ObservableCollection<Layout> _layoutsList;
        private ObservableCollection<Layout> _htmlLayoutsList;
        /// <summary>
        /// Template flags taken from the request; each job receives the result of Clone on each of
        /// these rather than the template instances themselves.
        /// </summary>
        private ObservableCollection<PrintLayoutOptFlag> _aditionalFlags;
        /// <summary>
        /// Defaults copied from the request by GetDefaults and reused for every new job, both in
        /// the constructor and in AddItem.
        /// </summary>
        private int _defaultInstances;
        private string _defaultPrinter;
        private Layout _defaultLayout;
        private Layout _defaultHtmlLayout;
        private bool _defaultPrintToPrinter;
        private bool _defaultSendToMail;
        private bool _defaultPrintToPdf;
        /// <summary>
        /// Display settings; never null once the constructor has run, and the visibility properties
        /// below dereference it without checks.
        /// </summary>
        private PrintLayoutControls _controls;

        /// <summary>
        /// Widths in device-independent pixels: 100 for the job header column and 25 for the close
        /// button column, with the zero width used to hide either.
        /// </summary>
        private GridLength _columnWidthZero = new GridLength(0);
        private GridLength _firstColumnWidth = new GridLength(100);
        private GridLength _lastColumnWidth = new GridLength(25);



        /// <summary>
        /// The order matters: defaults are read first because the converter setup, the default job
        /// and the repair of supplied jobs all use those fields. When withOutScrollBar is set, the
        /// items are shown without a scroll viewer.
        /// </summary>
        public PrintingOptionsControl(PrintLayoutOptsRequestEventArgs e, bool withOutScrollBar = false)
        {
            GetDefaults(e);

            // A null Controls in the request falls back to a new PrintLayoutControls, so every
            // property that reads _controls finds it set.
            if (e.Controls != null)
            {
                _controls = e.Controls;
            }
            else
            {
                _controls = new PrintLayoutControls();
            }

            InitializeComponent();

            // Hands the printer lists to the converter resource so it can build its
            // id-to-description map; a resource of another type leaves the converter without
            // lists.
            var converter = this.FindResource("PrinterDescriptionConverter") as PrinterDescriptionConverter;
            if (converter != null)
            {
                converter.SetPrinters(_printersList, _cupponPrintersList);
            }

            if (withOutScrollBar)
            {
                // Replaces the template with one holding only an ItemsPresenter, so no
                // ScrollViewer wraps the items.
                PrintLayout.Template =
                  new ControlTemplate()
                  {
                      VisualTree = new FrameworkElementFactory(typeof(ItemsPresenter))
                  };
            }

            // Flags are taken only when the list has at least one entry; a null or empty list
            // leaves _aditionalFlags null, which AddItem and VerifyJobParameters treat as no
            // flags.
            if (e.Controls?.AdicionalFlags?.Count > 0)
            {
                _aditionalFlags = new ObservableCollection<PrintLayoutOptFlag>(e.Controls.AdicionalFlags);
            }

            // Supplied jobs are kept as the same objects and patched in place by
            // VerifyJobParameters, so a caller holding them sees the repaired values.
            if (e.PrintLayoutOpts != null && e.PrintLayoutOpts.Count > 0)
            {
                _printLayoutOpts = new ObservableCollection<PrintLayoutOpt>();
                foreach (PrintLayoutOpt _plo in e.PrintLayoutOpts)
                {
                    VerifyJobParameters(_plo);
                    _printLayoutOpts.Add(_plo);
                }
            }
            else
            {
                // With no supplied jobs, one job is built from the request defaults and wired to
                // the shared lists.
                _printLayoutOpts = new ObservableCollection<PrintLayoutOpt>();

                var _plo = new PrintLayoutOpt(_defaultInstances, _defaultLayout, _defaultPrinter, _defaultPrintToPrinter, _defaultSendToMail, _defaultPrintToPdf, _defaultHtmlLayout)
                {
                    LayoutsList = _layoutsList,
                    HtmlLayoutsList = _htmlLayoutsList,
                    PrintersList = _printersList,
                    CupponPrintersList = _cupponPrintersList
                };

                if (_aditionalFlags?.Count > 0)
                {
                    _plo.AdicionalFlags = new ObservableCollection<PrintLayoutOptFlag>();

                    foreach (PrintLayoutOptFlag flag in _aditionalFlags)
                    {
                        _plo.AdicionalFlags.Add(flag.Clone());
                    }
                }

                _printLayoutOpts.Add(_plo);
            }

            VerifySpyPlugin();

            RaisePropertyChanged("PrintLayoutOpts");
        }

        /// <summary>
        /// Attaches a right-click handler that forwards to the main window view model's SpyEvent.
        /// It does so only when the config setting "Spy Enable" reads as true and the plugin
        /// assembly file exists. Any exception while reading or converting the setting counts as
        /// disabled; for example a value "yes" makes Convert.ToBoolean throw and leaves the feature
        /// off.
        /// </summary>
        private void VerifySpyPlugin()
        {
            // Opens the .config file that sits beside the assembly containing this control.
            System.Configuration.Configuration configuration =
                ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);
            bool spyEnable = false;
            try
            {
                if (configuration.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    spyEnable = System.Convert.ToBoolean(configuration.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                spyEnable = false;
            }
            if (spyEnable)
            {
                // The relative path resolves against the process's current directory, not the
                // assembly's folder.
                if (File.Exists("plugins" + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                {
                    // Application.Current.MainWindow is read at click time, so the handler uses
                    // whichever window is the main one at that moment.
                    this.MouseRightButtonDown += (_, __) =>
                    {
                        ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                    };
                }
            }
        }

        /// <summary>
        /// Copies the request's defaults into fields; the lists stored here are the same collection
        /// objects the request holds. Only an Instances of zero is replaced, by 1; any other value,
        /// negative included, passes through unchanged.
        /// </summary>
        private void GetDefaults(PrintLayoutOptsRequestEventArgs e)
        {
            _defaultInstances = e.Instances;
            if (e.Instances == 0)
            {
                _defaultInstances = 1;
            }

            _defaultPrintToPrinter = e.PrintToPrinter;
            _defaultSendToMail = e.SendToMail;
            _defaultPrintToPdf = e.PrintToPdf;

            _printersList = e.PrintersList;
            _cupponPrintersList = e.CupponPrintersList;
            _defaultPrinter = e.DefaultPrinter;

            _layoutsList = e.LayoutsList;
            _defaultLayout = e.DefaultLayout;

            _htmlLayoutsList = e.HtmlLayoutsList;
            _defaultHtmlLayout = e.DefaultHtmlLayout;
        }

        /// <summary>
        /// Fills gaps in a supplied job from the control's defaults, then resolves its layouts
        /// against the lists. Lists and layouts are filled only where null, and the printer only
        /// where null or empty, so values the caller set survive.
        /// </summary>
        private void VerifyJobParameters(PrintLayoutOpt plo)
        {
            string printerAux = plo.Printer;

            if (plo.PrintersList == null)
                plo.PrintersList = _printersList;
            if (plo.CupponPrintersList == null)
                plo.CupponPrintersList = _cupponPrintersList;
            if (plo.LayoutsList == null)
                plo.LayoutsList = _layoutsList;
            if (plo.HtmlLayoutsList == null)
                plo.HtmlLayoutsList = _htmlLayoutsList;

            if (plo.Layout == null)
                plo.Layout = _defaultLayout;

            if (string.IsNullOrEmpty(printerAux))
            {
                plo.Printer = _defaultPrinter;
            }
            else
            {
                plo.Printer = printerAux;
            }

            if (plo.HtmlLayout == null) 
            {
                plo.HtmlLayout = _defaultHtmlLayout;
            }

            // Flags are added only when the job has none and templates exist; a job that came with
            // its own flags keeps them.
            if (plo.AdicionalFlags == null && _aditionalFlags != null)
            {
                plo.AdicionalFlags = new ObservableCollection<PrintLayoutOptFlag>();

                foreach (PrintLayoutOptFlag flag in _aditionalFlags)
                {
                    plo.AdicionalFlags.Add(flag.Clone());
                }
            }

            //VERIFY LAYOUT
            if (plo.LayoutsList != null && plo.Layout != null)
                plo.Layout = plo.LayoutsList.FirstOrDefault(x => x.Guid == plo.Layout.Guid);

            // The lookup above swaps the job's layout for the list entry with the same Guid, so
            // the job holds the list's instance; if nothing matches it becomes null, and this step
            // picks the first entry. For example, a stored layout whose Guid is absent from a
            // three-item list ends up as the first item, an empty list leaves it null, and a null
            // list leaves the layout as it was.
            if (plo.Layout == null && plo.LayoutsList != null)
            {
                plo.Layout = plo.LayoutsList.FirstOrDefault();
            }

            //VERIFY HTML LAYOUT
            if (plo.HtmlLayoutsList != null && plo.HtmlLayout != null)
                plo.HtmlLayout = plo.HtmlLayoutsList.FirstOrDefault(x => x.Guid == plo.HtmlLayout.Guid);

            // Same resolution for the HTML layout: a Guid match first, then the first list entry,
            // with a null list leaving the value untouched.
            if (plo.HtmlLayout == null && plo.HtmlLayoutsList != null)
            {
                plo.HtmlLayout = plo.HtmlLayoutsList.FirstOrDefault();
            }
        }

        #region "Properties"

        /// <summary>
        /// Lista de todas as impressoras do sistema
        /// </summary>
        public ObservableCollection<string> PrintersList
        {
            get { return _printersList; }
        }

        /// <summary>
        /// Lista de todas as impressoras de cupões do sistema
        /// </summary>
        public ObservableCollection<string> CupponPrintersList
        {
            get { return _cupponPrintersList; }
        }

        /// <summary>
        /// Lista de todos os layouts do sistema
        /// </summary>
        public ObservableCollection<Layout> LayoutsList
        {
            get { return _layoutsList; }
        }

        /// <summary>
        /// Lista de todos os layouts html do sistema
        /// </summary>
        public ObservableCollection<Layout> HtmlLayoutsList
        {
            get { return _htmlLayoutsList; }
        }

        /// <summary>
        /// Lista de configurações para envio, no caso de pertencer mais que um documento no primeiro documento de um sistema
        /// </summary>
        public ObservableCollection<PrintLayoutOpt> PrintLayoutOpts
        {
            get { return _printLayoutOpts; }
            // The setter replaces the collection without raising PropertyChanged.
            set { _printLayoutOpts = value; }
        }

        #endregion

        #region "Visibility properties"

        /// <summary>
        /// Largura da primeira coluna 
        /// </summary>
        public GridLength FirstColumnWidth
        {
            get
            {
                // The header column is 100 pixels wide when ShowJobHeader is set and zero
                // otherwise, matching JobHeaderVisibility.
                if (_controls.ShowJobHeader)
                {
                    return _firstColumnWidth;
                }
                else
                {
                    return _columnWidthZero;
                }
            }
        }

        /// <summary>
        /// Largura da ultima coluna 
        /// </summary>
        public GridLength LastColumnWidth
        {
            get
            {
                // A zero width hides the close column when HideCloseItemButton is set, matching
                // the close button's visibility rule.
                if (!_controls.HideCloseItemButton)
                {
                    return _lastColumnWidth;
                }
                else
                {
                    return _columnWidthZero;
                }
            }
        }

        /// <summary>
        /// Visibilidade do cabeçalho da secção do trabalho de impressão
        /// </summary>
        public Visibility JobHeaderVisibility
        {
            get
            {
                if (_controls.ShowJobHeader)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Visibilidade do botão de apagar a secção do trabalho de impressão
        /// </summary>
        public Visibility ItemCloseButtonVisibility
        {
            get
            {
                // The close button appears only with two or more jobs, so the last job cannot be
                // removed; AddItem and RemoveItem raise this property after each change of count.
                if (!_controls.HideCloseItemButton && _printLayoutOpts.Count > 1)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Visibilidade dos controlos adicionais
        /// </summary>
        public Visibility ExtraFlagsVisible
        {
            get
            {
                // Tests the list on _controls, the same list the constructor copies into
                // _aditionalFlags when the request supplied one.
                if (_controls.AdicionalFlags != null && _controls.AdicionalFlags.Count > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }

        public Visibility AddButtonVisibility
        {
            get
            {
                if (!_controls.HideAddButton)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility PrintCheckVisible
        {
            get
            {
                if (!_controls.HidePrintCheck)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility SendEmailCheckVisible
        {
            get
            {
                if (!_controls.HideSendEmailCheck)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility PdfCheckVisible
        {
            get
            {
                if (!_controls.HidePdfCheck)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public ObservableCollection<PrintLayoutOptFlag> AdicionalFlags
        {
            get { return _aditionalFlags; }
        }

        /// <summary>
        /// Activa ou desativa o botão de adicionar mais informação de impressão
        /// </summary>
        public bool IsEnableAddButton
        {
            get
            {
                // Adding is allowed only while the settings enable it and fewer than four jobs
                // exist; with three jobs it reads true, and once AddItem adds the fourth it reads
                // false.
                if (_printLayoutOpts != null)
                {
                    return _controls.EnableAddButton && (_printLayoutOpts.Count < 4);
                }
                else
                {
                    return _controls.EnableAddButton;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Appends a job built from the stored defaults, the same way the constructor builds its
        /// default job. It then raises the two count-dependent properties so the add button and the
        /// close buttons refresh.
        /// </summary>
        private void AddItem(object sender, RoutedEventArgs e)
        {
            _printLayoutOpts.Add(new PrintLayoutOpt(_defaultInstances, _defaultLayout, _defaultPrinter, _defaultPrintToPrinter, _defaultSendToMail, _defaultPrintToPdf, _defaultHtmlLayout)
            {
                LayoutsList = _layoutsList,
                HtmlLayoutsList = _htmlLayoutsList,
                PrintersList = _printersList,
                CupponPrintersList = _cupponPrintersList,
                AdicionalFlags = _aditionalFlags == null ? null : new ObservableCollection<PrintLayoutOptFlag>(_aditionalFlags.Select(f => f.Clone()))
            });

            RaisePropertyChanged("IsEnableAddButton");
            RaisePropertyChanged("ItemCloseButtonVisibility");
        }

        private void RemoveItem(object sender, RoutedEventArgs e)
        {
            // The close button's Tag carries the job it belongs to; removing a job that is not in
            // the list leaves the list unchanged.
            _printLayoutOpts.Remove((PrintLayoutOpt)((ButtonClose)sender).Tag);

            RaisePropertyChanged("IsEnableAddButton");
            RaisePropertyChanged("ItemCloseButtonVisibility");
        }

        /// <summary>
        /// Cancels and marks handled any edit whose new value is null, not an Int32, or zero or
        /// less, so the copies field keeps its previous value; typing 0 is rejected while 1 is
        /// accepted.
        /// </summary>
        private void InstancesMinValue(object sender, EditValueChangingEventArgs e)
        {
            if (e.NewValue == null || !(e.NewValue is Int32) || (Int32)e.NewValue <= 0)
            {
                e.IsCancel = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Opens the label offset request for the job found in the ButtonInfo Tag of the button's
        /// data context, and acts only for layouts whose content type is EtiquetasAvery. The owner
        /// handle comes from the nearest Window found by walking up the parents and stays
        /// IntPtr.Zero when there is none.
        /// </summary>
        private void ShowLayoutConfigWindow(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is Button)
            {
                Button btn = (Button)sender;                

                if (btn.DataContext != null && btn.DataContext is ButtonInfo)
                {
                    ButtonInfo btnInfo = (ButtonInfo)btn.DataContext;
                    
                    if(btnInfo.Tag != null && btnInfo.Tag is PrintLayoutOpt)
                    {
                        PrintLayoutOpt PLO = (PrintLayoutOpt)btnInfo.Tag;

                        if(PLO != null && PLO.Layout != null)
                        {
                            IntPtr wFather = IntPtr.Zero;
                            Window ReportWindow = getWindow(this);
                            if (ReportWindow != null)
                            {
                                wFather = new WindowInteropHelper(ReportWindow).Handle;
                            }

                            if (PLO.Layout.ContentType == LayoutProjectType.EtiquetasAvery)
                            {
                                //CONFIGURAÇÕES DE ETIQUETAS
                                Layout layout = PLO.Layout;

                                // Loads the layout content when it is absent, before the offset
                                // request uses the layout.
                                if (layout.Content == null)
                                {
                                    (new LayoutProvider()).FillContent(ref layout);
                                }

                                // The offset is passed by ref and written back, so a value changed
                                // in the request is stored on the job.
                                int LabelOffset = PLO.LabelOffset;

                                RalnoRa.GC.Printing.PrintEngine.RequestLableOffset(wFather, layout, ref LabelOffset);
                                
                                PLO.LabelOffset = LabelOffset; 
                            }
                        }
                    }

                    
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // Raising does nothing when no handler is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        /// <summary>
        /// Walks up the logical Parent chain recursively and returns the first Window. It returns
        /// null when the chain ends or reaches a parent that is not a FrameworkElement.
        /// </summary>
        private Window getWindow(FrameworkElement element)
        {
            if (element != null && element.Parent != null && element.Parent is FrameworkElement)
            {
                if (element.Parent is Window)
                {
                    return (Window)element.Parent;
                }
                else
                {
                    return getWindow((FrameworkElement)element.Parent);
                }

            }
            return null;
        }
    }

    /// <summary>
    /// Exposes the layout's MultipleJobPrinting flag for binding; a null or non-Layout value gives
    /// false, and ConvertBack returns null.
    /// </summary>
    public class EnableLayoutMultipleJobPrintConfigButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is Layout)
            {
                Layout layout = (Layout)value;

                return layout.MultipleJobPrinting;
            }
            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Visible only for a PDF layout whose content type is EtiquetasAvery, the content type
    /// ShowLayoutConfigWindow handles; every other value, null included, collapses.
    /// </summary>
    public class EnableLayoutConfigButtonConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null && value is Layout)
            {
                Layout layout = (Layout)value;

                if (layout.LayoutType == LayoutTypes.Pdf && layout.ContentType == LayoutProjectType.EtiquetasAvery)
                {
                    return Visibility.Visible;
                }
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    /// <summary>
    /// Turns printer lists into dictionaries for display. The coupon list maps printer ids to
    /// descriptions, and other lists map each name to itself. SetPrinters must run before Convert,
    /// because Convert reads the stored lists and map.
    /// </summary>
    public class PrinterDescriptionConverter : IValueConverter
    {
        private ObservableCollection<string> _printersList;
        private ObservableCollection<string> _cupponPrintersList;

        /// <summary>
        /// Maps an id string to a description, holding only printers whose id appears in the coupon
        /// list.
        /// </summary>
        private Dictionary<string, string> _cupponPrintersDic;

        public void SetPrinters(ObservableCollection<string> printersList, ObservableCollection<string> cupponPrintersList)
        {
            _printersList = printersList;
            _cupponPrintersList = cupponPrintersList;

            #region CUPPON PRINTERS
            _cupponPrintersDic = new Dictionary<string, string>();

            var DokPrinterProvider = new DokPrinterProvider();
            // A printer from another terminal gets that terminal's description in parentheses, or
            // the terminal id when the terminal is not in the global list; a printer described as
            // Front on terminal 3 with no list entry becomes Front (3).
            foreach (var printer in DokPrinterProvider.GetAllPrinters())
            {
                if (printer.TerminalId != IniFile.Terminal)
                {
                    var _terminalName = RalnoRa.Utils.GlobalVars.GlobalListTerminals.FirstOrDefault(x => x.Id == printer.TerminalId);

                    printer.Description += _terminalName != null ? " (" + _terminalName.Description + ")" : " (" + printer.TerminalId.ToString() + ")";
                }

                // An Id reported twice by the provider would make Add throw.
                if (_cupponPrintersList.Contains(printer.Id.ToString()))
                {
                    _cupponPrintersDic.Add(printer.Id.ToString(), printer.Description);
                }
            }

            #endregion
        }

        public object Convert(
            object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Matches the two stored lists by reference first; the printer list becomes a
            // name-to-name map.
            if (value == (object)_cupponPrintersList)
            {
                return _cupponPrintersDic;
            }
            else if (value == (object)_printersList)
            {
                return _printersList.ToDictionary(x => x, y => y); ;
            }
            else if (value != null && value is IList<string>)
            {
                var recenvedList = (IList<string>)value;
                if (recenvedList.Count > 0)
                {
                    int tmp;
                    if (recenvedList.Count == _cupponPrintersList.Count && int.TryParse(recenvedList[0], out tmp))
                    {
                        return _cupponPrintersDic;
                    }
                    else
                    {
                        return ((IList<string>)value).ToDictionary(x => x, y => y);
                    }
                }
            }
            // Null, empty or non-list values give an empty dictionary.
            return new Dictionary<string, string>();
        }

        public object ConvertBack(object value, Type targetType,
        object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
