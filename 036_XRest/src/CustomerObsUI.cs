/*
 * Lets the user edit a customer's observation text in a modal, undecorated dialog, append
 * configured template texts, print it, and confirm or discard the changes. The constructor builds
 * the widgets through MyBuild, loads the customer's Obs into the text view, and keeps a mark at
 * the end of the text so the view can scroll to the last line. Up to three template buttons
 * appear, depending on the global template slots, and each one appends its expanded text at the
 * end. OK copies the text back to the customer and, when updating is enabled, saves it and
 * refreshes the in-memory entity list. A virtual keyboard can open for the focused field on
 * request, or automatically when the terminal setting asks for it.
 */
namespace XRest
{
    using System;
    using System.Runtime.InteropServices;
    using Gtk;
    using RalnoRa.Entities;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    using Constant = RalnoRa.Utils.Constant;
    using XRest.Util;

    /// <summary>
    /// Escrever uma observação para o cliente
    /// </summary>
    public class CustomerObsUI : Gtk.Window
    {
        /// <summary>
        /// Target of the virtual keyboard. ActivateKeyboard sets it when the text view gains focus,
        /// and the constructor sets it directly for auto-open. OpenKeyboard does nothing while it
        /// is null.
        /// </summary>
        private object currentFocusedObject;
        private Gtk.Fixed fix;

        private Gtk.TextView txtObs;

        private NotebookXD notebook1;

        private Gtk.VBox vboxMain;

        private Gtk.VBox vbox1;

        private Gtk.HBox hboxButtons;

        /// <summary>
        /// Item redigitado
        /// </summary>
        private ItemBE currentItem;

        private Gtk.ScrolledWindow GtkScrolledWindow;
        private XDctrButtonWT keyboardButton;
        private XDctrButtonWT buttonOk;
        private XDctrButtonWT buttonCancel;
        private XDctrButtonWT buttonPrint;
        private XDctrButtonWT buttonText1;
        private XDctrButtonWT buttonText2;
        private XDctrButtonWT buttonText3;

        /// <summary>
        /// Edited in place: OK writes the text straight into its Obs, so the caller's object
        /// changes even when _updateCustomer is false.
        /// </summary>
        private RalnoRa.Entities.Entity _customer;
        private RalnoRa.Business.EntityObsTemplateManager _obsManager;
        /// <summary>
        /// When false, OK only updates the object and leaves saving to the caller.
        /// </summary>
        private bool _updateCustomer;

        /// <summary>
        /// Escrever uma observação para o cliente
        /// </summary>
        /// <param name="parent">A tela "pai"</param>
        /// <param name="customer">Parceiro</param>
        public CustomerObsUI(Gtk.Window parent, Entity customer, bool updateCustomer = true) : base(Gtk.WindowType.Toplevel)
        {
            _customer = customer;
            _obsManager = new RalnoRa.Business.EntityObsTemplateManager();
            _updateCustomer = updateCustomer;

            // atribui valores do parâmetro aos atributos da classe
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            this.MyBuild();
            // The mark can only be created after MyBuild has made txtObs. It is created with left
            // gravity off, so text inserted at its position goes before it and the mark stays
            // after that text.
            this.textMark = this.txtObs.Buffer.CreateMark("end-mark", this.txtObs.Buffer.EndIter, false);

            this.Decorated = false;

            this.txtObs.Buffer.Text = _customer.Obs;
            if (txtObs.CanFocus)
            {
               txtObs.GrabFocus();
            }

            // Mantém a edição do pedido automaticamente no fim
            Gtk.TextIter textIterMark = this.txtObs.Buffer.EndIter;
            // Moves the mark to the end of the loaded text and scrolls there, so editing starts at
            // the last line.
            this.txtObs.Buffer.MoveMark(this.textMark, textIterMark);
            this.txtObs.ScrollToMark(this.textMark, 0.0, false, 0.0, 0.0);

            // Caso ini esteja para abrir o teclado automaticamente
            if(RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard)
            {
                // The target is assigned directly, so OpenKeyboard has something to open for
                // without waiting for a focus-in event. keyboardButton is passed only to fit the
                // handler's signature.
                this.currentFocusedObject = txtObs;
                OpenKeyboard(keyboardButton);
            }
        }

