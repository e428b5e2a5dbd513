/*
 * A settings window for SiTef. It binds an active checkbox, text entries for server IP, store id
 * and TLS token, two receipt-printing combos and an automatic-declaration checkbox to
 * SiTefConfigViewModel, with Delete and Save buttons. When the view model raises
 * SiTefConfigChanged, the window registers TefContainer if the configuration is active and then
 * exits. The constructor shows the window itself after subscribing.
 */
using Gtk;
using System;
using RalnoRa.ViewModel;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.WidgetSettings;
using RalnoRa.Utils;
using RalnoRa.Data;
using Gdk;
using static System.Net.Mime.MediaTypeNames;
using XRest.ViewModel;
using RalnoRa.Entities;
using XRest.LR_Business.Tef;

namespace XRest.UI_Forms
{
    public class SiTefConfigView : XDBindableWindow<SiTefConfigViewModel>
    {
        public SiTefConfigView(SiTefConfigViewModel siTefConfigViewModel)
        {
            DataContext = siTefConfigViewModel;
            MyBuild();

            DataContext.SiTefConfigChanged += OnSiTefConfigChanged;


            ShowAll();
        }
        #region Build
        void MyBuild()
        {
            BuildWindow(new WindowProperties
            {
                Width = 400,
                Height = 440,
                Title = "SiTef"
            });
            SetOrientation(new BoxSettings(ContentOrientation.Vertical));

            InitializeMain();
            InitializeButtonBox();


        }
        private void InitializeMain()
        {
            // x sets the height of the rule box and of the final gap, y sets the height of the box
            // around the active checkbox, and z sets the label width so all entries line up.
            int x = 5;
            int y = 10;
            int z = 50;

            PushNewBox(new BoxSettings(ContentOrientation.Vertical) { Height = x });
            AppendWidget(new RuleSettings(ContentOrientation.Horizontal));
            PopBox();
            PushNewBox(new BoxSettings(ContentOrientation.Vertical) { Height = y });
            AppendWidget(new CheckBoxSettings("Active", 12001));
            PopBox();
            PushNewBox(new BoxSettings(ContentOrientation.Vertical));
            // Each label and field pair is followed by a start-side space, which separates the
            // rows.
            AppendLabelWidgetPair(new LabelSettings("IP servidor SiTef") { Width = z }, new EntrySettings("SiTefServerIP", EntryXD.FormatType.Text));
            AppendSpace(new SpaceSettings(SpaceLocation.Start));
            AppendLabelWidgetPair(new LabelSettings("Id da Loja") { Width = z }, new EntrySettings("StoreId", EntryXD.FormatType.Text));
            AppendSpace(new SpaceSettings(SpaceLocation.Start));
            AppendLabelWidgetPair(new LabelSettings("TLS Token") { Width = z }, new EntrySettings("TLSToken", EntryXD.FormatType.Text));
            AppendSpace(new SpaceSettings(SpaceLocation.Start));
            AppendLabelWidgetPair(new LabelSettings("Impressão Comprovante(Loja)") { Width = z }, new ComboBoxSettings("PrintStoreCouponOptions", "SelectedPrintStoreCouponOption", "Value"));
            AppendSpace(new SpaceSettings(SpaceLocation.Start));
            AppendLabelWidgetPair(new LabelSettings("Impressão Comprovante(Cliente)") { Width = z }, new ComboBoxSettings("PrintClientCouponOptions", "SelectedPrintClientCouponOption", "Value"));
            AppendSpace(new SpaceSettings(SpaceLocation.Start) { Height = x });

            AppendWidget(new CheckBoxSettings("AutomaticDeclarationInCashier", 46458));



        }
        private void InitializeButtonBox()
        {
            SetWindowButtons(true, "SaveCommand",
                new ButtonSettings(ButtonType.Delete, "DeleteCommand", 28, ""),
                new ButtonSettings(ButtonType.Save, "SaveCommand", 31, ""));
        }
        #endregion

        #region Signals
        void OnSiTefConfigChanged(object sender, EventArgs e)
        {
            // Registration happens only when the sender is the view model and Active is true. In
            // every other case the window still exits.
            if (sender is SiTefConfigViewModel config && config.Active)
            {
                TefContainer.Register();
            }
            
            DestroyWindow(sender, e);
        }
       
       
        /// <summary>
        /// Both arguments are ignored, and the window closes through ExitWindow(null).
        /// </summary>
        void DestroyWindow(object sender, EventArgs e) 
        {
            ExitWindow(null);
        }
        #endregion

    }
}
