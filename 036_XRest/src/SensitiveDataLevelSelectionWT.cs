/*
 * Borderless modal dialog that shows a row of sensitivity-level circles, 40 pixels each, and an OK
 * button that destroys the dialog. The starting bitmask is handed to the circle widget, and
 * LevelStatus reads and writes that widget's mask, so it holds the user's toggles after the dialog
 * closes.
 */
using Gtk;

using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.GC.Widgets;
using Fixed = Gtk.Fixed;
using Window = Gtk.Window;
using Image = Gtk.Image;
using VBox = Gtk.VBox;
using HBox = Gtk.HBox;
using Button = Gtk.Button;
using ResponseType = Gtk.ResponseType;

namespace XRest
{
    public class SensitiveDataLevelSelectionWT : Dialog
    {
        private SensitiveDataMultiSelection _sensitiveDataObject;

        /// <summary>
        /// Passes straight through to the circle widget; setting it redraws the circles once they
        /// are realized.
        /// </summary>
        public int LevelStatus
        {
            get { return _sensitiveDataObject.BitWise; }
            set { _sensitiveDataObject.BitWise = value; }
        }

        const int _formWidth = 300;

        const int _formHeight = 50;

        #region Constructors

        public SensitiveDataLevelSelectionWT(Window parentForm, int bitwise)
        {
            TypeHint = Gdk.WindowTypeHint.Utility;

            // Centers on the parent when one is given, otherwise on the screen; the dialog is
            // modal and transient for that parent.
            if (parentForm != null)
            {
                WindowPosition = WindowPosition.CenterOnParent;
            }
            else
            {
                WindowPosition = WindowPosition.CenterAlways;
            }

            Modal = true;

            Decorated = false;
            Resizable = false;
            AllowGrow = false;


            TransientFor = parentForm;

            WidthRequest = _formWidth;

            HeightRequest = (_formHeight);

            // The mask is set right after construction so the circles' on/off states match it
            // before the dialog is shown.
            _sensitiveDataObject = new SensitiveDataMultiSelection(40);
            _sensitiveDataObject.BitWise = bitwise;
        
            this.Title = string.Empty;

            this.BorderWidth = 0;

            var fixedContainer = new Fixed();
                        
            // White background sized to the form; the vbox placed at 0,0 holds the circles and the
            // OK button.
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedContainer, _formWidth, _formHeight, new Gdk.Color(255, 255, 255), true);

            this.VBox.PackStart(fixedContainer, true, true, 0);

            VBox vbox = new VBox();

            vbox.WidthRequest = _formWidth;

            vbox.HeightRequest = _formHeight;

            fixedContainer.Put(vbox, 0, 0);

            HBox buttonsHBox = new HBox();
                        
            XDctrButtonWT buttonOk = new XDctrButtonWT();

            buttonOk.Text = string.Empty;

            buttonOk.Image = new Gdk.Pixbuf(Constant.PathImageControls + "ok.png", 35, 35);

            buttonOk.WidthRequest = 40;

            buttonOk.HeightRequest = 40;

            buttonOk.Clicked += ButtonOK_Clicked;

            buttonsHBox.PackStart(_sensitiveDataObject, false, false, 5);

            buttonsHBox.PackEnd(buttonOk, false, false, 5);

            vbox.Add(buttonsHBox);

            this.ShowAll();
        }

        #endregion

        #region Events

        public void ButtonOK_Clicked(XDctrButtonWT button)
        {
            // Closes by destroying the dialog; the chosen mask stays readable through LevelStatus.
            base.Destroy();
        }

        #endregion
    }
}