        /// <summary>
        /// Shared by the constructor and the three template handlers to scroll the view to the end
        /// after the text changes.
        /// </summary>
        Gtk.TextMark textMark;

        /// <summary>
        /// Montar a tela
        /// </summary>
        void MyBuild()
        {
            // Tela principal
            this.Name = "XRest.CustomerObsUI";
            this.Title = Language.Translate(12238);   // @description: Adicionar Observação @help: Adicionar Observação a um 
            this.TypeHint = Gdk.WindowTypeHint.Utility;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            // A modal window blocks input to the application's other windows while it is open.
            this.Modal = true;
            this.BorderWidth = 6;
            this.WidthRequest = ViewUtils.scale(650);
            this.HeightRequest = ViewUtils.scaleHeight(400);
            this.AllowGrow = false;
            this.Resizable = false; 
            this.AllowGrow = false;           
            this.Decorated = false;

            // Container principal
            this.fix = new Fixed();

            // The background is painted with the same scaled 650 by 400 size as the window
            // request, so the two match.
            SkinUtilsUI.Background.SetFixedBackgroundColor(this.fix, ViewUtils.scale(650), ViewUtils.scaleHeight(400));

            this.Add(this.fix);

            this.vboxMain = new Gtk.VBox();
            this.vboxMain.Name = "vboxMain";
            this.vboxMain.Spacing = 6;
            this.vboxMain.BorderWidth = 6;
            this.vboxMain.WidthRequest = ViewUtils.scale(640);
            this.vboxMain.HeightRequest = ViewUtils.scaleHeight(400);
            // BorderWidth is assigned twice on vboxMain, and this later value of 15 is the one in
            // effect.
            this.vboxMain.BorderWidth = 15;

            //Scroll para o teclado XD30
            this.GtkScrolledWindow = new ScrolledWindow();                                               
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = ShadowType.In;
            this.GtkScrolledWindow.BorderWidth = 5;

            // Campo Observação
            this.txtObs = new TextView();
            this.txtObs.CanFocus = true;
            this.txtObs.Name = "txtContent";
            // Focusing the text view records it as the keyboard target and enables the keyboard
            // button.
            this.txtObs.FocusInEvent += ActivateKeyboard;
            this.GtkScrolledWindow.Add(this.txtObs);

            this.notebook1 = new NotebookXD();
            this.notebook1.HeightRequest = ViewUtils.scaleHeight(300);
            this.notebook1.Name = "notebook1";
            // The tab caption joins the translated title with the customer's name.
            this.notebook1.AddNewTab(Language.Translate(12238) + ": " + _customer.Name, null, this.GtkScrolledWindow);

            // Uma área para os botões
            this.hboxButtons = new Gtk.HBox();
            this.hboxButtons.HeightRequest = 40;

            // Botão do teclado
            this.keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            this.keyboardButton.Clicked += OpenKeyboard;
            this.keyboardButton.HeightRequest = 40;
            this.hboxButtons.PackStart(this.keyboardButton, false, false, 3);

            // Template slots 0 to 2 each get a button only when the entry exists and UseTemplate
            // is set. Because slot 2 is always indexed, GlobalEntityObsTemplate must hold at least
            // three elements.
            if (MainWindow.GlobalEntityObsTemplate[0] != null && MainWindow.GlobalEntityObsTemplate[0].UseTemplate)
            {
                this.buttonText1 = new XDctrButtonWT(ButtonType.Text);
                this.buttonText1.Text = MainWindow.GlobalEntityObsTemplate[0].ButtonDescription;
                this.buttonText1.HeightRequest = 40;
                this.buttonText1.Clicked += OnButtonText1Clicked;
                this.hboxButtons.PackStart(this.buttonText1, false, false, 3);
            }

            if (MainWindow.GlobalEntityObsTemplate[1] != null && MainWindow.GlobalEntityObsTemplate[1].UseTemplate)
            {
                this.buttonText2 = new XDctrButtonWT(ButtonType.Text);
                this.buttonText2.Text = MainWindow.GlobalEntityObsTemplate[1].ButtonDescription;
                this.buttonText2.HeightRequest = 40;
                this.buttonText2.Clicked += OnButtonText2Clicked;
                this.hboxButtons.PackStart(this.buttonText2, false, false, 3);
            }

            if (MainWindow.GlobalEntityObsTemplate[2] != null && MainWindow.GlobalEntityObsTemplate[2].UseTemplate)
            {
                this.buttonText3 = new XDctrButtonWT(ButtonType.Text);
                this.buttonText3.Text = MainWindow.GlobalEntityObsTemplate[2].ButtonDescription;
                this.buttonText3.HeightRequest = 40;
                this.buttonText3.Clicked += OnButtonText3Clicked;
                this.hboxButtons.PackStart(this.buttonText3, false, false, 3);
            }

            // Botão de OK
            this.buttonOk = new XDctrButtonWT(ButtonType.Ok);
            this.buttonOk.HeightRequest = 40;
            // PackEnd fills from the right edge. OK, packed first, ends up rightmost, with Cancel
            // to its left and Print further left.
            this.hboxButtons.PackEnd(this.buttonOk, false, false, 3);
            this.buttonOk.Clicked += OnButtonOkClick;

            // Botão de cancelar
            this.buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
            this.buttonCancel.HeightRequest = 40;
            this.hboxButtons.PackEnd(this.buttonCancel, false, false, 3);
            this.buttonCancel.Clicked += OnButtonCancelClick;

            // Botão de imprimir
            this.buttonPrint = new XDctrButtonWT(ButtonType.Print);
            this.buttonPrint.HeightRequest = 40;
            this.hboxButtons.PackEnd(this.buttonPrint, false, false, 6);
            this.buttonPrint.Clicked += OnButtonPrintClicked;

            this.vboxMain.Add(notebook1);
            this.vboxMain.Add(this.hboxButtons);

            // The whole layout sits at the origin of the Fixed container.
            this.fix.Put(this.vboxMain, 0, 0);


            // Mostra os componentes da tela
            this.ShowAll();
        }

