/*
 * Edits and persists the settings for importing PDT document files. The settings are a
 * PDTDocumentDefinition loaded through ConfigHelper with SecondaryIdMode.Type; if none is stored,
 * a fresh one with separators turned off is created. The IsDirectory and UseSeparator setters
 * change the stored fields that depend on them and raise change notifications for the derived
 * bound properties. Save checks the file path and the separator character before writing the
 * definition back through the same ConfigHelper mode.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class PDTDocumentDefinitionViewModel : ViewModelBase
    {

        private PDTDocumentDefinition _pdtDocumentDefinition;
        private string _titleColumn;

        public PDTDocumentDefinitionViewModel()
        {
            // Loads with the same SecondaryIdMode.Type that Save uses, so a definition saved
            // earlier is read back here.
            _pdtDocumentDefinition = RalnoRa.Framework.ConfigHelper.Load<PDTDocumentDefinition>(RalnoRa.Framework.SecondaryIdMode.Type);
            // A null result means nothing was stored yet. The default definition starts without
            // separators, matching the TitleColumn text picked for that case.
            if (_pdtDocumentDefinition == null)
            {
                _pdtDocumentDefinition = new PDTDocumentDefinition();
                _pdtDocumentDefinition.UseSeparator = false;
                _titleColumn = Language.Translate(34098);
            }
            else
            {
                // Only picks the column caption; unlike the UseSeparator setter, it leaves the
                // stored positions and character as they were loaded.
                if (!_pdtDocumentDefinition.UseSeparator)
                {
                    _titleColumn = Language.Translate(34098);
                }
                else
                {
                    _titleColumn = Language.Translate(34106);
                }
            }
        }

        /// <summary>
        /// Returns null for ModelType, Menu, BasePresenter and BaseModel: this view model works on
        /// a config object, not an entity with a presenter.
        /// </summary>
        public override Type ModelType
        {
            get { return null; }
        }

        public override string Title
        {
            get
            {
                return Language.Translate(34107);
            }
        }

        public override MenuGroups Menu
        {
            get { return default(MenuGroups); }
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return null; }
        }

        public bool IsDirectory
        {
            get
            {
                return _pdtDocumentDefinition.IsDirectory;
            }
            set
            {
                // Switching between directory and file mode empties FilePath, so Save warns and
                // refuses until a new path is chosen.
                _pdtDocumentDefinition.IsDirectory = value;
                _pdtDocumentDefinition.FilePath = "";
                RaisePropertyChanged("PDTDocumentDefinition");
            }
        }
        public PDTDocumentDefinition PDTDocumentDefinition
        {
            get { return _pdtDocumentDefinition; }
            // Replaces the definition without any change notification and without recomputing
            // _titleColumn.
            set { _pdtDocumentDefinition = value; }
        }

        #region PDT file Import

        /// <summary>
        /// CharacterEnable and ValueEnable are always opposite values derived from UseSeparator.
        /// </summary>
        public bool CharacterEnable
        {
            get
            {
                return _pdtDocumentDefinition.UseSeparator;
            }
        }
        public bool ValueEnable
        {
            get
            {
                return !_pdtDocumentDefinition.UseSeparator;
            }
        }
        public string TitleColumn
        {
            get { return _titleColumn; }
        }

        public bool UseSeparator
        {
            get
            {
                return _pdtDocumentDefinition.UseSeparator;
            }
            set
            {
                _pdtDocumentDefinition.UseSeparator = value;
                // Turning separators off clears Character and zeroes all four positions. Turning
                // them on sets Reference 1, Amount 2, PriceUnit 3 and Warehouse 4.
                if (!_pdtDocumentDefinition.UseSeparator)
                {
                    _titleColumn = Language.Translate(34098);
                    _pdtDocumentDefinition.Character = "";
                    _pdtDocumentDefinition.ReferencePosIni = 0;
                    _pdtDocumentDefinition.AmountPosIni = 0;
                    _pdtDocumentDefinition.PriceUnitPosIni = 0;
                    _pdtDocumentDefinition.WarehousePosIni = 0;
                }
                else
                {
                    _titleColumn = Language.Translate(34106);
                    _pdtDocumentDefinition.ReferencePosIni = 1;
                    _pdtDocumentDefinition.AmountPosIni = 2;
                    _pdtDocumentDefinition.PriceUnitPosIni = 3;
                    _pdtDocumentDefinition.WarehousePosIni = 4;
                }

                // Dependent values such as TitleColumn, ValueEnable and CharacterEnable are
                // computed, so each must be announced here or the bindings keep showing stale
                // values.
                RaisePropertyChanged("TitleColumn");
                RaisePropertyChanged("UseSeparator");
                RaisePropertyChanged("ValueEnable");
                RaisePropertyChanged("CharacterEnable");
                RaisePropertyChanged("PDTDocumentDefinition");
            }
        }
        public bool Save()
        {
            // A null, empty or whitespace-only path fails with a warning and nothing is written.
            if (!String.IsNullOrEmpty(_pdtDocumentDefinition.FilePath) && !String.IsNullOrWhiteSpace(_pdtDocumentDefinition.FilePath))
            {
                // Separator mode needs a non-empty Character. Without one, the save is refused
                // before anything reaches ConfigHelper.
                if (_pdtDocumentDefinition.UseSeparator && String.IsNullOrEmpty(_pdtDocumentDefinition.Character))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34108), Language.Translate(34109));
                    return false;
                }
                RalnoRa.Framework.ConfigHelper.Save(_pdtDocumentDefinition, RalnoRa.Framework.SecondaryIdMode.Type);
                MessageDispatcher.ViewMessage(Language.Translate(34110), Language.Translate(34111));

                return true;
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(34108), Language.Translate(37872));
                return false;
            }

        }
        #endregion
    }
}
