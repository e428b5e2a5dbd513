/*
 * Collects a command id and a masked password in a modal, undecorated dialog, hands both to
 * XDFixProvider.Execute, and reports the result in a message box. The constructor calls MyBuild
 * once to lay out the widgets and wire the handlers. Focusing either entry constructs a KeyboardWT
 * bound to that entry. The execute handler checks that both fields are filled before it creates
 * the provider. The dialog answers Accept after any validation or result message, and Close on
 * cancel, which also destroys it.
 */
using System;
using Gtk;
using Pango;
using RalnoRa.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
public class XDFIXUI : Dialog
{
    /// <summary>
    /// Read by BtExecute_Clicked, which parses its text as the integer fix id.
    /// </summary>
    private Entry txtCmdId;
    private Entry txtPassword;

	public XDFIXUI (Window parent)
	{
        // Undecorated, modal and transient for the parent, so it stays centered above that window
        // and blocks input to the application's other windows until it is answered.
        Decorated = false;
        WindowPosition = WindowPosition.CenterAlways;
        Modal = true;
        TransientFor = parent;
        TypeHint = Gdk.WindowTypeHint.Dialog;

        MyBuild();
	}

    private void MyBuild()
    {
        var vbox = new VBox();
        vbox.BorderWidth = 10;
        vbox.SetSizeRequest(450, 250);
        // The dialog and its inner box both request 450x250, the same size given to the
        // background-colored Fixed that holds the box at 0,0.
        SetSizeRequest(450, 250);

        Fixed fixedForm = new Fixed();
        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedForm, 450, 250);

        HBox hBox = new HBox();

        Label lblMsgone = new Label(Localization.Language.Translate(37308));
        SkinUtilsUI.Font.SetLabelFont(lblMsgone, false, SkinUtilsUI.Font.FontSize.Paragraph1);

        hBox.PackStart(lblMsgone, false, false, 5);
        vbox.PackStart(hBox, false, false, 5);
        hBox = new HBox();

        Label lblCmdId = new Label(Localization.Language.Translate(37309));
        lblCmdId.WidthRequest = 120;
        lblCmdId.Xalign = 0;
        SkinUtilsUI.Font.SetLabelFont(lblCmdId, false, SkinUtilsUI.Font.FontSize.Paragraph1);

        txtCmdId = new Entry();
        hBox.PackStart(lblCmdId, false, false, 5);
        hBox.PackStart(txtCmdId, false, true, 5);

        vbox.PackStart(hBox, false, false, 10);

        hBox = new HBox();

        Label lblPassword = new Label(Localization.Language.Translate(66));
        lblPassword.WidthRequest = 120;
        lblPassword.Xalign = 0;
        SkinUtilsUI.Font.SetLabelFont(lblPassword, false, SkinUtilsUI.Font.FontSize.Paragraph1);

        txtPassword = new Entry();
        // Hides the typed characters.
        txtPassword.Visibility = false;
        hBox.PackStart(lblPassword, false, false, 5);
        hBox.PackStart(txtPassword, false, true, 5);

        vbox.PackStart(hBox, false, false, 5);

        hBox = new HBox();

        var buttonExecute = new XDctrButtonWT();
        buttonExecute.Text = Localization.Language.Translate(10368);
        buttonExecute.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtExecute_Clicked);
        var buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
        buttonCancel.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(BtCancel_Clicked);

        hBox.PackEnd(buttonCancel, false, false, 5);
        hBox.PackEnd(buttonExecute, false, false, 5);
        // PackEnd fills the row from the right, so cancel, packed first, ends up rightmost with
        // execute to its left, and the row sits at the bottom of the box.
        vbox.PackEnd(hBox, false, false, 5);

        fixedForm.Put(vbox, 0, 0);
        ((VBox)this.VBox).Add(fixedForm);
        ShowAll();

        // Both entries share one handler, which acts on whichever entry raised the event.
        txtCmdId.FocusInEvent += new FocusInEventHandler(XDFIXUI_FocusInEvent);
        txtPassword.FocusInEvent += new FocusInEventHandler(XDFIXUI_FocusInEvent);
    }

    protected void XDFIXUI_FocusInEvent(object o, FocusInEventArgs args)
    {
        try
        {
            // Exact type comparison: only an object whose runtime type is Entry itself matches,
            // and a subclass of Entry would not.
            if(o.GetType().Equals(typeof(Entry)))
            {
                var txtBox = o as Entry;
                // The focused entry is passed by reference together with this dialog; any
                // exception is logged and swallowed, so it never escapes the focus event.
                new KeyboardWT(this, ref txtBox, true, true);
            }
        }
        catch (Exception ex)
        {
            Log.Write(ex);
        }
    }

    protected void BtCancel_Clicked(XDctrButtonWT button)
    {
        // Respond raises the response signal with Close before Destroy, so anything waiting on the
        // dialog's result sees Close.
        Respond(ResponseType.Close);
        Destroy();
    }

    protected void BtExecute_Clicked(XDctrButtonWT button)
    {
        try
        {
            var senha = txtPassword.Text;

            // The id is checked first, so when both fields are empty only the id warning appears.
            if (string.IsNullOrEmpty(txtCmdId.Text))
            {
                MessageDG.ShowExclamation(this, "", Localization.Language.Translate(37310));
            }
            else if (string.IsNullOrEmpty(senha))
            {
                MessageDG.ShowExclamation(this, "", Localization.Language.Translate(37312));
            }
            else
            {
                // The TryParse result is not checked: text that is not an integer, such as "12a",
                // leaves xdFixId at 0, and Execute is still called with 0.
                int.TryParse(txtCmdId.Text, out int xdFixId);

                // The provider receives the value returned by Db.CurrentDatabase.Clone() rather
                // than the current database object itself.
                XDFixProvider xdFixProvider = new XDFixProvider(Db.CurrentDatabase.Clone());

                var executionResult = xdFixProvider.Execute(xdFixId, senha);

                // Each listed result shows its own translated title and message; a result that is
                // not listed shows nothing.
                switch (executionResult)
                {
                    case XDFixProvider.XDFixExecutionResult.AlreadyExecuted:
                        MessageDG.ShowExclamation(this, Localization.Language.Translate(37314), Localization.Language.Translate(37313));
                        break;
                    case XDFixProvider.XDFixExecutionResult.ConnectionError:
                        MessageDG.ShowExclamation(this, Localization.Language.Translate(30299), Localization.Language.Translate(37315));
                        break;
                    case XDFixProvider.XDFixExecutionResult.QueryNotFound:
                        MessageDG.ShowExclamation(this, Localization.Language.Translate(37309), Localization.Language.Translate(37316));
                        break;
                    case XDFixProvider.XDFixExecutionResult.PasswordError:
                        MessageDG.ShowExclamation(this, Localization.Language.Translate(31581), Localization.Language.Translate(37317));
                        break;
                    case XDFixProvider.XDFixExecutionResult.Sucess:
                        MessageDG.ShowInfo(this, Localization.Language.Translate(37319), Localization.Language.Translate(37318));
                        break;
                }
            }

            // Reached after the validation warnings as well as after any result, so Accept is the
            // response whenever nothing throws; the dialog is not destroyed here.
            Respond(ResponseType.Accept);
        }
        catch (Exception ex)
        {
            // Exceptions from the provider or the database are logged and shown with their
            // message, and no response is sent in that case.
            Log.Write(ex);
            MessageDG.ShowError(this, "", ex.Message);
        }
    }
}
}
