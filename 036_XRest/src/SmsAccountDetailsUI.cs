/*
 * A modal dialog that shows an SMS account's credit summary, plus a scrollable grid of cards for
 * buying SMS packages with the payment reference data each package carries. The constructor first
 * calls LoadVars to fill two fields from SmsManager, then MyBuild to build the layout, then Fill
 * to write the credit figures. MyBuild reads _MBRefData to create the cards, so LoadVars must run
 * before it. Fill writes into labels that MyBuild creates, so MyBuild must run before Fill. A
 * failed or skipped fetch leaves the fields null: the dialog then opens with every figure shown as
 * "0" and no cards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using Window = Gtk.Window;
using Image = Gtk.Image;

using RalnoRa.Business.SMS;
using RalnoRa.Entities.SMS;
using RalnoRa.Utils;


namespace XRest
{
    public class SmsAccountDetailsUI : Dialog
    {
        /// <summary>
        /// Caption labels, one per summary row. Their text is fixed in MyBuild and is never changed
        /// afterwards.
        /// </summary>
        private Label lbAcquired;
        private Label lbConsumed;
        private Label lbConsumedLandLine;
        private Label lbAvailableCreditsWithoutScheduler;
        private Label lbScheduled;
        private Label lbAvailableCredits;

        /// <summary>
        /// Value labels paired with the captions above. They start empty and are only given text by
        /// Fill.
        /// </summary>
        private Label lbAcquiredContent;
        private Label lbConsumedContent;
        private Label lbConsumedLandLineContent;
        private Label lbAvailableCreditsWithoutSchedulerContent;
        private Label lbScheduledContent;
        private Label lbAvailableCreditsContent;
        

        /// <summary>
        /// First element of the credits response. It stays null when the account check fails, the
        /// credits request is unsuccessful, or LoadVars throws.
        /// </summary>
        private AvailableCreditsInfo _availableCreditsInfo;
        /// <summary>
        /// One purchase card is built per entry. It stays null unless GetMBRefs succeeds, in which
        /// case MyBuild draws no cards only if the list is empty.
        /// </summary>
        private List<MBRef> _MBRefData;

        /// <summary>
        /// The window has no decorations, is centered over and kept on top of parent, and blocks
        /// input to other windows while open. The three calls after that must keep their order.
        /// </summary>
        public SmsAccountDetailsUI(Window parent)
        {
            this.Decorated = false;
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = WindowTypeHint.Dialog;
            LoadVars();
            MyBuild();
            Fill();
        }

        private void MyBuild()
        {
            // The dialog, the Fixed background and mainVBox all request the same scaled 1024x768
            // size, so the background covers the whole content.
            SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            Fixed myFix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(myFix, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            var mainVBox = new VBox();
            mainVBox.BorderWidth = (uint)ViewUtils.scale(15);
            mainVBox.SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            var rightVBox = new VBox();
            rightVBox.BorderWidth = (uint)ViewUtils.scale(10);

            // Volume Total Adquirido
            var hbox = new HBox();
            // Each summary row repeats one pattern: a caption aligned left (Xalign 0) and a value
            // aligned right (Xalign 1) in an HBox, then a separator below it.
            lbAcquired = new Label("Volume Total Adquirido");
            lbAcquired.Xalign = 0f;

            lbAcquiredContent = new Label();
            lbAcquiredContent.Xalign = 1f;
            lbAcquiredContent.WidthRequest = ViewUtils.scale(50);

            SkinUtilsUI.Font.SetLabelsFont(new[] { lbAcquired, lbAcquiredContent }, true,
                SkinUtilsUI.Font.FontSize.H3);
            hbox.PackStart(lbAcquired);
            hbox.PackStart(lbAcquiredContent);
            rightVBox.PackStart(hbox, false, false, 5);
            rightVBox.PackStart(new HSeparator(), true, false, 5);
            // ---------------

            //Consumo Total Plano
            hbox = new HBox();
            lbConsumed = new Label("Consumo Total Plano");
            lbConsumed.Xalign = 0f;

            lbConsumedContent = new Label();
            lbConsumedContent.Xalign = 1f;
            lbConsumedContent.WidthRequest = ViewUtils.scale(50);

            SkinUtilsUI.Font.SetLabelsFont(new[] { lbConsumed, lbConsumedContent }, true,
                SkinUtilsUI.Font.FontSize.H3);
            hbox.PackStart(lbConsumed);
            hbox.PackStart(lbConsumedContent);
            rightVBox.PackStart(hbox, false, false, 5);
            rightVBox.PackStart(new HSeparator(), true, false, 5);
            // ---------------

            //Consumo Total Rede Fixa
            hbox = new HBox();
            lbConsumedLandLine = new Label("Consumo Total Rede Fixa");
            lbConsumedLandLine.Xalign = 0f;

            lbConsumedLandLineContent = new Label();
            lbConsumedLandLineContent.Xalign = 1f;
            lbConsumedLandLineContent.WidthRequest = ViewUtils.scale(50);

            SkinUtilsUI.Font.SetLabelsFont(new[] { lbConsumedLandLine, lbConsumedLandLineContent }, true,
                SkinUtilsUI.Font.FontSize.H3);
            hbox.PackStart(lbConsumedLandLine);
            hbox.PackStart(lbConsumedLandLineContent);
            rightVBox.PackStart(hbox, false, false, 5);
            rightVBox.PackStart(new HSeparator(), true, false, 5);
            // ---------------
            
            //Crédito Disponível
            hbox = new HBox();
            lbAvailableCreditsWithoutScheduler = new Label("Crédito Disponível");
            lbAvailableCreditsWithoutScheduler.Xalign = 0f;

            lbAvailableCreditsWithoutSchedulerContent = new Label();
            lbAvailableCreditsWithoutSchedulerContent.Xalign = 1f;
            lbAvailableCreditsWithoutSchedulerContent.WidthRequest = ViewUtils.scale(50);

            SkinUtilsUI.Font.SetLabelsFont(
                new[] { lbAvailableCreditsWithoutScheduler, lbAvailableCreditsWithoutSchedulerContent },
                true, SkinUtilsUI.Font.FontSize.H3);
            hbox.PackStart(lbAvailableCreditsWithoutScheduler);
            hbox.PackStart(lbAvailableCreditsWithoutSchedulerContent);
            rightVBox.PackStart(hbox, false, false, 5);
            rightVBox.PackStart(new HSeparator(), true, false, 5);
            // ---------------

            //Mensagens Agendadas em Sistema
            hbox = new HBox();
            lbScheduled = new Label("Mensagens Agendadas em Sistema");
            lbScheduled.Xalign = 0f;

            lbScheduledContent = new Label();
            lbScheduledContent.Xalign = 1f;
            lbScheduledContent.WidthRequest = ViewUtils.scale(50);

            SkinUtilsUI.Font.SetLabelsFont(
                new[] { lbScheduled, lbScheduledContent },
                true, SkinUtilsUI.Font.FontSize.H3);
            hbox.PackStart(lbScheduled);
            hbox.PackStart(lbScheduledContent);
            rightVBox.PackStart(hbox, false, false, 5);
            rightVBox.PackStart(new HSeparator(), true, false, 5);
            // ---------------

            //Crédito Disponível com Mensagens Agendadas
            hbox = new HBox();
            lbAvailableCredits = new Label("Crédito Disponível com Mensagens Agendadas");
            lbAvailableCredits.Xalign = 0f;

            lbAvailableCreditsContent = new Label();
            lbAvailableCreditsContent.Xalign = 1f;
            lbAvailableCreditsContent.WidthRequest = ViewUtils.scale(50);

            SkinUtilsUI.Font.SetLabelsFont(
                new[] { lbAvailableCredits, lbAvailableCreditsContent },
                true, SkinUtilsUI.Font.FontSize.H3);
            hbox.PackStart(lbAvailableCredits);
            hbox.PackStart(lbAvailableCreditsContent);
            // The last summary row gets no separator after it.
            rightVBox.PackStart(hbox, false, false, 5);

            var leftVBox = new VBox();
            leftVBox.BorderWidth = (uint)ViewUtils.scale(5);

            // The card grid sits in a viewport inside a ScrolledWindow, so rows of cards beyond
            // the visible height can be scrolled into view.
            var sw = new ScrolledWindow();
            Viewport viewport = new Viewport();
            sw.Add(viewport);
            leftVBox.PackStart(sw, true, true, 5);

            // The table starts as a single homogeneous cell, so every card gets the same size.
            // Attaching outside the current bounds makes GTK grow the table to fit.
            Table t = new Table(1, 1, true);
            t.RowSpacing = 5;
            t.ColumnSpacing = 5;
            viewport.Add(t);

            // The attach coordinates always span exactly one cell. The left/right pair moves
            // across columns and the top/bottom pair moves down rows.
            uint left_att = 0;
            uint right_att = 1;
            uint top_att = 0;
            uint bottom_att = 1;
            
            // A null list means the fetch failed or was skipped, and the purchase frame stays
            // empty.
            if (_MBRefData != null)
            {
                foreach (var mbInfo in _MBRefData)
                {
                    Label labelEntidade = new Label("Entidade");
                    labelEntidade.Xalign = 0f;
                    Label labelReferencia = new Label("Referência");
                    labelReferencia.Xalign = 0f;
                    Label labelValor = new Label("Valor");
                    labelValor.Xalign = 0f;

                    Image search_image = ResourceManagerUtil.GetImage("diverse.box_sms.png");
                    // The package volume is shown as its number followed by " SMS MB", for example
                    // a Volume of 500 gives "500 SMS MB".
                    Label volume_lb = new Label(mbInfo.Volume.ToString() + " SMS MB");
                    Label desc = new Label(mbInfo.Desc);
                    Label entidade = new Label(mbInfo.RefMB.Entidade);
                    entidade.Xalign = 1f;
                    Label reference = new Label(mbInfo.RefMB.Referencia);
                    reference.Xalign = 1f;
                    Label value = new Label(mbInfo.RefMB.Valor);
                    value.Xalign = 1f;

                    SkinUtilsUI.Font.SetLabelsFont(
                                            new[] { volume_lb, entidade, reference, value }, true, SkinUtilsUI.Font.FontSize.Paragraph1);
                    SkinUtilsUI.Font.SetLabelsFont(
                                            new[] { labelEntidade, labelReferencia, labelValor, desc }, false, SkinUtilsUI.Font.FontSize.Paragraph1);
                    
                    // Card text uses the skin's box background color while the card background
                    // uses the skin's font color, so the cards appear with inverted skin colors.
                    volume_lb.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
                    entidade.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
                    reference.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
                    reference.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
                    value.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);

                    labelEntidade.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
                    labelReferencia.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
                    labelValor.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
                    desc.ModifyFg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);

                    // The EventBox gives each card a fixed scaled size of 190x150 and a background
                    // color, which a plain VBox cannot paint.
                    var eventBox = new EventBox();
                    eventBox.WidthRequest = ViewUtils.scale(190);
                    eventBox.HeightRequest = ViewUtils.scaleHeight(150);

                    eventBox.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinFontColor);
                    VBox vbox_R = new VBox();
                    vbox_R.BorderWidth = (uint)ViewUtils.scale(10);
                    eventBox.Add(vbox_R);

                    // The card goes into the current cell before its contents are packed. Order
                    // does not matter here because ShowAll runs at the end of MyBuild.
                    t.Attach(eventBox, left_att, right_att, top_att, bottom_att);

                    // Top to bottom, each card holds the image and volume, a separator, the
                    // description, then entity, reference and value rows. Each row has its caption
                    // on the left and the value on the right.
                    HBox vbox_AN = new HBox();
                    vbox_AN.PackStart(search_image, false, false, 2);
                    vbox_AN.PackStart(volume_lb, true, true, 2);
                    vbox_R.PackStart(vbox_AN, true, true, 5);
                    vbox_R.PackStart(new HSeparator(), true, true, 2);

                    vbox_AN = new HBox();
                    vbox_AN.PackStart(desc, true, true, 2);
                    vbox_R.PackStart(vbox_AN, true, true, 5);

                    vbox_AN = new HBox();
                    vbox_AN.PackStart(labelEntidade, true, true, 2);
                    vbox_AN.PackStart(entidade, false, true, 2);
                    vbox_R.PackStart(vbox_AN, true, true, 5);

                    vbox_AN = new HBox();
                    vbox_AN.PackStart(labelReferencia, true, true, 2);
                    vbox_AN.PackStart(reference, false, true, 2);
                    vbox_R.PackStart(vbox_AN, true, true, 5);

                    vbox_AN = new HBox();
                    vbox_AN.PackStart(labelValor, true, true, 2);
                    vbox_AN.PackStart(value, false, true, 2);
                    vbox_R.PackStart(vbox_AN, true, true, 5);


                    // Move one column to the right for the next card.
                    left_att++;
                    right_att++;

                    // Wrap after four columns. For example, after the fourth card left_att becomes
                    // 4, so it resets to 0 and the row counters become 1 and 2, which puts the
                    // fifth card at column 0 of the second row.
                    if (left_att == 4)
                    {
                        left_att = 0;
                        right_att = 1;
                        top_att++;
                        bottom_att++;
                    }
                }
                
            }

            // PackEnd puts the exit button at the right edge of its row.
            var btExit = new XDctrButtonWT(ButtonType.Exit);
            var hboxB = new HBox();
            btExit.Clicked += BtExit_Clicked;
            hboxB.PackEnd(btExit, false, false, 5);

            // The summary frame wraps rightVBox, the credit rows. The purchase frame below wraps
            // leftVBox, the card grid. Children[0] is each frame's title label, cast so its font
            // can be restyled.
            var frameLeft = new Frame("Resumo Créditos & Consumos");
            SkinUtilsUI.Font.SetLabelFont((Label)frameLeft.Children[0], false, SkinUtilsUI.Font.FontSize.H3);
            frameLeft.Add(rightVBox);

            var frameRight = new Frame("Compra Pacotes SMS - Pagamento Referência Multibanco");
            SkinUtilsUI.Font.SetLabelFont((Label)frameRight.Children[0], false, SkinUtilsUI.Font.FontSize.H3);
            frameRight.Add(leftVBox);

            // Only the purchase frame expands, so it takes all leftover height. The button row is
            // packed at the end, so it stays at the bottom.
            mainVBox.PackStart(frameLeft, false, false, 2);
            mainVBox.PackStart(frameRight, true, true, 2);
            mainVBox.PackEnd(hboxB, false, false, 2);

            myFix.Put(mainVBox, 0, 0);

            // The Fixed holding the whole layout goes into the dialog's own content VBox. ShowAll
            // then makes every child visible, including the cards.
            this.VBox.Add(myFix);
            this.ShowAll();
        }

        private void LoadVars()
        {
            try
            {
                // Both fetches sit in one try. If the credits step throws, for example
                // ElementAt(0) on an empty array, GetMBRefs is never called and both fields stay
                // null.
                var _smsMan = new SmsManager();
                // If the account check fails, nothing is fetched and both fields stay null.
                if (_smsMan.CheckAccount())
                {
                    SmsCreditsResponse availableCreditsInfoRsp = _smsMan.GetCredits();

                    if (availableCreditsInfoRsp.Success)
                    {
                        // Only the first entry of the returned credits collection is used.
                        _availableCreditsInfo = availableCreditsInfoRsp.AvailableCreditsInfo.ElementAt(0);
                    }

                    var mbInfoRsp = _smsMan.GetMBRefs();

                    if (mbInfoRsp.Success)
                    {
                        // The references are copied into a List so MyBuild can iterate them after
                        // the response goes out of scope.
                        _MBRefData = mbInfoRsp.MBRefArray.ToList();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged, so the dialog still opens and shows the zero
                // fallback.
                Log.Write(e);
            }

        }

        /// <summary>
        /// Destroy closes the dialog. The handler takes the button itself as its only argument,
        /// which is the event signature XDctrButtonWT uses.
        /// </summary>
        private void BtExit_Clicked(XDctrButtonWT button)
        {
            this.Destroy();
        }

        private void Fill()
        {
            // Each value label shows its figure through ToString with no extra formatting.
            if (_availableCreditsInfo != null)
            {
                lbAcquiredContent.Text = _availableCreditsInfo.Acquired.ToString();
                lbConsumedContent.Text = _availableCreditsInfo.Consumed.ToString();
                lbConsumedLandLineContent.Text = _availableCreditsInfo.ConsumedLandLine.ToString();
                lbAvailableCreditsWithoutSchedulerContent.Text = _availableCreditsInfo.AvailableCreditsWithoutScheduled.ToString();
                lbScheduledContent.Text = _availableCreditsInfo.Scheduled.ToString();
                lbAvailableCreditsContent.Text = _availableCreditsInfo.AvailableCredits.ToString();
            }
            else //Assume que o pedido falhou... Não deveria falhar pois a conta SMS existe
            {
                // The same zeros appear whenever the credits field is null, which includes a
                // failed account check or an exception in LoadVars, not only a failed request.
                lbAcquiredContent.Text = "0";
                lbConsumedContent.Text = "0";
                lbConsumedLandLineContent.Text = "0";
                lbAvailableCreditsWithoutSchedulerContent.Text = "0";
                lbScheduledContent.Text = "0";
                lbAvailableCreditsContent.Text = "0";
            }
        }
    }
}
