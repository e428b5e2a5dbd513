/*
 * Dialog for creating or editing one robot configuration through five text entries. The
 * constructor picks a working object, either a clone of the passed configuration or a new one, and
 * MyBuild seeds the entries from it. On OK the entry text is copied back, validated and saved
 * through RobotManager, and OnDataEnter is raised before the window is destroyed. The untouched
 * original is handed to validation and save alongside the edited copy.
 */
using System;
using Gdk;
using Gtk;
using RalnoRa.Business.Robots;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Window = Gtk.Window;

namespace XRest.UI_Forms.Robots
{
    internal class RobotConfigurationUI : CommonFormUI
    {
        /// <summary>
        /// Raised only after a successful save, and with the working copy rather than the caller's
        /// original.
        /// </summary>
        public delegate void OnOkClick(RobotConfiguration robotConfiguration);

        public event OnOkClick OnDataEnter;

        /// <summary>
        /// Scaled once per instance and shared by all five label/entry rows.
        /// </summary>
        private readonly int _commonLabelWidth = ViewUtils.scale(200);
        private readonly int _topInteractiveFieldsCommonWidth = ViewUtils.scale(400);

        private Entry _entryDeviceName;
        private Entry _entryDeviceId;
        private Entry _entryDeviceSecret;
        private Entry _entryRegion;
        private Entry _entryServerUrl;

        /// <summary>
        /// Null when creating; otherwise the caller's object, left unchanged by this form and
        /// passed to validation and save next to the edited copy.
        /// </summary>
        private readonly RobotConfiguration _robotConfigurationOriginal;
        private readonly RobotConfiguration _robotConfiguration;
        private readonly RobotManager _robotManager;

        public RobotConfigurationUI(Window parentForm, int formWidth, int formHeight, RobotConfiguration robotConfiguration = null) : base(parentForm, formWidth, formHeight, string.Empty, string.Empty)
        {
            base.Initialize(FormType.OkCancelForm, true);

            // Works against a clone of the current database object rather than the shared one.
            _robotManager = new RobotManager(Db.CurrentDatabase.Clone());

            if (robotConfiguration != null)
            {
                // Editing happens on a clone, so cancelling leaves the caller's object as it was;
                // IsNew is cleared here, while the creation branch passes true.
                _robotConfiguration = robotConfiguration.Clone();
                _robotConfiguration.IsNew = false;
                _robotConfigurationOriginal = robotConfiguration;
            }
            else
            {
                _robotConfiguration = new RobotConfiguration(true);
            }

            // Must run after _robotConfiguration is set, since every entry is seeded from it.
            MyBuild();

            ShowAll();
        }

        private void MyBuild()
        {
            try
            {
                var mainVBox = new VBox();

                MyBuildLabelEntryPair(mainVBox, 46883, _commonLabelWidth, _topInteractiveFieldsCommonWidth, _robotConfiguration.DeviceName, ref _entryDeviceName);
                MyBuildLabelEntryPair(mainVBox, 46884, _commonLabelWidth, _topInteractiveFieldsCommonWidth, _robotConfiguration.DeviceId, ref _entryDeviceId);
                MyBuildLabelEntryPair(mainVBox, 46885, _commonLabelWidth, _topInteractiveFieldsCommonWidth, _robotConfiguration.DeviceSecret, ref _entryDeviceSecret);
                MyBuildLabelEntryPair(mainVBox, 46886, _commonLabelWidth, _topInteractiveFieldsCommonWidth, _robotConfiguration.Region, ref _entryRegion);
                MyBuildLabelEntryPair(mainVBox, 46887, _commonLabelWidth, _topInteractiveFieldsCommonWidth, _robotConfiguration.ServerUrl, ref _entryServerUrl);
                
                Content.Add(mainVBox);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                MessageDG.ShowError(this, string.Empty, exc.Message);
            }
        }

        /// <summary>
        /// The entry is returned through ref so each call fills a different field; rows stack in
        /// call order with 5 pixels of padding.
        /// </summary>
        private void MyBuildLabelEntryPair(VBox mainVBox, int translationId, int labelWidth, int entryWidth, string entryDefaultValue, ref Entry control)
        {
            var hbox = new HBox();
            var label = new Label(Language.Translate(translationId));
            label.WidthRequest = labelWidth;
            label.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(label, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            control = new Entry() { Text = entryDefaultValue, WidthRequest = entryWidth };

            hbox.PackStart(label, false, false, 0);
            hbox.PackStart(control, false, false, 0);
            mainVBox.PackStart(hbox, false, false, 5);
        }

        /// <summary>
        /// Copies entry text into the working copy only; the original keeps its values until Save
        /// receives both.
        /// </summary>
        private void UpdateRobotConfigurationObject()
        {
            _robotConfiguration.DeviceName = _entryDeviceName.Text;
            _robotConfiguration.DeviceId = _entryDeviceId.Text;
            _robotConfiguration.DeviceSecret = _entryDeviceSecret.Text;
            _robotConfiguration.Region = _entryRegion.Text;
            _robotConfiguration.ServerUrl = _entryServerUrl.Text;
        }

        /// <summary>
        /// Any exception is logged and shown, and the window stays open for correction.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            try
            {
                UpdateRobotConfigurationObject();

                var result = _robotManager.ValidateAndCheckDuplicateKey(_robotConfiguration, _robotConfigurationOriginal);

                // Because of &&, Save is not attempted when validation fails; a failed validation
                // or a false Save both show the result's messages and keep the dialog open.
                if (result.Success && _robotManager.Save(_robotConfiguration, _robotConfigurationOriginal))
                {
                    OnDataEnter?.Invoke(_robotConfiguration);

                    Destroy();
                }
                else
                {
                    result.ShowErrorMessage(true, true);
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);

                MessageDG.ShowError(this, string.Empty, exc.Message);
            }
        }
    }
}
