using System;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The treasury settings screen (ribbon "TreasuryConfig", TreasuryConfigView): the headings the cashier's sales and
    /// purchase documents post to in the treasury ledger and the category and heading of transfers, kept as
    /// XConfigTreasury (SalesDocumentProvider and XConfigDocumentsTypeExtensions read it).
    /// </summary>
    public class TreasuryConfigViewModel : ViewModelBase<XConfigTreasury>
    {
        private readonly ConfigProvider _provider = new ConfigProvider();
        private readonly XConfigTreasury _config = new XConfigTreasury();
        private MenuGroups _menu;

        public TreasuryConfigViewModel()
        {
            _provider.Get(_config);
            Headings = AccountHeadingBO.GetInstance().GetAllAccountHeadings();
            Categories = AccountCategoriesBO.GetInstance().GetAllAccountCategories();
        }

        public List<AccountHeadingBE> Headings { get; }

        public List<AccountCategoriesBE> Categories { get; }

        public int DocumentsSellHeading
        {
            get { return _config.DocumentsSellHeading; }
            set { _config.DocumentsSellHeading = value; RaisePropertyChanged(nameof(DocumentsSellHeading)); }
        }

        public int DocumentsBuyHeading
        {
            get { return _config.DocumentsBuyHeading; }
            set { _config.DocumentsBuyHeading = value; RaisePropertyChanged(nameof(DocumentsBuyHeading)); }
        }

        public int TransferHeading
        {
            get { return _config.TransferHeading; }
            set { _config.TransferHeading = value; RaisePropertyChanged(nameof(TransferHeading)); }
        }

        public int TransferCategory
        {
            get { return _config.TransferCategory; }
            set { _config.TransferCategory = value; RaisePropertyChanged(nameof(TransferCategory)); }
        }

        public void SaveEntity(CommandParameter param)
        {
            if (_provider.Save(_config))
                MessageDispatcher.ViewMessage(ViewMessageImage.Success, Title, Language.Translate(1105));
            else
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Title, Language.Translate(41951));
        }

        private void CloseView(CommandParameter param)
        {
            RaiseViewClosureRequest(false);
        }

        public override XConfigTreasury Model => _config;

        public override PresenterBase<XConfigTreasury> Presenter => null;

        public override Type ModelType => typeof(XConfigTreasury);

        public override string Title => Language.Translate(32690);

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => _config;

        protected override bool CanExecute(CommandParameter param) => true;

        /// <summary>Save, and the close button as the ribbon's last item.</summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    _menu = new MenuGroups { Caption = Title };
                    MenuGroup page = new MenuGroup("TreasuryConfigMenuRibbon", Language.Translate(30424));
                    MenuGroup editGroup = new MenuGroup("edit", Language.Translate(30425));
                    editGroup.Items.Add(CreateMenuButton("save", Language.Translate(30427), "save", "16x16/save.png", "32x32/save.png", SaveEntity));
                    page.Items.Add(editGroup);
                    MenuGroup exitGroup = new MenuGroup("CloseGroup", Language.Translate(30429));
                    exitGroup.Items.Add(CreateMenuButton("close", string.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));
                    MenuGroups lastButtons = new MenuGroups();
                    lastButtons.Items.Add(exitGroup);
                    page.LastItem = lastButtons;
                    _menu.Items.Add(page);
                }
                return _menu;
            }
        }
    }
}
