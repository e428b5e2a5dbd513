/*
 * Holds the paper size, orientation and four margins used for quick printing of a list or report.
 * Settings are kept per pair of keys: the model type name with "_QuickPrintSettings" appended, and
 * the applied view. Through IConfig, a ConfigProvider reads and writes them as JSON. LoadSettings
 * must run before FillSettings copies the values onto a print link, and SaveSettings reads them
 * back from the link's page settings and persists them.
 */
using DevExpress.Xpf.Printing;
using System.Drawing.Printing;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Utils
{
    public class QuickPrintSettings : IConfig
    {
        /// <summary>
        /// Defaults restored by SetDefaultValues; the field initializers below repeat them for a
        /// new instance.
        /// </summary>
        private const PaperKind _paperKindDefault = PaperKind.A4;
        private const bool _landscapeDefault = false;
        private const int _marginLeftDefault = 50;
        private const int _marginRightDefault = 50;
        private const int _marginTopDefault = 45;
        private const int _marginBottomDefault = 20;

        private string _id;
        private string _secondaryId;
        private PaperKind _paperKind = PaperKind.A4;
        private bool _landscape;
        private int _marginLeft = 50;
        private int _marginRight = 50;
        private int _marginTop = 45;
        private int _marginBottom = 20;
        private ConfigProvider _config = new ConfigProvider();

        public string Id { get => _id; }
        public string SecondaryId { get => _secondaryId; }
        public PaperKind PaperKind { get => _paperKind; set => _paperKind = value; }
        public bool Landscape { get => _landscape; set => _landscape = value; }
        public int MarginLeft { get => _marginLeft; set => _marginLeft = value; }
        public int MarginRight { get => _marginRight; set => _marginRight = value; }
        public int MarginTop { get => _marginTop; set => _marginTop = value; }
        public int MarginBottom { get => _marginBottom; set => _marginBottom = value; }

        /// <summary>
        /// Returns null when no key is loaded, so nothing is produced for settings that have no
        /// key.
        /// </summary>
        public string Serialize()
        {
            if (!string.IsNullOrEmpty(_id))
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(this);
            }

            return null;
        }

        /// <summary>
        /// Copies only the page values into this instance, keeping its current keys. Returns false
        /// only when the JSON fails to parse; a string that deserializes to null still returns true
        /// and leaves the values unchanged.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            QuickPrintSettings printSettings;
            try
            {
                printSettings = Newtonsoft.Json.JsonConvert.DeserializeObject<QuickPrintSettings>(objectString);
            }
            catch 
            {
                return false;
            }

            if (printSettings != null)
            {
                _paperKind = printSettings.PaperKind;
                _landscape = printSettings.Landscape;
                _marginLeft = printSettings.MarginLeft;
                _marginRight = printSettings.MarginRight;
                _marginTop = printSettings.MarginTop;
                _marginBottom = printSettings.MarginBottom;
            }

            return true;
        }

        /// <summary>
        /// A null view model clears the keys and resets the defaults; otherwise the model type name
        /// and applied view become the keys.
        /// </summary>
        public void LoadSettings(EntityListViewModel viewModel)
        {
            if (viewModel != null)
            {
                LoadSettings(viewModel.ModelType.Name, viewModel.AppliedView);
                return;
            }

            LoadSettings(null, null);
        }

        public void LoadSettings(ReportViewModel viewModel)
        {
            if (viewModel != null)
            {
                // Reports use the type of the model's values as the first key.
                LoadSettings(viewModel.Model.ValuesType.Name, viewModel.AppliedView);
                return;
            }

            LoadSettings(null, null);
        }

        public void FillSettings(PrintableControlLink settings)
        {
            settings.PaperKind = _paperKind;
            settings.Landscape = _landscape;
            settings.Margins.Left = _marginLeft;
            settings.Margins.Right = _marginRight;
            settings.Margins.Top = _marginTop;
            settings.Margins.Bottom = _marginBottom;
        }

        public void SaveSettings(PrintableControlLink settings)
        {
            // Values come from the printing system's page settings, where the user's changes in
            // the print dialog end up, not from the link's own properties.
            _paperKind = settings.PrintingSystem.PageSettings.PaperKind;
            _landscape = settings.PrintingSystem.PageSettings.Landscape;
            _marginLeft = settings.PrintingSystem.PageSettings.Margins.Left;
            _marginRight = settings.PrintingSystem.PageSettings.Margins.Right;
            _marginTop = settings.PrintingSystem.PageSettings.Margins.Top;
            _marginBottom = settings.PrintingSystem.PageSettings.Margins.Bottom;

            // Without both keys there is nothing to store the settings under, so they stay only in
            // memory.
            if (!string.IsNullOrEmpty(_id) && !string.IsNullOrEmpty(_secondaryId))
            {
                _config.Save(this);
            }
        }

        private void LoadSettings(string id, string secondaryId)
        {
            if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(secondaryId))
            {
                // Reloads only when the keys change. Example: "Order" and "Default" give Id
                // "Order_QuickPrintSettings". Calling again with the same pair keeps the in-memory
                // values, including unsaved ones.
                if (_id != id + "_QuickPrintSettings" || _secondaryId != secondaryId)
                {
                    _id = id + "_QuickPrintSettings";
                    _secondaryId = secondaryId;

                    // If the provider reports no stored entry, the defaults replace whatever the
                    // previous keys had left behind.
                    if (!_config.Get(this))
                    {
                        SetDefaultValues();
                    }
                }
            }
            else
            {
                _id = null;
                _secondaryId = null;
                SetDefaultValues();
            }
        }

        private void SetDefaultValues()
        {
            _paperKind = _paperKindDefault;
            _landscape = _landscapeDefault;
            _marginLeft = _marginLeftDefault;
            _marginRight = _marginRightDefault;
            _marginTop = _marginTopDefault;
            _marginBottom = _marginBottomDefault;
        }
    }
}
