using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// A campaign (sales promotion, ribbon "Campaigns" through the entity list, 022 CampaignsView):
    /// its period, the terminals it runs on (CampaignTree, one node a terminal) and its lines (items
    /// or families with their discount), the lines also read from a handheld terminal's file (PDT).
    /// Saved with its lines through CampaignsPresenter; the POS reads it as it is stored.
    /// </summary>
    public class CampaignsViewModel : EntityViewModel<SalesPromoBE>
    {
        private readonly CampaignsPresenter _presenter = new CampaignsPresenter();
        private SalesPromoBE _salePromo;
        private PromoItemBE _selectedPromoDetail;
        private IList<PromoItemBE> _promoDetails = new ObservableCollection<PromoItemBE>();
        private MenuGroups _menu;

        public CampaignsViewModel() : this(false, true)
        {
        }

        /// <param name="forEntityList">Serves an entity list (not a screen of its own).</param>
        /// <param name="allowMultipleInstances">Several may be open at once (a screen of the ribbon).</param>
        public CampaignsViewModel(bool forEntityList, bool allowMultipleInstances)
        {
            ForEntityList = forEntityList;
            AllowMultipleInstances = allowMultipleInstances;
        }

        public event EventHandler<RequestEventArgsViewModel> RequestPDTDocumentDefinition;
        public event EventHandler<RequestSelectPDTFileEventArgs> RequestSelectPDTFile;
        public event EventHandler ImportItemsRequest;
        public event EventHandler<ProgressBarEventArgs> ProgressBarImportRequest;
        public event EventHandler ProgressBarImportCloseRequest;

        /// <summary>The campaign shown: its lines and terminals are taken into the screen.</summary>
        public SalesPromoBE SalePromo
        {
            get { return _salePromo; }
            set
            {
                _salePromo = value;
                IsNew = value.Id == 0;
                PromoDetails = new ObservableCollection<PromoItemBE>(value.PromoItems ?? Enumerable.Empty<PromoItemBE>());
                string[] terminals = value.TerminalList ?? new string[0];
                CampaignTree = new ObservableCollection<Node>((GlobalVars.GlobalListTerminals ?? new System.Collections.Generic.List<TerminalIdentification>())
                    .Select(t => new Node(t.Id.ToString(), t.Description) { IsChecked = terminals.Contains(t.Id.ToString()) }));
                SetModel(value);
                RaisePropertyChanged("SalePromo");
                RaisePropertyChanged("PromoDetails");
                RaisePropertyChanged("CampaignTree");
            }
        }

        /// <summary>The lines edited: the campaign's, or a discount template's own list (CampaignTemplate.CampaignItems).</summary>
        public IList<PromoItemBE> PromoDetails
        {
            get { return _promoDetails; }
            set { _promoDetails = value; RaisePropertyChanged("PromoDetails"); }
        }

        public PromoItemBE PromoDetails_SelectedPromoDetail
        {
            get { return _selectedPromoDetail; }
            set { _selectedPromoDetail = value; RaisePropertyChanged("PromoDetails_SelectedPromoDetail"); }
        }

        public ObservableCollection<Node> CampaignTree { get; private set; } = new ObservableCollection<Node>();

        public override SalesPromoBE Model => _salePromo;

        public override PresenterBase<SalesPromoBE> Presenter => _presenter;

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => _salePromo;

        public override Type ModelType => typeof(SalesPromoBE);

        public override string Title => _salePromo == null || IsNew ? Language.Translate(30012) : Language.Translate(30012) + " " + _salePromo.Description;

        public override string[] BindingEntityKeysValues => _salePromo == null ? new string[0] : new[] { _salePromo.Id.ToString() };

        protected override bool CanExecute(CommandParameter param) => true;

        public override MenuGroups Menu
        {
            get
            {
                if (_menu != null)
                    return _menu;
                _menu = base.Menu;
                var group = new MenuGroup("CampaignPDT", "PDT");
                group.Items.Add(CreateMenuButton("ImportPDT", Language.Translate(33805), "importPDT", "16x16/import.png", "32x32/import.png", a => ImportPDT()));
                group.Items.Add(CreateMenuButton("PDTDefinition", Language.Translate(33831), "showPdt", "16x16/settings.png", "32x32/settings.png",
                    a => RequestPDTDocumentDefinition?.Invoke(this, new RequestEventArgsViewModel())));
                _menu.Items.Add(group);
                return _menu;
            }
        }

        public override void NewEntity(CommandParameter param)
        {
            SalePromo = new SalesPromoBE { InitialDate = DateTime.Today, EndDate = DateTime.Today, Description = string.Empty };
        }

        /// <summary>Stores the campaign with its lines and the terminals checked in the tree.</summary>
        public override void SaveEntity(CommandParameter param)
        {
            if (_salePromo == null)
                return;
            bool isNew = _salePromo.Id == 0;
            if (isNew)
                _salePromo.Id = _presenter.GetNextFreePromoId();
            _salePromo.PromoItems = PromoDetails.Where(x => !string.IsNullOrEmpty(x.Id)).ToList();
            _salePromo.PromoItems.ForEach(x => x.PromoId = _salePromo.Id);
            _salePromo.TerminalList = CampaignTree.Where(x => x.IsChecked == true).Select(x => x.Key).ToArray();
            if (_presenter.Save(_salePromo, isNew))
            {
                IsNew = false;
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_salePromo);
            }
            else if (isNew)
            {
                _salePromo.Id = 0;
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_salePromo != null && !IsNew && _presenter.Delete(_salePromo))
            {
                RaiseRefreshData();
                RaiseViewClosureRequest(false);
            }
        }

        public ItemBE FindItem(string keyId) => new ItemProvider().Get(keyId);

        public bool ExistFamily(int id) => GlobalVars.GlobalListItemGroups != null && GlobalVars.GlobalListItemGroups.Any(x => x.Id == id);

        /// <summary>Whether the item or family is already a line of the campaign (other than the one being edited).</summary>
        public bool ExistPromoItem(string id, PromoType type) => PromoDetails.Any(x => x != _selectedPromoDetail && x.Type == type && x.Id == id);

        /// <summary>
        /// The items read by a handheld terminal (its file as the PDT definition describes it: the
        /// reference by separator or by position) become lines of the campaign, each item once.
        /// </summary>
        public void ImportPDT()
        {
            PDTDocumentDefinition definition = ConfigHelper.Load<PDTDocumentDefinition>(SecondaryIdMode.Type);
            if (definition == null)
            {
                RequestPDTDocumentDefinition?.Invoke(this, new RequestEventArgsViewModel());
                return;
            }
            string path = definition.FilePath;
            if (definition.IsDirectory)
            {
                var args = new RequestSelectPDTFileEventArgs(path);
                RequestSelectPDTFile?.Invoke(this, args);
                if (!args.Handled)
                    return;
                path = args.selectedFile;
            }
            if (!File.Exists(path))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33805), Language.Translate(33832));
                return;
            }
            string[] lines = File.ReadAllLines(path);
            ImportItemsRequest?.Invoke(this, EventArgs.Empty);
            for (int i = 0; i < lines.Length; i++)
            {
                string reference = definition.UseSeparator
                    ? lines[i].Split(definition.Character.ToCharArray()).ElementAtOrDefault(definition.ReferencePosIni - 1)?.Trim()
                    : PDTUtils.ValidateLength(definition.ReferencePosIni, definition.ReferenceLength, lines[i].Length) ? lines[i].Substring(definition.ReferencePosIni, definition.ReferenceLength).Trim() : null;
                if (!string.IsNullOrEmpty(reference) && FindItem(reference) != null && !ExistPromoItem(reference, PromoType.Item))
                    PromoDetails.Add(new PromoItemBE { Type = PromoType.Item, Id = reference });
                ProgressBarImportRequest?.Invoke(this, new ProgressBarEventArgs(i + 1, lines.Length));
            }
            ProgressBarImportCloseRequest?.Invoke(this, EventArgs.Empty);
            PDTUtils.MoveFilePDT(path);
        }
    }
}
