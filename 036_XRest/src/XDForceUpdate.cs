/*
 * Offers three ways out of a forced-update screen: launching an automatic update, opening
 * AutoOpenDG for the update, or exiting. The constructor builds the layout and shows it at once.
 * Both update handlers first call AutoUpdateViewModel.VerifyAndStopRunningServices and do nothing
 * when it returns false. Exiting sets JustQuitApplication and then destroys the dialog.
 */
using Gtk;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using RalnoRa.Utils;

namespace XRest
{
public class XDForceUpdate : Dialog
{
    /// <summary>
    /// Becomes true only in OnButtonExit_Clicked, so it tells whether the dialog was left through
    /// the exit button.
    /// </summary>
    public bool JustQuitApplication = false;

    public Window _parent;

    /// <summary>
    /// Unscaled sizes; ViewUtils.scale converts widths and ViewUtils.scaleHeight converts heights.
    /// </summary>
    private int _formWidth = 600;
    private int _formHeight = 250;

    Label labelMessage;
    VBox mainVbox;

    XDctrButtonWT buttonAutoUpdate;
    XDctrButtonWT buttonAutoPen;
    XDctrButtonWT buttonExit;

    public XDForceUpdate()
    {
        MyBuild();
        ShowAll();
    }

    /// <summary>
    /// Builds the graphic interface
    /// </summary>
    public void MyBuild()
    {
        // A Dialog already holds its own content box as its single child; removing it lets
        // Add(fixedForm) below install the Fixed as the only child.
        this.Remove(Child);
        this.Name = "XDForceUpdate";

        Title = "XDUpdate";
        TypeHint = Gdk.WindowTypeHint.Dialog;
        WindowPosition = WindowPosition.CenterAlways;
        BorderWidth = 3;
        Decorated = false;
        WidthRequest = ViewUtils.scale(_formWidth);
        HeightRequest = ViewUtils.scaleHeight(_formHeight);
        AllowGrow = false;

        Fixed fixedForm = new Fixed();
        SkinUtilsUI.Background.SetFixedBackgroundColor(fixedForm, ViewUtils.scale(_formWidth), ViewUtils.scaleHeight(_formHeight));
        Add(fixedForm);

        mainVbox = new VBox();
        // The inner box is 20 scaled units smaller in each direction and placed at 10,10, leaving
        // a 10-unit margin on every side (600x250 gives 580x230 before scaling).
        mainVbox.WidthRequest = ViewUtils.scale(_formWidth) - ViewUtils.scale(20);
        mainVbox.HeightRequest = ViewUtils.scaleHeight(_formHeight) - ViewUtils.scaleHeight(20);

        fixedForm.Put(mainVbox, ViewUtils.scale(10), ViewUtils.scaleHeight(10));

        HBox hBox = new HBox();
        Label labelTitle = new Label();
        labelTitle.LabelProp = Language.Translate(20314);
        labelTitle.Xalign = 0;
        // The font size is scaled too, built as "Sans Bold " followed by the scaled value of 14.
        labelTitle.ModifyFont(Pango.FontDescription.FromString("Sans Bold " + ViewUtils.scale(14).ToString()));
        SkinUtilsUI.Font.SetLabelFontColor(labelTitle, "");

        hBox.PackStart(labelTitle, false, false, 6);
        mainVbox.PackStart(hBox, false, true, 6);

        HBox hBox1 = new HBox();
        labelMessage = new Label(Language.Translate(15044));
        SkinUtilsUI.Font.SetLabelFontColor(labelMessage, "");
        hBox1.PackStart(labelMessage, false, true, 6);
        mainVbox.PackStart(hBox1, false, true, 6);

        HBox hBox2 = new HBox();
        // An empty, expanding Fixed in an expanding row absorbs the spare height and pushes the
        // button row to the bottom.
        hBox2.PackStart(new Fixed(), true, true, 6);
        mainVbox.PackStart(hBox2, true, true, 6);

        HBox hBox3 = new HBox();

        buttonAutoUpdate = new XDctrButtonWT(ButtonType.UpdateSkin);
        // The newline puts the fixed tag on a second line under the translated text.
        buttonAutoUpdate.Text = Language.Translate(20310) + "\n(AUTOUPDATE)";
        buttonAutoUpdate.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonAutoUpdate_Clicked);
        buttonAutoUpdate.HeightRequest = ViewUtils.scaleHeight(70);

        buttonAutoPen = new XDctrButtonWT(ButtonType.UpdateSkin);
        buttonAutoPen.Text = Language.Translate(20311) + "\n(AUTOPEN)";
        buttonAutoPen.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonAutoPen_Clicked);
        buttonAutoPen.HeightRequest = ViewUtils.scaleHeight(70);

        buttonExit = new XDctrButtonWT(ButtonType.Exit);
        buttonExit.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonExit_Clicked);
        buttonExit.HeightRequest = ViewUtils.scaleHeight(70);

        Fixed fixed1 = new Fixed();
        fixed1.HeightRequest = ViewUtils.scaleHeight(70);

        Fixed fixed2 = new Fixed();
        fixed2.HeightRequest = ViewUtils.scaleHeight(70);

        // The two Fixed spacers use PackStart's defaults, expand and fill, and split the leftover
        // width, so the three buttons sit centered.
        hBox3.PackStart(fixed1);
        hBox3.PackStart(buttonAutoUpdate, false, false, 6);
        hBox3.PackStart(buttonAutoPen, false, false, 6);
        hBox3.PackStart(buttonExit, false, false, 6);
        hBox3.PackStart(fixed2);

        hBox3.HeightRequest = ViewUtils.scaleHeight(70);
        mainVbox.PackStart(hBox3, false, true, 6);
    }

    /// <summary>
    /// On close button clicked, closes the UI
    /// </summary>
    /// <param name="button">The button that received the click event</param>
    private void OnButtonExit_Clicked(XDctrButtonWT button)
    {
        JustQuitApplication = true;
        Destroy();
    }

    /// <summary>
    /// Nos get the update from XDPen and import in XDStar
    /// </summary>
    /// <param name="button">The button that received the click event</param>
    private void OnButtonAutoPen_Clicked(XDctrButtonWT button)
    {
        // When running services cannot be verified and stopped, the click is ignored.
        if (AutoUpdateViewModel.VerifyAndStopRunningServices() == false)
            return;

        new AutoOpenDG("Update", this);
    }

    /// <summary>
    /// On update button clicked, updates XDStar
    /// </summary>
    /// <param name="button">The button that received the click event</param>
    private void OnButtonAutoUpdate_Clicked(XDctrButtonWT button)
    {
        if (AutoUpdateViewModel.VerifyAndStopRunningServices() == false)
            return;

        // All three buttons are disabled and the message is replaced before the launch, so no
        // further action, including exit, can start from this dialog.
        buttonExit.Sensitive = false;
        buttonAutoPen.Sensitive = false;
        buttonAutoUpdate.Sensitive = false;
        labelMessage.LabelProp = Language.Translate(2044);

        new XDUpdateManager().LaunchXDUpdate();
    }
}
}
