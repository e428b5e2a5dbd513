/*
 * Builds a Gtk form that collects recipient addresses, a subject and a body for emailing a zipped
 * file, then passes the message to the fiscal document email service. The constructor creates the
 * widgets, wires the add button, then fills the fields from the document-notification email
 * configuration. Recipients are kept twice: lowercased in _recipientList, and as rows in
 * _recipientEmailVBox, each with its own delete button that removes both. OK needs at least one
 * recipient, builds the message with the zip as attachment, hands the service a callback that
 * raises EmailSent, and destroys the form. Exit raises EmailSent with Sent false before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Business.Brazil;
using RalnoRa.Entities;

namespace XRest
{
    public class BRExtractSendEmailUI : CommonFormUI
    {
        public event EventHandler<EmailSentEventArgs> EmailSent;
        public readonly Gtk.Window _parent;
        private XDctrButtonWT _recipientEmailAddButton;
        /// <summary>
        /// Holds only the delete button of the most recently added row; each row's handler finds
        /// its own row through the clicked button's parent instead.
        /// </summary>
        private XDctrButtonWT _emailEntriedRemoveButton;
        private Entry _recipientEmailEntry;
        private VBox _recipientEmailVBox;
        private EntryXD _subjectEntry;
        private Gtk.TextView _bodyEntry;
        /// <summary>
        /// Lowercased addresses; this is what is sent on OK, so it must stay in step with the rows
        /// shown in _recipientEmailVBox.
        /// </summary>
        private List<string> _recipientList;
        private string _pathToZippedFiles;
        private readonly BRFiscalDocumentManager _brFiscalDocumentManager;
        private readonly BRFiscalDocumentEmailService _brFiscalDocumentEmailService;
        private EmailConfigurationUsageProvider _emailPovider;
        private EmailConfigurationUsage _emailConfiguration;

        public BRExtractSendEmailUI(Gtk.Window parentWindow, string pathToZippedFiles, BRFiscalDocumentEmailService brFiscalDocumentEmailService)
            : base(parentWindow, 550, 550, typeof(BRExtractSendEmailUI).FullName, "Dados do destinatário")
        {
            this.Initialize(CommonFormUI.FormType.OkCancelForm);

            // The path is both attached to the message and reported back in every EmailSent event.
            this._pathToZippedFiles = pathToZippedFiles;
            this._parent = parentWindow;
            this._recipientList = new List<string>();
            this._emailPovider = new EmailConfigurationUsageProvider();
            this._brFiscalDocumentEmailService = brFiscalDocumentEmailService;

            // MyBuild must run before Behavior and PopulateForm, since both use widgets it
            // creates, and PopulateForm adds rows into _recipientEmailVBox. _recipientList must
            // already exist because PopulateForm appends to it.
            this.MyBuild();
            this.Behavior();
            this.PopulateForm();
        }

        private void PopulateForm()
        {
            // The configuration is kept because FormButtonOK_Clicked later builds its mailing
            // engine from its Function.
            this._emailConfiguration = this._emailPovider.Get(FunctionsMailling.Notificacao_Documento);

            // With no Layout, subject and body are set to null and the user starts from empty
            // fields.
            this._subjectEntry.Text = this._emailConfiguration.Layout?.Subject;
            this._bodyEntry.Buffer.Text = this._emailConfiguration.Layout?.Content;
            // Configured recipients go through the same validation as typed ones, so each invalid
            // address shows a warning and is skipped. The duplicate check only exists in the
            // add-button handler, so configured addresses are added as given.
            this._emailConfiguration.Recipients?.ForEach(recipient => AddRecipientEmail(recipient));
        }

        private void MyBuild()
        {
            #region Destinatário

            var recipientParagraph = this.GetNewHBox();

            var recipientSeparator = new HSeparator();

            recipientParagraph.PackStart(recipientSeparator);

            var labelRecipient = new Gtk.Label("<i>" + Language.Translate(45772) + "</i>");

            labelRecipient.UseMarkup = true;
            SkinUtilsUI.Font.SetLabelFont(labelRecipient, true, SkinUtilsUI.Font.FontSize.Paragraph1);

            recipientParagraph.PackStart(labelRecipient, false, false, 0);

            var recipientEmailScrolledWindow = new ScrolledWindow();
            recipientEmailScrolledWindow.ShadowType = ShadowType.EtchedIn;
            // Rows are 27 high, so about three and a half rows show before the list scrolls.
            recipientEmailScrolledWindow.HeightRequest = 102;

            this._recipientEmailVBox = this.GetNewVBox();

            // A VBox cannot scroll by itself; the Viewport lets the ScrolledWindow scroll it.
            var viewPort = new Gtk.Viewport();

            viewPort.Add(this._recipientEmailVBox);
            recipientEmailScrolledWindow.Add(viewPort);

            var recipientEmailParagraph = this.GetNewHBox();

            this._recipientEmailEntry = this.GetNewEntryText("", -1, 100, true);
            recipientEmailParagraph.PackStart(_recipientEmailEntry, true, true, 0);

            this._recipientEmailAddButton = this.GetNewButton("", -1, RalnoRa.Utils.ButtonType.New);
            this._recipientEmailAddButton.HeightRequest = 27;
            recipientEmailParagraph.PackStart(this._recipientEmailAddButton, false, false, 0);
            #endregion

            #region Dados da mensagem

            var subjectParagraph = this.GetNewHBox();

            var subjectSeparator = new HSeparator();
            subjectParagraph.PackStart(subjectSeparator);

            var labelSubject = new Gtk.Label("<i>" + Language.Translate(39084) + "</i>");
            subjectParagraph.PackStart(labelSubject, false, false, 0);
            labelSubject.UseMarkup = true;
            SkinUtilsUI.Font.SetLabelFont(labelSubject, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            subjectParagraph.PackStart(labelSubject, false, false, 0);

            var subjectEmailParagraph = this.GetNewHBox();

            this._subjectEntry = this.GetNewEntryText("", -1, 100, true);
            subjectEmailParagraph.PackStart(_subjectEntry, true, true, 0);

            var bodyParagraph = this.GetNewHBox();

            var bodySeparator = new HSeparator();
            bodyParagraph.PackStart(bodySeparator);

            var labelBody = new Gtk.Label(string.Format("<i><b>" + Language.Translate(37953) + "</b></i>"));
            labelBody.UseMarkup = true;
            SkinUtilsUI.Font.SetLabelFont(labelBody, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            bodyParagraph.PackStart(labelBody, false, false, 0);

            var bodyEmailScrolledWindow = new ScrolledWindow();
            // Only vertical scrolling is offered, so the body's width follows the window.
            bodyEmailScrolledWindow.HscrollbarPolicy = PolicyType.Never;
            bodyEmailScrolledWindow.ShadowType = ShadowType.EtchedIn;

            this._bodyEntry = this.GetNewEntryTextMultiLine("", -1, -1, 500, true);
            this._bodyEntry.CanFocus = true;
            bodyEmailScrolledWindow.Add(this._bodyEntry);

            #endregion

            #region Montar formulário

            var dataExtractWindow = new VBox(false, 6);

            dataExtractWindow.PackStart(recipientParagraph, false, false, 0);
            dataExtractWindow.PackStart(recipientEmailScrolledWindow, false, false, 0);
            dataExtractWindow.PackStart(recipientEmailParagraph, false, false, 0);

            dataExtractWindow.PackStart(subjectParagraph, false, false, 0);
            dataExtractWindow.PackStart(subjectEmailParagraph, false, false, 0);

            dataExtractWindow.PackStart(bodyParagraph, false, false, 0);
            // This is the only part packed with expand and fill, so the body takes whatever height
            // the fixed-size rows above leave.
            dataExtractWindow.PackStart(bodyEmailScrolledWindow, true, true, 0);
            #endregion

            this.Content.PackStart(dataExtractWindow, true, true, 0);
        }


        public override void FormButtonOK_Clicked(XDctrButtonWT sender)
        {
            // Text left in the entry but never added with the button does not count as a
            // recipient.
            if (!this._recipientList.Any())
            {
                MessageDG.ShowExclamation(this, Language.Translate(63), "Nenhum e-mail de destinatário foi encontrado, verifique se o e-mail foi adicionado.");
                return;
            }

            // Runs every pending GTK event before the send call, so queued redraws finish before
            // this thread goes into the email service.
            while (Gtk.Application.EventsPending())
                Gtk.Application.RunIteration();

            var message = new MessageEntity();

            message.AddRecipients(this._recipientList.ToArray(), RecipientType.Recipient);
            message.AddFileAttachment(this._pathToZippedFiles);

            // An empty subject or body is replaced with a fixed default rather than sent empty.
            string mailingSubject = String.IsNullOrEmpty(this._subjectEntry.Text) ? "Gestão Exemplo - Arquivos comprimidos" : this._subjectEntry.Text;
            string mailingContent = String.IsNullOrEmpty(this._bodyEntry.Buffer.Text) ? "Email enviado automaticamente pelo sistema " + Constant.ApplicationName : this._bodyEntry.Buffer.Text;

            HtmlMailingEngine mailingEngine = new HtmlMailingEngine(this._emailConfiguration.Function);
            message.Layout = new EngineLayout(mailingSubject, mailingContent, false);

            // The service gets the engine, the message and a callback; only the callback raises
            // EmailSent with the zip path, so listeners learn of a send only if the service
            // invokes it.
            this._brFiscalDocumentEmailService.SendFiscalDocumentsFilesToCustomers
                (
                    mailingEngine, message,
                    () => {
                        this.EmailSent?.Invoke(this, new EmailSentEventArgs() { ZippedFilePath = this._pathToZippedFiles });
                    }
                );

            // The form is destroyed as soon as the call returns; a later callback still raises the
            // event from this instance.
            this.Destroy();
        }

        private void Behavior()
        {
            this._recipientEmailAddButton.Clicked += OnButtonAddRecipientEmailClicked;
        }

        private void OnButtonAddRecipientEmailClicked(XDctrButtonWT button)
        {
            // Entry text is lowercased to match stored entries, so a mixed-case copy of an
            // existing address is rejected.
            if (this._recipientList.Contains(this._recipientEmailEntry.Text.ToLower()))
            {
                MessageDG.ShowExclamation(this, Language.Translate(63), "E-mail já existente.");
                return;
            }

            // The entry is cleared only on success, so an invalid address stays there to be
            // corrected.
            if (this.AddRecipientEmail(this._recipientEmailEntry.Text))
            {
                this._recipientEmailEntry.Text = string.Empty;
            }
        }

        /// <summary>
        /// Returns false without changing anything when the text is not an email; otherwise adds a
        /// row and a list entry and returns true.
        /// </summary>
        private bool AddRecipientEmail(string recipientEmail)
        {
            if (!StringUtils.IsEmail(recipientEmail))
            {
                MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(20155));
                return false;
            }

            var recipientEmailWindow = new HBox();
            recipientEmailWindow.HeightRequest = 27;

            // The row shows the address as typed through a non-focusable entry. The removal
            // handler relies on this being the row's first child and an EntryXD.
            var labelRecipientEmail = this.GetNewEntryText(recipientEmail, -1, 100, false);
            labelRecipientEmail.HeightRequest = 27;
            labelRecipientEmail.CanFocus = false;
            recipientEmailWindow.PackStart(labelRecipientEmail, true, true, 0);

            this._emailEntriedRemoveButton = this.GetNewButton("", -1, RalnoRa.Utils.ButtonType.Delete);
            // The handler receives this button, and button.Parent is this row's HBox.
            this._emailEntriedRemoveButton.Clicked += OnButtonRemoveRecipientEmail;
            this._emailEntriedRemoveButton.HeightRequest = 27;
            recipientEmailWindow.PackStart(this._emailEntriedRemoveButton, false, false, 0);

            this._recipientEmailVBox.PackStart(recipientEmailWindow, false, false, 0);
            this._recipientEmailVBox.ShowAll();
            // Stored lowercased, while the row keeps the original casing; removal lowercases the
            // row text to match.
            this._recipientList.Add(recipientEmail.ToLower());

            return true;
        }

        private void OnButtonRemoveRecipientEmail(XDctrButtonWT button)
        {
            // Reads the address from the row's first child and removes the first equal entry from
            // the list.
            this._recipientList.Remove(((button.Parent as HBox).Children[0] as EntryXD).Text?.ToLower());
            // Drops the whole row (entry and button) from the scrolled list.
            this._recipientEmailVBox.Remove(button.Parent);
            this._recipientEmailVBox.ShowAll();
        }

        public override void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            // Tells listeners with Sent false that no send was started, then lets the base class
            // close the form.
            this.EmailSent?.Invoke(this, new EmailSentEventArgs() { ZippedFilePath = this._pathToZippedFiles, Sent = false });
            base.FormButtonExit_Clicked(button);
        }
    }
}
