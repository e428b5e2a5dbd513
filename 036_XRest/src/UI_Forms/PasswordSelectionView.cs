/*
 * Password dialog bound to PasswordSelectionViewModel, with three password-format entries bound by
 * name to PasswordOld, Password and PasswordConfirmation, and an OK button bound to
 * SubmitPasswordCommand. The view model, not the window, decides when to close: it raises
 * DestroyWindowEvent, and the handler passes its response code on as the dialog response and
 * exits. MyBuild sets up the window and vertical layout, adds the three rows in display order,
 * adds the buttons, raises the view model's properties and then shows everything.
 */
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.Types;
using EntryXD = XRest.EntryXD;
using WidgetSettings = XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Forms
{
    public class PasswordSelectionView : XDBindableWindow<PasswordSelectionViewModel>
    {
        public PasswordSelectionView( PasswordSelectionViewModel viewModel )
        {
            DataContext = viewModel;
            MyBuild();

            // Subscribed after MyBuild, so the window is fully built before the view model can
            // close it.
            DataContext.DestroyWindowEvent += DestroyWindow;
        }

        private void MyBuild()
        {
            // Builds the window at 300x300; BuildWindow comes first because the orientation and
            // rows below are added to it.
            WindowProperties properties = new WindowProperties {Width = 300, Height = 300};
            BuildWindow(properties);
            SetOrientation( new WidgetSettings.BoxSettings( ContentOrientation.Vertical ) );
            InitializeMain();
            InitializeButtonBox();

            // Called once every binding is in place, so the raised property values reach the
            // widgets before ShowAll.
            DataContext.RaiseProperties();

            ShowAll();
        }

        private void InitializeMain()
        {
            // Call order here is the top-to-bottom order of the rows in the vertical layout.
            InitializePasswordOldLine();
            InitializePasswordLine();
            InitializePasswordConfirmationLine();
        }

        private void InitializeButtonBox()
        {
            // The OK button runs SubmitPasswordCommand on the view model; closing then happens
            // through DestroyWindowEvent.
            SetWindowButtons( true, "SubmitPasswordCommand",
                new WidgetSettings.ButtonSettings(ButtonType.OK, "SubmitPasswordCommand", null, Language.Translate(LanguageIndex.OK))  );
        }

        private void InitializePasswordOldLine()
        {
            WidgetSettings.LabelSettings lblPasswordOld = new WidgetSettings.LabelSettings( LanguageIndex.OLD_PASSWORD );
            // Besides its text, this entry binds Sensitive to PasswordOldSensitive, so the view
            // model can switch the old-password field on or off.
            WidgetSettings.EntrySettings entPasswordOld = new WidgetSettings.EntrySettings( "PasswordOld",
                                                                                            EntryXD.FormatType.Password )
                { ExtraBindings = new BindableData[]
                {
                    new BindableProperty("Sensitive", "PasswordOldSensitive"),
                }
                };

            AppendLabelWidgetPair( lblPasswordOld, entPasswordOld,
                                   new WidgetSettings.WidgetPairSettings( ContentOrientation.Vertical ) );
        }

        private void InitializePasswordLine()
        {
            WidgetSettings.LabelSettings lblPassword = new WidgetSettings.LabelSettings( LanguageIndex.PASSWORD );
            WidgetSettings.EntrySettings entPassword = new WidgetSettings.EntrySettings( "Password",
                                                                                         EntryXD.FormatType.Password );

            AppendLabelWidgetPair( lblPassword, entPassword,
                                   new WidgetSettings.WidgetPairSettings( ContentOrientation.Vertical ) );
        }

        private void InitializePasswordConfirmationLine()
        {
            WidgetSettings.LabelSettings lblPasswordConf = new WidgetSettings.LabelSettings( LanguageIndex.CONFIRM_PASSWORD );
            WidgetSettings.EntrySettings entPasswordConf = new WidgetSettings.EntrySettings( "PasswordConfirmation",
                                                                                             EntryXD.FormatType.Password );

            AppendLabelWidgetPair( lblPasswordConf, entPasswordConf,
                                   new WidgetSettings.WidgetPairSettings( ContentOrientation.Vertical ) );
        }

        private void DestroyWindow( object sender, PasswordSelectionViewModel.DestroyWindowEventArgs e )
        {
            // The view model's response code is cast to Gtk.ResponseType and set as the response
            // before ExitWindow closes the window.
            Respond( (Gtk.ResponseType)e.ResponseType );
            ExitWindow();
        }

    }
}
