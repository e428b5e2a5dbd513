using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Widgets
{
    /// <summary>
    /// Interaction logic for WebPageConfigView.xaml
    /// </summary>
    public partial class WebPageConfigView : DevExpress.Xpf.Core.DXWindow, System.ComponentModel.INotifyPropertyChanged
    {
        private WebPageWidgetConfig _webPageConfig;

        /// <summary>
        /// Keys are the comboType indices 0 to 3. Each value is the prefix added on save, except
        /// entry 3, which marks the widget choice.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, string> _URLType = new System.Collections.Generic.Dictionary<int, string>();
        private int _selectedURLType;
        private string _selectedURLTypeDesc;

        /// <summary>
        /// Maps each widget page's file path to its display name.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> _allwidgets = new System.Collections.Generic.Dictionary<string, string>();
        private string _selectedWidgetPath;
        private string _selectedWidgetName;

        private string _parameter;

        public System.Collections.Generic.Dictionary<string, string> Allwidgets
        {
            get
            {
                return this._allwidgets;
            }
            set
            {
                this._allwidgets = value;
            }
        }
        public string SelectedWidgets
        {
            get
            {
                return this._selectedWidgetPath;
            }
            set
            {
                this._selectedWidgetPath = value;
            }
        }

        public string Parameter
        {
            get
            {
                return this._parameter;
            }
            set
            {
                this._parameter = value;
            }
        }

        /// <summary>
        /// Reading the getter also caches the description for the current index. ButtonSave_Click
        /// uses only that cache, so the saved prefix is the one for the last value read. An index
        /// with no entry in URLType throws KeyNotFoundException.
        /// </summary>
        public int SelectedURLType
        {
            get
            {
                this._selectedURLTypeDesc = this.URLType[this._selectedURLType];
                return this._selectedURLType;
            }
            set
            {
                this._selectedURLType = value;
            }
        }

        public System.Collections.Generic.Dictionary<int, string> URLType
        {
            get
            {
                return _URLType;
            }
            set
            {
                _URLType = value;
            }
        }     

        public WebPageWidgetConfig WebPageConfig
        {
            get { return _webPageConfig; }
            set { _webPageConfig = value; }
        }

        public WebPageConfigView(WebPageWidgetConfig config)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/internet.png",
                IconPathType = UriKind.Absolute
            });

            // Both dictionaries are filled before InitializeComponent, so they already hold their
            // entries when the window's controls are created.
            FillComboURLType();
            FillComboWidgets();

            InitializeComponent();

            // Moving to 1 and back makes the index really change to 0, so the selection-change
            // handling runs even if the combo starts at 0.
            this.comboType.SelectedIndex = 1;
            this.comboType.SelectedIndex = 0;

            _webPageConfig = config;

            // Runs after _webPageConfig is assigned because it reads the config's URL.
            LoadData();
            txtUrl.Focus();
            txtUrl.CaretIndex = txtUrl.Text.Length;
            VerifySpyPlugin();
        }
        /// <summary>
        /// Adds a right-click hook to the main window's SpyEvent only when the "Spy Enable" app
        /// setting parses as true and the plugin DLL exists under "plugins". A setting that cannot
        /// be read counts as false.
        /// </summary>
        private void VerifySpyPlugin()
        {
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            bool enableSpy = false;

            try
            {
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                    enableSpy = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
            }
            catch
            {
                enableSpy = false;
            }
            if (enableSpy && File.Exists("plugins" + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                this.MouseRightButtonDown += (s, e) =>
                {
                    ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                };
        }
        private void LoadData()
        {
            // Prefixes are matched case-sensitively and in order. A URL matching none of them
            // leaves index 0 and an empty text box.
            if (string.IsNullOrEmpty(_webPageConfig.URL))
            {
                this.comboType.SelectedIndex = 0;
            }

            else if (_webPageConfig.URL.StartsWith("http://"))
            {
                // The index is set before the text because the selection handler clears txtUrl.
                this.comboType.SelectedIndex = 0;
                txtUrl.Text = _webPageConfig.URL.Substring(7);
            }

            else if (_webPageConfig.URL.StartsWith("https://"))
            {
                this.comboType.SelectedIndex = 1;
                txtUrl.Text = _webPageConfig.URL.Substring(8);
            }

            else if (_webPageConfig.URL.StartsWith("file://"))
            {
                this.comboType.SelectedIndex = 2;
                txtUrl.Text = _webPageConfig.URL.Substring(7);
            }

            else if (_webPageConfig.URL.StartsWith("..//..//Resources"))
            {
                this.comboType.SelectedIndex = 3;
                // The page path comes before '#' and the parameter after it. For example,
                // "..//..//Resources//pt//clock.html#5" selects that page with parameter "5".
                // SelectedWidgets does not notify on its own, hence the explicit
                // RaisePropertyChanged.
                string[] url = _webPageConfig.URL.Split(new char[] { '#' });
                this.SelectedWidgets = url[0];
                this.RaisePropertyChanged("SelectedWidgets");
                if (url.Count() > 1)
                {
                    parameter.Text = url[1];
                }
            }
        }

        private void FillComboURLType()
        {
            _URLType.Add(0, "http://");
            _URLType.Add(1, "https://");
            _URLType.Add(2, "file://");
            _URLType.Add(3, "Widget");
        }
        private void FillComboWidgets()
        {
            string wherePath = @"..//..//Resources//";
            // Pages come from the Resources folder relative to the current directory. The
            // IniFile.Lang subfolder is used when it exists and "pt" otherwise. If that folder is
            // missing too, GetFiles throws DirectoryNotFoundException.
            if (System.IO.Directory.Exists(wherePath + IniFile.Lang))
            {
                wherePath += IniFile.Lang;
            }
            else
            {
                wherePath += "pt";
            }
            string[] list = System.IO.Directory.GetFiles(wherePath, "*.html");

            for (int i = 0; i < list.Count(); i++)
            {
                string name = System.IO.Path.GetFileName(list[i]);
                // welcome.html is left out. Other names drop ".html" for display, so "clock.html"
                // shows as "clock".
                if (name != "welcome.html")
                {
                    string desc = name.Replace(".html", "");
                    _allwidgets.Add(list[i], desc);
                }
            }
        }

        #region Event Hadles

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            if (this._selectedURLType == 3)
            {
                this._webPageConfig.URL = this._selectedWidgetPath + '#' + this._parameter;
            }
            else
            {
                this._webPageConfig.URL = this._selectedURLTypeDesc + this.txtUrl.Text;
            }
            this.DialogResult = true;
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonOpenDirectory_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.InitialDirectory = @"C:\";
            openFileDialog.Title = Language.Translate(44051);
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtUrl.Text = openFileDialog.FileName;
            }
        }

        private void comboType_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            if (this.comboType.SelectedIndex == 3)
            {
                this.txtUrl.Visibility = System.Windows.Visibility.Collapsed;
                this.comboWidget.Visibility = System.Windows.Visibility.Visible;
                this.panelParameter.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                this.txtUrl.Visibility = System.Windows.Visibility.Visible;
                this.comboWidget.Visibility = System.Windows.Visibility.Collapsed;
                this.panelParameter.Visibility = System.Windows.Visibility.Collapsed;

                if (this.comboType.SelectedIndex != 2)
                {
                    this.txtUrl.ShowEditorButtons = false;
                }
                else
                {
                    this.txtUrl.ShowEditorButtons = true;
                }
                this.txtUrl.Text = "";
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Lets LoadData notify bindings for SelectedWidgets, whose setter does not notify.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