        /// <summary>
        /// Expands slot 0's template through the manager, then through StringParameters.BuildText
        /// with this window as context, and appends the result to the existing text. The end mark
        /// is then moved and the view scrolled, even when the slot is null and nothing was added.
        /// </summary>
        private void OnButtonText1Clicked(XDctrButtonWT button)
        {
            if (MainWindow.GlobalEntityObsTemplate[0] != null)
            {
                this.txtObs.Buffer.Text = this.txtObs.Buffer.Text + StringParameters.BuildText(this, _obsManager.GetStringFromTemplate(MainWindow.GlobalEntityObsTemplate[0].TemplateString));
            }

            Gtk.TextIter textIterMark = this.txtObs.Buffer.EndIter;
            this.txtObs.Buffer.MoveMark(this.textMark, textIterMark);
            this.txtObs.ScrollToMark(this.textMark, 0.0, false, 0.0, 0.0);
        }

        /// <summary>
        /// Same as the slot 0 handler, for template slot 1.
        /// </summary>
        private void OnButtonText2Clicked(XDctrButtonWT button)
        {
            if (MainWindow.GlobalEntityObsTemplate[1] != null)
            {
                this.txtObs.Buffer.Text = this.txtObs.Buffer.Text + StringParameters.BuildText(this, _obsManager.GetStringFromTemplate(MainWindow.GlobalEntityObsTemplate[1].TemplateString));
            }

            Gtk.TextIter textIterMark = this.txtObs.Buffer.EndIter;
            this.txtObs.Buffer.MoveMark(this.textMark, textIterMark);
            this.txtObs.ScrollToMark(this.textMark, 0.0, false, 0.0, 0.0);
        }

        /// <summary>
        /// Same as the slot 0 handler, for template slot 2.
        /// </summary>
        private void OnButtonText3Clicked(XDctrButtonWT button)
        {
            if (MainWindow.GlobalEntityObsTemplate[2] != null)
            {
                this.txtObs.Buffer.Text = this.txtObs.Buffer.Text + StringParameters.BuildText(this, _obsManager.GetStringFromTemplate(MainWindow.GlobalEntityObsTemplate[2].TemplateString));
            }

            Gtk.TextIter textIterMark = this.txtObs.Buffer.EndIter;
            this.txtObs.Buffer.MoveMark(this.textMark, textIterMark);
            this.txtObs.ScrollToMark(this.textMark, 0.0, false, 0.0, 0.0);
        }


