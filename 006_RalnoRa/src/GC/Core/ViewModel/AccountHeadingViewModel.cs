/*
 * Edit screen for one account heading, with record navigation, save and delete, and an attached
 * picture. Setting AccountHeading, whether directly, through AccountHeadingID, through navigation
 * or through UpdateModel, deep-copies the entity through JSON. The same setter then refreshes the
 * record's position and whether documents refer to it, reloads the picture and pushes the copy to
 * the common model with SetModel. The _isnew flag marks a record not yet stored and drives
 * CanExecute, the save permission checks and the confirmation flow. SaveEntity validates, writes
 * the picture first so its ids are stored on the entity, and then saves through the presenter.
 * CanExecute runs the save and delete checks without messages, while the commands themselves run
 * them with messages shown.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    public class AccountHeadingViewModel : EntityViewModel<Entities.AccountHeadingBE>
    {
        #region Fields

        /// <summary>
        /// The working copy being edited; it is replaced by the AccountHeading setter and by
        /// NewEntity.
        /// </summary>
        private AccountHeadingBE _accountHeading = new AccountHeadingBE();
        private AccountHeadingPresenter _presenter = new AccountHeadingPresenter();

        /// <summary>
        /// Set for a blank record from NewEntity or from an unknown id, and cleared after a
        /// successful save or any navigation.
        /// </summary>
        private bool _isnew = false;
        private MenuGroups _menu = null;
        /// <summary>
        /// Position among the presenter's records, compared with LastAccountIndex for navigation; a
        /// new record sits at LastAccountIndex + 1.
        /// </summary>
        private int _currentIndex;
        /// <summary>
        /// True when the presenter reports no documents for the heading; deletion is refused while
        /// it is false.
        /// </summary>
        private bool _whithoutDocuments = false;

        private Stream _headingPicture;
        private Bitmap _headingBitmap;
        /// <summary>
        /// True when the current picture came from the store or has just been saved, so
        /// SavePictureToResource skips writing; the HeadingPicture setter clears it.
        /// </summary>
        private bool _loadedPicsFromResource = false;

        #endregion

        public AccountHeadingViewModel()
            : base()
        {
            // permitir abrir várias instâncias deste modulo
            AllowMultipleInstances = true;
            // support navigation
            SupportsNavigation = true;
        }

        #region Public Properties

        public AccountHeadingBE AccountHeading
        {
            get
            {
                return _accountHeading;
            }
            set
            {
                //we are not checking access, because we are not showing a record, we are showing a blank record
                this.IsBeingEdited = false;

                // IsBeingEdited is cleared first so an earlier record's state does not carry over;
                // the edit check for the incoming id runs only when the user has some permission.
                if (Permission.Any)
                {
                    CheckModelEdition(value.Id);
                }

                //make sure that doesn't has any reference to the model itself
                _accountHeading = JsonConvert.DeserializeObject<Entities.AccountHeadingBE>(JsonConvert.SerializeObject(value));

                // Index and document flag are taken from the copy before the picture loads and the
                // change notifications go out.
                _currentIndex = _presenter.GetAccountHeadingIndex(_accountHeading);
                _whithoutDocuments = !_presenter.HasDocumentsAssociated(_accountHeading);

                LoadPictureFromResource();

                base.RaisePropertyChanged("AccountHeading");
                base.RaisePropertyChanged("AccountHeadingID");
                base.RaisePropertyChanged("DefaultBalanceType");
                base.RaisePropertyChanged("Title");

                //Update Common Model
                this.SetModel(_accountHeading);
            }
        }

        #endregion

        #region Overrides

        public override string ColumnGenerator
        {
            get { return "columnGeneratorStyleWithWidth"; }
        }

        public override MenuGroups Menu
        {
            get
            {
                // The menu is built on first read from base.Menu and then reused.
                if (_menu == null)
                {
                    CreateMenu();
                }

                return _menu;
            }
        }

        #endregion

        public int AccountHeadingID
        {
            get
            {
                if (_accountHeading != null)
                {
                    return _accountHeading.Id;
                }
                else
                {
                    // Returns 1 only when no heading is set.
                    return 1;
                }
            }

            set
            {
                //caso em que se pesquisa pelo id
                AccountHeadingBE accountHeading = _presenter.GetAccountHeading(value);

                // An id with no stored heading gives a blank heading carrying that id, marked new
                // so a save inserts it rather than updates it.
                if (accountHeading == null)
                {
                    accountHeading = new AccountHeadingBE();
                    accountHeading.Id = value;
                    _isnew = true;
                }
                else
                {
                    _isnew = false;
                }

                // Going through the AccountHeading setter makes the copy, index, document flag,
                // picture and common-model update happen for this record too.
                this.AccountHeading = accountHeading;

                //we are not checking access, because we are not showing a record, we are showing a blank record
                this.IsBeingEdited = false;
                if (this.Permission.Any)
                {
                    CheckModelEdition(accountHeading.Id);
                }

                base.RaisePropertyChanged("AccountHeadingID");
                base.RaisePropertyChanged("AccountHeading");
                base.RaisePropertyChanged("DefaultBalanceType");
                base.RaisePropertyChanged("Title");
            }
        }

        public Stream HeadingPicture
        {
            get
            {
                if (_headingPicture != null)
                {
                    // The stream is rewound before decoding and again afterwards, so the Bitmap
                    // reads from the start and later readers do too; every read builds a new
                    // Bitmap and raises HeadingBitmap.
                    _headingPicture.Position = 0;
                    this.HeadingBitmap = new Bitmap(_headingPicture);
                    _headingPicture.Position = 0;
                }
                return _headingPicture;
            }

            set
            {
                _headingPicture = value;
                // A picture set from outside counts as not yet stored, so the next save writes it.
                _loadedPicsFromResource = false;
                base.RaisePropertyChanged("HeadingPicture");
            }
        }

        public Bitmap HeadingBitmap
        {
            get { return _headingBitmap; }
            set
            {
                _headingBitmap = value;
                base.RaisePropertyChanged("HeadingBitmap");
            }
        }

        public List<string> BalanceTypes
        {
            get
            {
                // A new three-item list is built on each read.
                return new List<string>()
                {
                    "(nenhum)",
                    "Débito",
                    "Crédito"
                };
            }
        }

        public int DefaultBalanceType
        {
            get
            {
                // Reads and writes go straight to the working copy, with no change notification.
                return this._accountHeading.DefaultBalanceType;
            }

            set
            {
                this._accountHeading.DefaultBalanceType = value;
            }
        }

        public override bool EntityIsBeingEdited(object KeyId)
        {
            try
            {
                // KeyId must be a string; any other type makes the cast throw and the method
                // returns false. It is true only for a stored (not new) record whose id text
                // matches, for a user with some permission.
                var idval = (string)KeyId;
                var myId = _accountHeading.Id.ToString();

                return _accountHeading != null && !_isnew && myId == idval && Permission.Any;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override string Title
        {
            get
            {
                if (_accountHeading != null)
                {
                    // Both title texts are passed with _isnew; the second joins a label with the
                    // heading's Name.
                    return Utils.Utils.SetTitle(_isnew, Language.Translate(34176), Language.Translate(34177) + _accountHeading.Name);
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public override AccountHeadingBE Model { get { return _accountHeading; } }

        public override PresenterBase<AccountHeadingBE> Presenter
        {
            get { return _presenter; }
        }

        protected override bool CanExecute(Framework.CommandParameter param)
        {
            // A missing parameter leaves the command enabled.
            if (param == null)
            {
                return true;
            }
            else
            {
                switch (param.Action)
                {
                    // Save and delete are checked silently here so button state can be polled
                    // without message boxes.
                    case "save":
                        return CanSaveAccountHeading(false);
                    case "delete":
                        return CanDeleteAccountHeading(false);
                    case "next":
                        // Next and last are enabled while the index is below LastAccountIndex and
                        // there are records; previous and first while the index is above 0. Each
                        // is also enabled for a new record, e.g. with LastAccountIndex 4 and index
                        // 4, next is enabled only when _isnew.
                        if (_currentIndex < _presenter.LastAccountIndex && _presenter.LastAccountIndex >= 0)
                        {
                            return true;
                        }
                        else
                        {
                            return _isnew;
                        }

                    case "previous":
                        if (_currentIndex > 0 && _presenter.LastAccountIndex >= 0)
                        {
                            return true;
                        }
                        else
                        {
                            return _isnew;
                        }

                    case "first":
                        if (_currentIndex > 0 && _presenter.LastAccountIndex >= 0)
                        {
                            return true;
                        }
                        else
                        {
                            return _isnew;
                        }

                    case "last":
                        // && binds before ||, so _isnew alone is enough to enable this.
                        return _currentIndex < _presenter.LastAccountIndex && _presenter.LastAccountIndex >= 0 || _isnew;
                }

                // Any other action is enabled.
                return true;
            }
        }

        public override void SaveEntity(Framework.CommandParameter param)
        {
            // Called with messages shown, so a refused save explains why.
            if (CanSaveAccountHeading() == false)
                return;

            try
            {
                MessageResult res = MessageResult.None;
                string _param = string.Empty;
                try
                {
                    // ExtraData "onClose" marks a save made while closing: no prompt is shown and
                    // the save is treated as confirmed.
                    if (param != null && param.ExtraData != null)
                    {
                        _param = param.ExtraData.ToString();
                    }
                }
                catch
                {
                }

                // The prompt appears only for a stored record, when the user's preference asks for
                // confirmation and the view is not closing.
                if (_isnew == false && SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation && _param != "onClose")
                {
                    res = MessageDispatcher.Show(Language.Translate(34178), Language.Translate(34179), MessageButton.YesNo, MessageImage.Question);
                }

                if (_param == "onClose")
                {
                    res = MessageResult.Yes;
                }

                // existing accounts, ask before changing otherwise just save it
                if (_isnew || res == MessageResult.Yes || SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation == false)
                {
                    var response = Validate(param);
                    if (response.Success)
                    {
                        // The picture is written before the entity so any new PictureId and
                        // ThumbId go out with the record.
                        SavePictureToResource();

                        if (_presenter.Save(_accountHeading, _isnew))
                        {
                            OnResponseSuccess();

                            if (_isnew)
                            {
                                MessageDispatcher.ViewMessage(Language.Translate(34180), Language.Translate(34181, new string[] { _accountHeading.Name }));
                            }
                            else
                            {
                                MessageDispatcher.ViewMessage(Language.Translate(34180), Language.Translate(34182, new string[] { _accountHeading.Name }));
                            }

                            // From here the record counts as stored, which switches later saves to
                            // updates and lets delete pass its new-record check.
                            _isnew = false;

                            base.RaisePropertyChanged("AccountHeadingID");
                            base.RaisePropertyChanged("AccountHeading");

                            //Update Common Model
                            this.SetModel(_accountHeading);

                            base.RaiseRefreshData();

                            OnEntitySaved(_accountHeading);
                        }
                    }
                    else
                    {
                        // A failed validation is reported and neither picture nor record is
                        // written.
                        OnResponseUnsuccess(response);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override void NewEntity(Framework.CommandParameter param)
        {
            // Runs only when the current record can be closed; the new id comes from the
            // presenter's next free id.
            if (CanCloseRecord())
            {
                try
                {
                    //create a new account heading with a brand new id
                    _accountHeading = new AccountHeadingBE()
                    {
                        Id = _presenter.GetNextFreeAccountId()
                    };

                    _isnew = true;

                    //caso tenha imagem, apaga a sua referencia
                    DeleteImage();

                    // Places the new record just past the last stored index.
                    _currentIndex = _presenter.LastAccountIndex + 1;

                    base.RaisePropertyChanged("AccountHeadingID");
                    base.RaisePropertyChanged("AccountHeading");
                    base.RaisePropertyChanged("DefaultBalanceType");
                    base.RaisePropertyChanged("Title");

                    //Update Common Model
                    this.SetModel(_accountHeading);

                    // Extra-field entries are reset for the new record.
                    base.NewExtraFieldsRegistries();
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        public override void DeleteEntity(Framework.CommandParameter param)
        {
            try
            {
                // Called with messages shown; nothing is deleted when it fails.
                if (CanDeleteAccountHeading() == false)
                    return;

                // Only after the presenter confirms the delete are extra fields removed, views
                // refreshed and this view closed.
                if (_presenter.Delete(_accountHeading))
                {
                    base.DeleteExtraFieldsRegistries();

                    base.RaisePropertyChanged("AccountHeadingID");
                    base.RaisePropertyChanged("AccountHeading");
                    base.RaiseRefreshData();

                    //Update Common Model
                    this.SetModel(_accountHeading);

                    CloseView(null);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override Type ModelType
        {
            get { return typeof(AccountHeadingBE); }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _accountHeading; }
        }

        private void CloseView(CommandParameter param)
        {
            this.RaiseViewClosureRequest(false);
        }

        /// <summary>
        /// Determina se se pode eliminar a categoria actual
        /// </summary>
        /// <param name="showMessage">Indica se deve ser mostrada uma mensagem de feedback com os erros encontrados</param>
        private bool CanDeleteAccountHeading(bool showMessage = true)
        {
            // The checks are chained: missing delete permission, then an edit by someone else,
            // then the record's own state; only the first failing branch reports, though the
            // new-record and has-documents errors can both appear.
            List<string> listErrors = new List<string>();

            if (!this.Permission.Delete)
            {
                listErrors.Add(Language.Translate(34185));
            }
            else if (IsBeingEdited)
            {
                listErrors.Add(Language.Translate(34186));
            }
            else if (_accountHeading != null)
            {
                if (_isnew == true)
                {
                    listErrors.Add(Language.Translate(34187));
                }
                if (_whithoutDocuments == false)
                {
                    listErrors.Add(Language.Translate(34188));
                }
            }

            if (listErrors.Count > 0)
            {
                if (showMessage)
                {
                    MessageValidation.ShowMessage(Language.Translate(34189), Language.Translate(34190), Language.Translate(34191), listErrors, ViewMessageImage.Warning);
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determina se se deve ser possivel guardar a instancia actual.
        /// </summary>
        /// <param name="showMessage">Indica se deve ser mostrada uma mensagem de feedback com os erros encontrados</param>
        private bool CanSaveAccountHeading(bool showMessage = true)
        {
            // Same pattern as the delete check: permission (New for a new record, Edit otherwise),
            // then an edit lock, then empty Name and empty Description, which are both reported if
            // both are empty.
            List<string> listErrors = new List<string>();

            //Verificar se existe permissões para gravar
            if (_isnew && !Permission.New)
            {
                listErrors.Add(Language.Translate(34192));
            }
            else if (_isnew == false && !Permission.Edit)
            {
                listErrors.Add(Language.Translate(34193));
            }

            //se estiver a ser editado, não permite guardar
            else if (IsBeingEdited)
            {
                listErrors.Add(Language.Translate(34194));
            }

            else if (_accountHeading != null)
            {
                if (string.IsNullOrEmpty(_accountHeading.Name))
                {
                    listErrors.Add(Language.Translate(34195));
                }

                if (string.IsNullOrEmpty(_accountHeading.Description))
                {
                    listErrors.Add(Language.Translate(34196));
                }
            }

            if (listErrors.Count > 0)
            {
                if (showMessage)
                {
                    MessageValidation.ShowMessage(Language.Translate(34189), Language.Translate(34197), Language.Translate(34191), listErrors, ViewMessageImage.Warning);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Cria as opções de menu da Page actual.
        /// </summary>
        private void CreateMenu()
        {
            //Create grouo of menus
            _menu = base.Menu;
        }

        #region SEARCH PROGRESS

        /// <summary>
        /// Faz a resolução do texto pesquisado na module RalnoRa na Page actual
        /// </summary>
        /// <param name="accountHeading">devolve a AccountHeading que foi encontrada</param>
        public bool FindAccountHeading(out AccountHeadingBE accountHeading, string searchString)
        {
            // This local presenter hides the field, so the search runs on a fresh instance; the
            // method returns true only when a heading was found.
            AccountHeadingPresenter _presenter = new AccountHeadingPresenter();

            accountHeading = Search.FindEntity<AccountHeadingBE>(_presenter, null, searchString, false, false);

            if (accountHeading != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion

        #region EntityViewModel Specific

        public override string[] BindingEntityKeysValues
        {
            get
            {
                // Always a single key, which is an empty string when there is no model.
                if (this.Model != null)
                {
                    return new string[1] { this.Model.Id.ToString() };
                }
                else
                {
                    return new string[1] { "" };
                }
            }
        }

        public override Type ModelKeyType
        {
            get { return this.Model.Id.GetType(); }
        }

        public override string ModelKeyString
        {
            get { return this.Model.Id.ToString(); }
        }

        #endregion

        #region NavigableViewModel

        protected override void NavigateFirst()
        {
            // LastAccountIndex below 0 means there are no records, and nothing happens.
            if (_presenter.LastAccountIndex >= 0)
            {
                AccountHeading = _presenter.Get(0);
                // The setter sets _currentIndex from the presenter first; it is then set to 0
                // here.
                _currentIndex = 0;

                base.RaisePropertyChanged("Title");
                base.RaisePropertyChanged("AccountHeadingID");

                // _isnew is cleared after the setter runs, so the loaded record counts as stored.
                _isnew = false;
            }
        }

        protected override void NavigateLast()
        {
            if (_presenter.LastAccountIndex >= 0)
            {
                AccountHeading = _presenter.Get(_presenter.LastAccountIndex);
                _currentIndex = _presenter.LastAccountIndex;

                base.RaisePropertyChanged("Title");
                base.RaisePropertyChanged("AccountHeadingID");

                _isnew = false;
            }
        }

        protected override void NavigateNext()
        {
            // Past the end it wraps around: with LastAccountIndex 2 and index 2, next calls
            // NavigateFirst and lands on index 0.
            if (_presenter.LastAccountIndex >= 0 && _currentIndex < _presenter.LastAccountIndex)
            {
                _currentIndex += 1;
                AccountHeading = _presenter.Get(_currentIndex);

                base.RaisePropertyChanged("Title");
                base.RaisePropertyChanged("AccountHeadingID");

                _isnew = false;
            }
            else
            {
                NavigateFirst();
            }
        }

        protected override void NavigatePrevious()
        {
            // Before the start it wraps to the last record through NavigateLast.
            if (_presenter.LastAccountIndex >= 0 && _currentIndex > 0)
            {
                _currentIndex -= 1;
                AccountHeading = _presenter.Get(_currentIndex);

                base.RaisePropertyChanged("Title");
                base.RaisePropertyChanged("AccountHeadingID");

                _isnew = false;
            }
            else
            {
                NavigateLast();
            }
        }

        #endregion

        #region Account Heading Image

        public void LoadPictureFromResource()
        {
            // A non-empty ThumbId means a stored picture exists. The stream is fetched by that id,
            // decoded into the bitmap, and the flag is set so the next save does not write it
            // again.
            if (AccountHeading.ThumbId != Guid.Empty)
            {
                //load image from resource data base
                PictureResourceManager _picMan = new PictureResourceManager();
                _headingPicture = _picMan.GetImageStream(AccountHeading.ThumbId);

                this.HeadingBitmap = new Bitmap(_headingPicture);

                if (this.HeadingBitmap != null)
                {
                    //image loaded, no need to save it again
                    _loadedPicsFromResource = true;
                }
                else
                {
                    _headingPicture = null;
                }
            }
            else
            {
                // Without a stored picture both fields are cleared directly; the notifications
                // below still refresh the bindings.
                _headingPicture = null;
                _headingBitmap = null;
            }

            base.RaisePropertyChanged("AccountHeading");
            base.RaisePropertyChanged("HeadingPicture");
            base.RaisePropertyChanged("HeadingBitmap");
        }

        public bool SavePictureToResource()
        {
            //save image to resource data base
            if (_loadedPicsFromResource == false)
            {
                PictureResourceManager _picMan = new PictureResourceManager();

                if (((AccountHeading.ThumbId != System.Guid.Empty) & (HeadingBitmap != null)))
                {
                    //update existing image
                    try
                    {
                        _picMan.UpdatePicture(AccountHeading.PictureId, AccountHeading.ThumbId, HeadingBitmap);
                    }
                    catch (Exception ex)
                    {
                        MessageDispatcher.Show(ex.Message, Language.Translate(34189));
                        return false;
                    }
                }
                else if (((AccountHeading.ThumbId == System.Guid.Empty) & (HeadingBitmap != null)))
                {
                    //insert new image
                    try
                    {
                        Guid[] retPics = _picMan.SavePicture(HeadingBitmap);
                        // SavePicture returns the picture id at index 0 and the thumbnail id at
                        // index 1.
                        AccountHeading.PictureId = retPics[0];
                        AccountHeading.ThumbId = retPics[1];
                    }
                    catch (Exception ex)
                    {
                        MessageDispatcher.Show(ex.Message, Language.Translate(34189));
                        return false;
                    }
                }
                else if (((AccountHeading.ThumbId != System.Guid.Empty) & (HeadingBitmap == null)))
                {
                    //delete from database
                    _picMan.Delete(AccountHeading.ThumbId);
                    _picMan.Delete(AccountHeading.PictureId);
                    // Both ids are reset so the entity no longer points at the deleted pictures.
                    AccountHeading.ThumbId = System.Guid.Empty;
                    AccountHeading.PictureId = System.Guid.Empty;
                }
            }

            // Reached on every path except a failed update or insert, which shows the error and
            // returns false with the flag left unchanged.
            _loadedPicsFromResource = true;

            return true;
        }

        /// <summary>
        /// Eliminar a imagem da instancia actual
        /// </summary>
        public void DeleteImage()
        {
            // The fields are cleared directly, not through the setters, and the ids are reset to
            // Guid.Empty; _loadedPicsFromResource is left unchanged.
            this._headingPicture = null;
            this._headingBitmap = null;
            _accountHeading.PictureId = default(Guid);
            _accountHeading.ThumbId = default(Guid);
            base.RaisePropertyChanged("HavePicture");
            base.RaisePropertyChanged("HeadingPicture");
            base.RaisePropertyChanged("HeadingBitmap");

            // Update this record (if already exists on DB)
            this.BaseSetModel(_accountHeading);
        }

        /// <summary>
        /// Indica se contém imagem
        /// </summary>
        public bool HavePicture
        {
            get
            {
                if (this._accountHeading != null)
                {
                    // Decided by PictureId alone, not by the loaded bitmap.
                    if (_accountHeading.PictureId != System.Guid.Empty)
                        return true;
                }

                return false;
            }
        }

        #endregion

        public override bool IsNew
        {
            get
            {
                return this._isnew;
            }
            protected set
            {
                this._isnew = value;
            }
        }

        public override void UpdateModel(object model, bool isEntityModel)
        {
            // Models of any other type are ignored; a matching one goes through the AccountHeading
            // setter.
            if (model is AccountHeadingBE)
            {
                AccountHeading = (AccountHeadingBE)model;
            }
        }

        #region Foto

        public bool ExistCameras
        {
            get
            {
                // Camera settings are loaded on every read; the result is true when at least one
                // camera is configured.
                if (Utils.CamerasSettings.LoadCameras().Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool ExistScans
        {
            get
            {
                return WIAScanner.HaveScanners();
            }
        }

        #endregion
    }
}
