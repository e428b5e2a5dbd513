/*
 * Preview window for a community email. It shows the view model's HTML body in a rich editor. On
 * send, it writes the edited HTML back, sends, and reacts to the status recorded for the example
 * contact. Success shows a message and closes. The other four listed statuses ask a Yes/No
 * question, and Yes opens the log file. ErrorSending also closes the window afterwards.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using RalnoRa.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using DevExpress.Xpf.Core;

namespace RalnoRa.GC.Views
{
    public partial class XDCommunityEmailPreviewView : DXWindow
    {
        private XDCommunityEmailPreviewViewModel _viewModel;

        public XDCommunityEmailPreviewView(XDCommunityEmailPreviewViewModel vm)
        {
            InitializeComponent();
            _viewModel = vm;
            // Loaded into the editor once. Edits only reach the view model when the send button
            // copies them back.
            richEdit.HtmlText = _viewModel.HtmlBody;
            this.DataContext = _viewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Copies the edited HTML back first, so the send uses what the user sees.
            _viewModel.HtmlBody = richEdit.HtmlText;
            // The result is read by the example contact's IdNumber. If SendEmail returns no entry
            // for that id, the indexer fails before any status is checked.
            XDUserStatus status = _viewModel.SendEmail()[_viewModel.ExampleContact.IdNumber];
            // Starts as OK, so a status outside the listed ones never opens the log.
            MessageResult ret = MessageResult.OK;
            // Translated prompt appended to each error or test message before the Yes/No question.
            string showMessage = Language.Translate(45705);
            if (status == XDUserStatus.SentWithSuccess)
            {   
                MessageDispatcher.Show(Language.Translate(44736));
                this.Close();
            }
            else if (status == XDUserStatus.SentWithSuccessTest)
            {
                ret = MessageDispatcher.Show(Language.Translate(44737) + showMessage, "", MessageButton.YesNo);
            }
            else if (status == XDUserStatus.SentWithError)
            {
                ret = MessageDispatcher.Show(Language.Translate(44739) + showMessage, "", MessageButton.YesNo);
            }
            else if (status == XDUserStatus.ErrorSendingTest)
            {
                ret = MessageDispatcher.Show(Language.Translate(44743) + showMessage, "", MessageButton.YesNo);
            }
            else if (status == XDUserStatus.ErrorSending)
            {
                ret = MessageDispatcher.Show(Language.Translate(44744) + showMessage, "", MessageButton.YesNo);
            }
            if (ret == MessageResult.Yes)
            {
                // Opens the log file with the system's default handler for its type.
                Process.Start(Path.Combine(Constant.PathLog, Constant.LogFile));
            }
            if (status == XDUserStatus.ErrorSending)
            {
                // ErrorSending closes the window after the question. The test and SentWithError
                // statuses leave it open for another try.
                this.Close();
            }

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