        /// <summary>
        /// Cancelar alterações e fechar a tela
        /// </summary>
        /// <param name="button">O botão</param>
        protected void OnButtonCancelClick(XDctrButtonWT button)
        {
            // Nothing is written to _customer before OK, so closing here discards every edit.
            this.Destroy();
        }

        /// <summary>
        /// Confirmar as alterações feitas na observação
        /// </summary>
        /// <param name="button">O botão</param>
        protected void OnButtonOkClick(XDctrButtonWT button)
        {
            // Replaces the customer's observation with the full buffer text, whatever is selected.
            _customer.Obs = txtObs.Buffer.Text;

            if (_updateCustomer)
            {
                // The entity is saved, and the update notification is raised, only when
                // _updateCustomer is true.
                new RalnoRa.Data.EntityProvider().Save(_customer, false);
                RalnoRa.Framework.DataOperationsManager.OnUpdate(_customer);
                
                if(RalnoRa.Utils.GlobalVars.GlobalListEntity.FindIndex(
                    o => o.KeyId == _customer.KeyId) < 0)
                {
                    RalnoRa.Utils.GlobalVars.AddEntityToMemory(_customer);
                }
                else
                {
                    RalnoRa.Utils.GlobalVars.AddEntityToMemory(_customer);
                }
            }

            // The window closes after OK whether or not the customer was saved.
            this.Destroy();
        }

        /// <summary>
        /// Imprimir a observação
        /// </summary>
        /// <param name="button">O botão</param>
        protected void OnButtonPrintClicked(XDctrButtonWT button)
        {
            // Por default, vamos considerar o texto completo

            string text = "";

            // Verifica se existe seleção
            if (txtObs.Buffer.GetSelectionBounds(out Gtk.TextIter star, out Gtk.TextIter end))
            {
                // Obtém texto selecionado
                text = txtObs.Buffer.GetText(star, end, true);
            }
            else
            {
                // Se não tiver seleção, vamos considerar o texto completo
                text = txtObs.Buffer.Text;
            }

            // Validar
            if (string.IsNullOrEmpty(text))
            {
                // Print uses the selected text if there is a selection, otherwise the whole text.
                // When that text is empty, a warning is shown and nothing is printed.
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(43548));
                return;
            }

            // Imprimir
            XCPrintSystem.PrintOBS(RalnoRa.Utils.GlobalVars.GlobalEmployeeNumber, _customer, text);
        }
        
        /// <summary>
        /// Abre o teclado para o objeto com o foco
        /// </summary>
        /// <param name="sender"></param>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {

            // The target is matched by exact runtime type, so an EntryXD or a plain TextView
            // qualifies, and any subclass of those types is ignored.
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    Gtk.Entry entry = currentFocusedObject as Gtk.Entry;
                    KeyboardWT k = new KeyboardWT(this, ref entry, true, true);


                    this.ShowAll();
                }
                else if (currentFocusedObject.GetType() == typeof(TextView))
                {
                    TextView textView = currentFocusedObject as TextView;
                    // Binds the keyboard to the txtObs field by reference and makes the keyboard
                    // window modal.
                    KeyboardWT k = new KeyboardWT(this, ref txtObs, true, true);
                    k.Modal = true;
                }
            }
        }
        
        /// <summary>
        /// Quando o objeto ganhar o foco, ativará o botão para abrir o teclado
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
        {
            // The button is disabled first and enabled again only when the sender is an EntryXD or
            // a plain TextView that really holds focus. Any other sender leaves it disabled and
            // leaves currentFocusedObject unchanged.
            this.keyboardButton.Sensitive = false;

            if (sender.GetType() == typeof(EntryXD) && ((EntryXD)sender).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
            else if (sender.GetType() == typeof(TextView) && ((TextView)sender).IsFocus)
            {
                currentFocusedObject = sender;
                keyboardButton.Sensitive = true;
            }
        }
    }
}
