/*
 * Shows a window for testing how a typed barcode is parsed, reporting the barcode, its type
 * description and either its retail price or, for weighed items, its quantity. When the app
 * configuration enables it and a plugin file is present, it also forwards right mouse clicks to
 * the main window's spy event.
 */
using System;
using System.Linq;
using System.Windows;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for BarcodeTestView.xaml
    /// </summary>
    public partial class BarcodeTestView : DevExpress.Xpf.Core.DXWindow
    {
        #region Fields

        #endregion
        public BarcodeTestView()
        {
            InitializeComponent();
            this.VerifySpyPlugin();
        }

        #region Events
        private void VerifySpyPlugin()
        {
            // The configuration is read from the executable file that holds this assembly.
            var res = System.Reflection.Assembly.GetExecutingAssembly().Location;
            var cfg = System.Configuration.ConfigurationManager.OpenExeConfiguration(res);
            bool spyEnable = false;

            try
            {
                // A missing key leaves the feature off. Text that Convert.ToBoolean cannot read,
                // such as "yes", throws and is caught, so it is also treated as off.
                if (cfg.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    spyEnable = Convert.ToBoolean(cfg.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                spyEnable = false;
            }

            if (spyEnable)
            {
                // This relative path is resolved against the current working directory, not the
                // assembly's folder.
                if (System.IO.File.Exists($"plugins{System.IO.Path.DirectorySeparatorChar}RalnoRa.Localize.Custom.dll"))
                {
                    this.MouseRightButtonDown += (sender, e) =>
                    {
                        // The main window's DataContext is cast to MainWindowViewModel, so the
                        // handler needs that view-model to be set there.
                        MainWindowViewModel mainWindow = (MainWindowViewModel)System.Windows.Application.Current.MainWindow.DataContext;
                        mainWindow.SpyEvent.MouseDown();
                    };
                }
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // When the text cannot be parsed into a barcode, the result is null and no message is
            // shown.
            ItemBarcodeBE newBarcodeBE = BarcodeGenerator.ParseBarcode(this.uiBarcode.Text);

            string resultString = string.Empty;
            if (newBarcodeBE != null)
            {
                switch (newBarcodeBE.BarcodeType)
                {
                    case RalnoRa.Entities.BarcodeType.Value:
                        resultString = $"{Language.Translate(929)} {newBarcodeBE.Barcode}\n {Language.Translate(30562)} {newBarcodeBE.BarcodeTypeDescription}\n {Language.Translate(31960)} {newBarcodeBE.RetailPrice}";
                        break;
                    case RalnoRa.Entities.BarcodeType.Normal:
                        resultString = $"{Language.Translate(929)} {newBarcodeBE.Barcode}\n {Language.Translate(30562)} {newBarcodeBE.BarcodeTypeDescription}\n {Language.Translate(31960)} {newBarcodeBE.RetailPrice}";
                        break;
                    // Weighed barcodes report the quantity; every other listed type reports the
                    // retail price.
                    case RalnoRa.Entities.BarcodeType.Weigh:
                        resultString = $"{Language.Translate(929)} {newBarcodeBE.Barcode}\n {Language.Translate(30562)} {newBarcodeBE.BarcodeTypeDescription}\n {Language.Translate(32149)} {newBarcodeBE.Quantity}";
                        break;
                    case RalnoRa.Entities.BarcodeType.Price:
                        resultString = $"{Language.Translate(929)} {newBarcodeBE.Barcode}\n {Language.Translate(30562)} {newBarcodeBE.BarcodeTypeDescription}\n {Language.Translate(31960)} {newBarcodeBE.RetailPrice}";
                        break;
                }

                // A barcode type not listed in the switch shows an empty message box.
                MessageBox.Show($"{resultString}");

            }
        }
        #endregion


    }
}
