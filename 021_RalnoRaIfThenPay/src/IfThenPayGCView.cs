/*
 * Shows a modal WPF dialog, built in code from DevExpress editors, for editing the IfThenPay
 * entity, sub-entity and back-office key. Show binds each editor two-way to the settings object it
 * receives, so typing changes that object at once, and the handlers decide whether the dialog ends
 * with DialogResult true. Only on true are the settings saved through ConfigHelper and returned;
 * otherwise null comes back. The window and editors sit in object-typed fields so the handlers,
 * which run while ShowDialog blocks, can reach them, and each handler checks their type before
 * casting.
 */
using System;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.XtraEditors.DXErrorProvider;
using RalnoRa.Framework;

namespace RalnoRa.IfThenPay {
    public class IfThenPayGCView {
        #region Methods

        /// <summary>
        /// The bindings write straight into settings, so a cancelled dialog still leaves that
        /// object edited. IfThenPayService passes a Clone and uses only the returned value, which
        /// keeps cancelled edits out of its live settings.
        /// </summary>
        public IfThenPaySettings Show(IfThenPaySettings settings, object parent) {
            System.Windows.Controls.Label uiEntidadeLabel = new System.Windows.Controls.Label() {
                Content = "Entidade:",
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };

            System.Windows.Controls.Label uiSubEntidadeLabel = new System.Windows.Controls.Label() {
                Content = "SubEntidade:",
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            // Rows 0, 2 and 4 hold the three fields. Rows 1 and 3 are 5-pixel spacers and row 5 is
            // a 10-pixel gap before the buttons in row 6, matching the row definitions added to
            // mainGrid below.
            System.Windows.Controls.Grid.SetRow(uiSubEntidadeLabel, 2);

            System.Windows.Controls.Label uiChavebackofficeLabel = new System.Windows.Controls.Label() {
                Content = "Chavebackoffice:",
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
            System.Windows.Controls.Grid.SetRow(uiChavebackofficeLabel, 4);


            // The mask accepts exactly five digits, and WaitForValidValue keeps the user in the
            // editor until the text matches it.
            TextEdit uiEntidadeControl = new TextEdit() {
                Mask = @"[0-9]{5}",
                MaskType = MaskType.RegEx,
                MaskUseAsDisplayFormat = true,
                InvalidValueBehavior = InvalidValueBehavior.WaitForValidValue
            };
            // Column 2 is the first star column; column 1 is a 5-pixel gap after the Auto-sized
            // label column.
            System.Windows.Controls.Grid.SetColumn(uiEntidadeControl, 2);
            // TextValue_Validate flags an empty value as a critical error, which btOk_Click reads
            // through HasValidationError.
            uiEntidadeControl.Validate += this.TextValue_Validate;
            // PropertyChanged copies each edit into settings.Entidade immediately rather than when
            // focus is lost.
            uiEntidadeControl.SetBinding(
                TextEdit.EditValueProperty,
                new System.Windows.Data.Binding("Entidade") {
                    Source = settings,
                    Mode = System.Windows.Data.BindingMode.TwoWay,
                    UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                }
            );
            // Kept so that window_Loaded can focus this editor and btOk_Click can check its
            // validation state.
            this._uiEntidadeControl = uiEntidadeControl;

            // Follows the same pattern as the entity editor, with a three-digit mask. The binding
            // below also supplies the initial value, so it replaces the EditValue set here with
            // settings.Subentidade.
            TextEdit uiSubEntidadeControl = new TextEdit() {
                EditValue = settings.Subentidade,
                Mask = @"[0-9]{3}",
                MaskType = MaskType.RegEx,
                MaskUseAsDisplayFormat = true,
                InvalidValueBehavior = InvalidValueBehavior.WaitForValidValue
            };
            System.Windows.Controls.Grid.SetRow(uiSubEntidadeControl, 2);
            System.Windows.Controls.Grid.SetColumn(uiSubEntidadeControl, 2);
            uiSubEntidadeControl.Validate += this.TextValue_Validate;
            uiSubEntidadeControl.SetBinding(
                TextEdit.EditValueProperty,
                new System.Windows.Data.Binding("Subentidade") {
                    Source = settings,
                    Mode = System.Windows.Data.BindingMode.TwoWay,
                    UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                }
            );
            this._uiSubEntidadeControl = uiSubEntidadeControl;

            // Accepts four groups of four digits separated by hyphens, the same shape that
            // IfThenPayZenveVel builds when it saves.
            TextEdit uiChavebackofficeControl = new TextEdit() {
                EditValue = settings.Chavebackoffice,
                Mask = @"[0-9]{4}-[0-9]{4}-[0-9]{4}-[0-9]{4}",
                MaskType = MaskType.RegEx,
                MaskUseAsDisplayFormat = true,
                InvalidValueBehavior = InvalidValueBehavior.WaitForValidValue
            };
            System.Windows.Controls.Grid.SetRow(uiChavebackofficeControl, 4);
            System.Windows.Controls.Grid.SetColumn(uiChavebackofficeControl, 2);
            // Spans both star columns so the longer key gets the full remaining width.
            System.Windows.Controls.Grid.SetColumnSpan(uiChavebackofficeControl, 2);
            uiChavebackofficeControl.Validate += this.TextValue_Validate;
            uiChavebackofficeControl.SetBinding(
                TextEdit.EditValueProperty,
                new System.Windows.Data.Binding("Chavebackoffice") {
                    Source = settings,
                    Mode = System.Windows.Data.BindingMode.TwoWay,
                    UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged
                }
            );
            this._uiChavebackofficeControl = uiChavebackofficeControl;

            System.Windows.Controls.Button uiOkButton = new System.Windows.Controls.Button() {
                Content = "Confirmar",
                Width = 100
            };
            uiOkButton.Click += this.btOk_Click;

            System.Windows.Controls.Button uiCancelButton = new System.Windows.Controls.Button() {
                Content = "Cancelar",
                Width = 100,
                Margin = new System.Windows.Thickness(5, 0, 0, 0)
            };
            uiCancelButton.Click += this.btCancel_Click;

            System.Windows.Controls.StackPanel buttonPanel = new System.Windows.Controls.StackPanel() {
                Orientation = System.Windows.Controls.Orientation.Horizontal,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right
            };
            System.Windows.Controls.Grid.SetRow(buttonPanel, 6);
            // The span covers every column, so the right-aligned panel sits at the grid's right
            // edge.
            System.Windows.Controls.Grid.SetColumnSpan(buttonPanel, 5);
            buttonPanel.Children.Add(uiOkButton);
            buttonPanel.Children.Add(uiCancelButton);

            System.Windows.Controls.Grid mainGrid = new System.Windows.Controls.Grid() {
                Margin = new System.Windows.Thickness(10)
            };
            // Columns are Auto for labels, then a 5-pixel gap, then two equal star columns that
            // share the width left over from the fixed 300-pixel window.
            mainGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto) });
            mainGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new System.Windows.GridLength(5, System.Windows.GridUnitType.Pixel) });
            mainGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            mainGrid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition() { Width = new System.Windows.GridLength(1, System.Windows.GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(5, System.Windows.GridUnitType.Pixel) });
            mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(5, System.Windows.GridUnitType.Pixel) });
            mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto) });
            mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(10, System.Windows.GridUnitType.Pixel) });
            mainGrid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition() { Height = new System.Windows.GridLength(1, System.Windows.GridUnitType.Auto) });

            mainGrid.Children.Add(uiEntidadeLabel);
            mainGrid.Children.Add(uiSubEntidadeLabel);
            mainGrid.Children.Add(uiChavebackofficeLabel);
            mainGrid.Children.Add(uiEntidadeControl);
            mainGrid.Children.Add(uiSubEntidadeControl);
            mainGrid.Children.Add(uiChavebackofficeControl);
            mainGrid.Children.Add(buttonPanel);

            // A parent that is not a WPF Window, including null, falls back to the application's
            // main window as owner, so CenterOwner still has a window to center on.
            System.Windows.Window parentWindow = parent as System.Windows.Window;

            // The width is fixed while SizeToContent grows the height to fit the grid, and
            // resizing is turned off.
            DXWindow window = new DXWindow() {
                Title = "Configurações de IfThenPay",
                Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri(@"pack://application:,,,/RalnoRa.IfThenPay;component/logo.png")),
                Owner = (parentWindow == null ? System.Windows.Application.Current.MainWindow : parentWindow),
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                Width = 300,
                SizeToContent = System.Windows.SizeToContent.Height,
                ResizeMode = System.Windows.ResizeMode.NoResize,
                Content = mainGrid,
            };
            window.Loaded += this.window_Loaded;

            // Stored before ShowDialog because the button handlers run while it blocks and close
            // the window through this field.
            this._window = window;
            // ShowDialog returns true only when btOk_Click sets DialogResult. Closing through
            // Cancel or the title bar gives false.
            Nullable<Boolean> result = window.ShowDialog();
            if (result == true) {
                // Persisted under the settings' Id and SecondaryId before returning, so the saved
                // configuration and the returned object match.
                ConfigHelper.Save<IfThenPaySettings>(settings.Id, settings.SecondaryId, settings, false);
                return settings;
            }
            return null;
        }

        #endregion
        #region Variables

        private object _window;

        private object _uiEntidadeControl;
        private object _uiSubEntidadeControl;
        private object _uiChavebackofficeControl;

        #endregion
        #region Handlers

        /// <summary>
        /// Puts the cursor in the entity field once the window has loaded.
        /// </summary>
        private void window_Loaded(object sender, object e) {
            if (this._uiEntidadeControl != null && this._uiEntidadeControl is TextEdit) ((TextEdit) this._uiEntidadeControl).Focus();
        }

        /// <summary>
        /// Every editor must exist, be a TextEdit and report no validation error. If any check
        /// fails, nothing happens and the dialog stays open.
        /// </summary>
        private void btOk_Click(object sender, object e) {
            if (this._window != null && this._window is DXWindow &&
                this._uiEntidadeControl != null && this._uiEntidadeControl is TextEdit && !((TextEdit) this._uiEntidadeControl).HasValidationError &&
                this._uiSubEntidadeControl != null && this._uiSubEntidadeControl is TextEdit && !((TextEdit) this._uiSubEntidadeControl).HasValidationError &&
                this._uiChavebackofficeControl != null && this._uiChavebackofficeControl is TextEdit && !((TextEdit) this._uiChavebackofficeControl).HasValidationError
            ) {
                ((DXWindow) this._window).DialogResult = true;
            }
        }

        /// <summary>
        /// Setting DialogResult to false closes the dialog and makes Show return null.
        /// </summary>
        private void btCancel_Click(object sender, object e) {
            if (this._window != null && this._window is DXWindow) ((DXWindow) this._window).DialogResult = false;
        }

        /// <summary>
        /// Shared by all three editors. A null, non-string or empty value is marked critical and
        /// invalid, and the event is marked handled.
        /// </summary>
        private void TextValue_Validate(object sender, object e) {
            if (e != null && e is ValidationEventArgs) {
                ValidationEventArgs args = (ValidationEventArgs) e;
                if (args.Value == null || !(args.Value is String) || String.IsNullOrEmpty(args.Value.ToString())) {
                    args.ErrorContent = "Este campo é obrigatório";
                    args.ErrorType = ErrorType.Critical;
                    args.IsValid = false;
                    args.Handled = true;
                }
            }
        }

        #endregion
    }
}
