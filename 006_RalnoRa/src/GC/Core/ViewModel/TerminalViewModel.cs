using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The terminals' settings (TerminalView; the sales screen opens the current terminal): one
    /// terminal by id (an id with no stored terminal starts a new one), stored through
    /// TerminalPresenter with the print settings of its document types (ListDocPrintConfig) and the
    /// defaults of its documents (DocDefaultsConfig, by document type); its coupon printers are
    /// stored as they are edited. A print setting or a document default can be copied to another
    /// terminal. The shortcut keys and the card terminal settings are asked of the view.
    /// </summary>
    public class TerminalViewModel : EntityViewModel<TerminalBE>
    {
        private readonly TerminalPresenter _presenter = new TerminalPresenter();
        private readonly DokPrinterProvider _printers = new DokPrinterProvider();
        private TerminalBE _terminal;
        private Dictionary<int, DocDefaultsConfig> _docDefaults = new Dictionary<int, DocDefaultsConfig>();
        private bool _isNew;

        public TerminalViewModel()
            : this(false)
        {
        }

        public TerminalViewModel(bool isStartup)
        {
            IsStartup = isStartup;
            SupportsNavigation = true;
            MenuGroup devices = new MenuGroup("Devices", Language.Translate(30102));
            devices.Items.Add(CreateMenuButton("ShortcutKeys", Language.Translate(35542), "shortcutKeys", "16x16/keyboard.png", "32x32/keyboard.png",
                p => RequestShortcutKeys?.Invoke(this, new RequestShortcutKeysEventArgs(_terminal.Id))));
            devices.Items.Add(CreateMenuButton("TPAConfig", Language.Translate(41025), "tpaConfig", "16x16/tpa.png", "32x32/tpa.png",
                p => RequestTPAIngenicoConfig?.Invoke(this, new RequestTPAIngenicoEventArgs(_terminal))));
            ((MenuGroup)Menu.Items[0]).Items.Add(devices);
            NewEntity(null);
        }

        public event EventHandler<RequestShortcutKeysEventArgs> RequestShortcutKeys;

        public event EventHandler<RequestTPAIngenicoEventArgs> RequestTPAIngenicoConfig;

        /// <summary>The terminal is being set up at the program's first start (without its POS mode panel).</summary>
        public bool IsStartup { get; }

        public bool ShowPOSMode => !IsStartup;

        public TerminalBE Terminal
        {
            get { return _terminal; }
            set
            {
                _isNew = false;
                SetTerminal(value);
            }
        }

        public int CurrentId
        {
            get { return _terminal.Id; }
            set
            {
                TerminalBE stored = _presenter.GetTerminal(value);
                _isNew = stored == null;
                SetTerminal(stored ?? new TerminalBE() { Id = value });
            }
        }

        /// <summary>The coupon printers of all terminals (a print setting may name another terminal's).</summary>
        public List<DokPrinter> DokPrintersList { get; private set; }

        public List<DokPrinter> DokTerminalPrintersList => DokPrintersList.Where(x => x.TerminalId == _terminal.Id).ToList();

        public DokPrinter SelectedDokPrinter { get; set; }

        public List<DocPrintConfig> DocPrintConfigs => _terminal.ListDocPrintConfig.ListPrintConfig;

        public DocPrintConfig SelectedDocPrintConfig { get; set; }

        /// <summary>The print setting being edited (DocPrintConfigView): a new one or a copy of the selected one.</summary>
        public DocPrintConfig CurrentDocPrintConfig { get; private set; }

        public List<DocDefaultsConfig> DocDefaultsConfigs => _docDefaults.Values.ToList();

        public DocDefaultsConfig SelectedDocDefaultsConfig { get; set; }

        /// <summary>The document defaults being edited (DocDefaultsConfigView).</summary>
        public DocDefaultsConfig CurrentDocDefaultsConfig { get; private set; }

        public ICashMachine CashMachineDriver => CashMachine.Current;

        /// <summary>The screen edits a copy: the stored terminal is replaced when it is saved.</summary>
        public void SetTerminal(TerminalBE terminal)
        {
            _terminal = Copy(terminal);
            _docDefaults = _isNew ? new Dictionary<int, DocDefaultsConfig>() : _presenter.Provider.GetAllDocDefaultsConfig(_terminal.Id);
            DokPrintersList = _printers.GetAllPrinters();
            SetModel(_terminal);
            RaiseProperties();
        }

        public void NewDocPrintConfig()
        {
            CurrentDocPrintConfig = new DocPrintConfig();
        }

        public void SetDocPrintConfig()
        {
            CurrentDocPrintConfig = Copy(SelectedDocPrintConfig);
        }

        /// <summary>A print setting needs its document type.</summary>
        public bool CanAddDocPrintConf()
        {
            return CurrentDocPrintConfig != null && CurrentDocPrintConfig.DocId > 0;
        }

        /// <summary>The edited print setting replaces the one of its document type.</summary>
        public void AddDocPrintConfig()
        {
            Replace(DocPrintConfigs, CurrentDocPrintConfig);
            RaisePropertyChanged("DocPrintConfigs");
        }

        public void DeleteSelectedDocPrintConfig()
        {
            DocPrintConfigs.Remove(SelectedDocPrintConfig);
            RaisePropertyChanged("DocPrintConfigs");
        }

        public void NewDocDefaultsConfig()
        {
            CurrentDocDefaultsConfig = new DocDefaultsConfig() { TerminalId = _terminal.Id };
        }

        public void SetDocDefaultsConfig()
        {
            CurrentDocDefaultsConfig = Copy(SelectedDocDefaultsConfig);
        }

        public bool CanAddDocDefaultsConf()
        {
            return CurrentDocDefaultsConfig != null && CurrentDocDefaultsConfig.DocId > 0;
        }

        public void AddDocDefaultsConfig()
        {
            _docDefaults[CurrentDocDefaultsConfig.DocId] = CurrentDocDefaultsConfig;
            RaisePropertyChanged("DocDefaultsConfigs");
        }

        public void DeleteSelectedDocDefaultConfig()
        {
            _docDefaults.Remove(SelectedDocDefaultsConfig.DocId);
            RaisePropertyChanged("DocDefaultsConfigs");
        }

        /// <summary>The selected print setting is stored on a terminal the user picks (replacing that terminal's one of the same document type).</summary>
        public void SavePrintConfigToAnotherTerminal()
        {
            TerminalBE other = PickAnotherTerminal(SelectedDocPrintConfig);
            if (other == null)
                return;
            Replace(other.ListDocPrintConfig.ListPrintConfig, Copy(SelectedDocPrintConfig));
            _presenter.Save(other, false);
        }

        /// <summary>The selected document defaults are stored on a terminal the user picks.</summary>
        public void SaveDocDefaultToAnotherTerminal()
        {
            TerminalBE other = PickAnotherTerminal(SelectedDocDefaultsConfig);
            if (other == null)
                return;
            Dictionary<int, DocDefaultsConfig> defaults = _presenter.Provider.GetAllDocDefaultsConfig(other.Id);
            DocDefaultsConfig copy = Copy(SelectedDocDefaultsConfig);
            copy.Guid = Guid.Empty;
            copy.TerminalId = other.Id;
            defaults[copy.DocId] = copy;
            _presenter.Provider.DeleteDocDefaultsConfig(other.Id);
            _presenter.Provider.SaveDocDefaultsConfig(defaults, other.Id);
        }

        /// <summary>A coupon printer edited in its dialog is stored at once; the terminal's default follows the dialog's check.</summary>
        public void DokPrinterEdited(DokPrinter printer, bool isNew, bool isDefault)
        {
            _printers.Save(printer);
            if (isDefault)
                _terminal.TerminalMisc.DokPrinterDefault = printer.Id;
            else if (_terminal.TerminalMisc.DokPrinterDefault == printer.Id)
                _terminal.TerminalMisc.DokPrinterDefault = 0;
            DokPrintersList = _printers.GetAllPrinters();
            RaisePropertyChanged("DokTerminalPrintersList");
        }

        public void DeleteSelectedDokPrinter()
        {
            _printers.Delete(SelectedDokPrinter);
            DokPrintersList = _printers.GetAllPrinters();
            RaisePropertyChanged("DokTerminalPrintersList");
        }

        /// <summary>The licence file chosen becomes the one the program reads (and checks) at its next start.</summary>
        public void AddNewLicence(string path)
        {
            File.Copy(path, Path.Combine(Constant.GetApplicationPath(), Constant.LicFile), true);
        }

        public override void NewEntity(CommandParameter param)
        {
            if (param != null && !CanCloseRecord())
                return;
            _isNew = true;
            int next = _presenter.GetEntityList().Select(x => x.Id).DefaultIfEmpty(0).Max() + 1;
            SetTerminal(new TerminalBE() { Id = next });
        }

        /// <summary>A terminal needs a description; its document defaults are stored with it.</summary>
        public override void SaveEntity(CommandParameter param)
        {
            if (string.IsNullOrWhiteSpace(_terminal.Description))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(20158));
                return;
            }
            if (!_presenter.Save(_terminal, _isNew))
                return;
            _presenter.Provider.DeleteDocDefaultsConfig(_terminal.Id);
            _presenter.Provider.SaveDocDefaultsConfig(_docDefaults, _terminal.Id);
            _isNew = false;
            OnResponseSuccess();
            RaiseRefreshData();
            OnEntitySaved(_terminal);
            RaiseProperties();
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_isNew || !_presenter.Delete(_terminal))
                return;
            RaiseRefreshData();
            SetModel(null);
            CloseView(null);
        }

        protected override void NavigateFirst()
        {
            Navigate(x => x.First());
        }

        protected override void NavigateLast()
        {
            Navigate(x => x.Last());
        }

        protected override void NavigateNext()
        {
            Navigate(x => x.FirstOrDefault(t => t.Id > _terminal.Id));
        }

        protected override void NavigatePrevious()
        {
            Navigate(x => x.LastOrDefault(t => t.Id < _terminal.Id));
        }

        private void Navigate(Func<List<TerminalBE>, TerminalBE> pick)
        {
            List<TerminalBE> terminals = _presenter.GetEntityList().OrderBy(x => x.Id).ToList();
            TerminalBE terminal = terminals.Count > 0 ? pick(terminals) : null;
            if (terminal != null)
                Terminal = terminal;
        }

        private TerminalBE PickAnotherTerminal(object selected)
        {
            if (selected == null)
                return null;
            return MessageDispatcher.FindEntity(_presenter.GetEntityList().Where(x => x.Id != _terminal.Id).ToList(), null, Title);
        }

        private static void Replace(List<DocPrintConfig> configs, DocPrintConfig config)
        {
            configs.RemoveAll(x => x.DocId == config.DocId || x.Guid == config.Guid);
            configs.Add(config);
        }

        private static T Copy<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("Terminal");
            RaisePropertyChanged("CurrentId");
            RaisePropertyChanged("DocPrintConfigs");
            RaisePropertyChanged("DocDefaultsConfigs");
            RaisePropertyChanged("DokTerminalPrintersList");
            RaisePropertyChanged("Title");
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return param == null || param.Action != "delete" || !_isNew;
        }

        public override bool IsNew
        {
            get { return _isNew; }
            protected set { _isNew = value; }
        }

        public override string[] BindingEntityKeysValues => null;

        public override TerminalBE Model => _terminal;

        public override PresenterBase<TerminalBE> Presenter => _presenter;

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => _terminal;

        public override Type ModelType => typeof(TerminalBE);

        public override string Title => Language.Translate(30247) + (_isNew || _terminal == null ? string.Empty : ": " + _terminal.Description);
    }
}
