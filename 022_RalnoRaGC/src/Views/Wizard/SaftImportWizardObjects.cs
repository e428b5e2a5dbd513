using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.GC.Core;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The SAF-T import's file page: the file and what to import from it (ImportList: customers,
    /// suppliers, items, documents). Its slide's result is the file path.
    /// </summary>
    public class SaftImportSettingsObject : IWizardObject
    {
        public SaftImportSettingsObject(string keyId)
        {
            KeyId = keyId;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public bool[] ImportList { get; } = { true, true, true, true };

        public IWizardSlide CreateNew() => new SaftImportSettingsSlide(this);

        public Type GetSlideType() => typeof(SaftImportSettingsSlide);
    }

    /// <summary>
    /// The SAF-T import's confirmation page and the settings every page gave: the file (read when
    /// first asked for after the path changes; null when it cannot be read) and each page's choice.
    /// </summary>
    public class SaftImportSettingsConfirmationObject : IWizardObject
    {
        private string _filePath;
        private AuditFile _saft;

        public SaftImportSettingsConfirmationObject(string keyId)
        {
            KeyId = keyId;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public string FilePath
        {
            get { return _filePath; }
            set
            {
                _filePath = value;
                _saft = null;
            }
        }

        public AuditFile Saft
        {
            get
            {
                if (_saft == null && !string.IsNullOrEmpty(_filePath))
                {
                    try
                    {
                        _saft = AuditFile.Load(_filePath);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }
                return _saft;
            }
        }

        public KeyValuePair<int, KeyValuePair<EntityModel, Entity>>? ClientsSettings { get; set; }

        public KeyValuePair<int, KeyValuePair<EntityModel, Entity>>? SuppliersSettings { get; set; }

        public KeyValuePair<int, KeyValuePair<EntityModel, ItemBE>>? ItemsSettings { get; set; }

        public SaftDocumentImportSettings DocumentsSettings { get; set; }

        public IWizardSlide CreateNew() => new SaftImportSettingsConfirmationSlide(this);

        public Type GetSlideType() => typeof(SaftImportSettingsConfirmationSlide);
    }

    /// <summary>
    /// The customers' (isClient) or suppliers' page: what to do with an existing code and the
    /// entity model new ones start from.
    /// </summary>
    public class SaftEntityImportSettingsObject : IWizardObject
    {
        public SaftEntityImportSettingsObject(string keyId, bool isClient)
        {
            KeyId = keyId;
            IsClient = isClient;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public bool IsClient { get; }

        public IWizardSlide CreateNew() => new SaftEntityImportSettingsSlide(this);

        public Type GetSlideType() => typeof(SaftEntityImportSettingsSlide);
    }

    /// <summary>
    /// The items' page: what to do with an existing code and the item model new ones start from.
    /// </summary>
    public class SaftItemImportSettingsObject : IWizardObject
    {
        public SaftItemImportSettingsObject(string keyId)
        {
            KeyId = keyId;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public IWizardSlide CreateNew() => new SaftItemImportSettingsSlide(this);

        public Type GetSlideType() => typeof(SaftItemImportSettingsSlide);
    }

    /// <summary>
    /// The documents' page: the invoice types of the wizard's file to import.
    /// </summary>
    public class SaftDocumentImportSettingsObject : IWizardObject
    {
        public SaftDocumentImportSettingsObject(string keyId, ImportSaftDataWizardManager manager)
        {
            KeyId = keyId;
            Manager = manager;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public ImportSaftDataWizardManager Manager { get; }

        public IWizardSlide CreateNew() => new SaftDocumentImportSettingsSlide(this);

        public Type GetSlideType() => typeof(SaftDocumentImportSettingsSlide);
    }

    /// <summary>
    /// The page that runs the import with the wizard's settings; its result is the import's log.
    /// </summary>
    public class SaftImportProcessObject : IWizardObject
    {
        public SaftImportProcessObject(string keyId, ImportSaftDataWizardManager manager)
        {
            KeyId = keyId;
            Manager = manager;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public ImportSaftDataWizardManager Manager { get; }

        public IWizardSlide CreateNew() => new SaftImportProcessSlide(this);

        public Type GetSlideType() => typeof(SaftImportProcessSlide);
    }
}
