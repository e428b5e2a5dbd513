/*
 * Copies a user-picked image into either the color or the icon style folder, chosen by typeUpload,
 * and adds it to a combo box owned by the calling page. The full constructor builds the widgets,
 * sets translated labels and marks IsOpen true. OK validates the extension and copies the file
 * unless the destination already exists. After copying, LoadComboBox adds the new entry and the
 * dialog closes; otherwise a translated error message is shown and the dialog stays open.
 */
using System;
using System.IO;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public partial class ImportImageDG : Gtk.Dialog
    {
        public UploadImage typeUpload;
        private Gtk.Table table1;
        private Gtk.HBox hbox1;
        private Gtk.FileChooserButton filechooserbuttonImage;
        private Gtk.Label label3;
        private Gtk.Label labelFile;
        private Gtk.Button buttonCancel;
        private Gtk.Button buttonOk;
        /// <summary>
        /// Tracks whether the dialog is showing: true after the full constructor, false once OK
        /// succeeds or Cancel is pressed.
        /// </summary>
        public bool IsOpen { get; set; }
        public CustomComboBoxCC comboBox = new CustomComboBoxCC();

        /// <summary>
        /// Builds no widgets, so it only gives an IsOpen of false.
        /// </summary>
        public ImportImageDG() {
            this.IsOpen = false;

        }

        public ImportImageDG(CustomComboBoxCC comboBoxFromPage, UploadImage typeUploadFromPage, String title, Gtk.Window parent, Gtk.DialogFlags flags, params object[] button_data) : base(title, parent, flags, button_data) {
            this.Build();
            this.IsOpen = true;
            comboBox = comboBoxFromPage;
            typeUpload = typeUploadFromPage;
            LoadLanguage();
        }

        private void LoadLanguage() {
            this.labelFile.Text = Language.Translate(2303);
            this.buttonOk.Label = Language.Translate(2211);
            this.buttonCancel.Label = Language.Translate(2212);
        }

        private void LoadComboBox(CustomComboBoxCC comboBox, UploadImage typeUpload, String fileName) {
            String directory = (typeUpload == UploadImage.Color) ? Constant.PathStyleImageColor : Constant.PathStyleImageIcon;
            // Drops the last four characters as a dot plus a three-letter extension, e.g.
            // "red.png" becomes "red", which is both the entry name and the base of the .png path.
            fileName = fileName.Substring(0, fileName.Length - 4);
            // Loads the copied file as a 35x35 thumbnail for the combo entry; null triggers the
            // error message instead.
            Gdk.Pixbuf pixbuf = GTKViewUtils.GeneratePixbuf(directory + fileName + ".png", 35, 35);
            if (pixbuf != null)
                comboBox.AddItem(pixbuf, fileName, comboBox.Count());
            else
                MessageDG.ShowError(Constant.ApplicationName, Language.Translate(2304));

            // Selects the new entry by its name.
            comboBox.SetPosition(fileName);
        }

        protected void OnButtonOkClicked(object sender, EventArgs e) {
            String msg = String.Empty;

            try {
                String sourceFile = this.filechooserbuttonImage.Filename;
                String sourceName = System.IO.Path.GetFileName(sourceFile);
                String destinationFile = String.Empty;

                if (Function.ValidateImageExtension(System.IO.Path.GetFileName(sourceFile))) {
                    if (typeUpload == UploadImage.Color) {
                        // The GetClearString form of the name is used for both the destination and
                        // the combo entry, so the two match.
                        destinationFile = Constant.PathStyleImageColor + sourceName.GetClearString();
                        // An existing file is never overwritten; the "already exists" message is
                        // set instead and the dialog stays open.
                        if (!File.Exists(destinationFile)) {
                            File.Copy(sourceFile, destinationFile);
                            this.LoadComboBox(this.comboBox, UploadImage.Color, sourceName.GetClearString());
                            this.IsOpen = false;
                            this.Destroy();
                        }
                        else msg = Language.Translate(2301);
                    }

                    if (typeUpload == UploadImage.Icon) {
                        destinationFile = Constant.PathStyleImageIcon + sourceName.GetClearString();
                        // Swaps the last four characters for ".png", e.g. "star.jpg" becomes
                        // "star.png". File.Copy copies bytes, so the content is not converted.
                        destinationFile = destinationFile.Substring(0, destinationFile.Length - 4) + ".png";

                        if (!File.Exists(destinationFile)) {
                            File.Copy(sourceFile, destinationFile);
                            this.LoadComboBox(this.comboBox, UploadImage.Icon, sourceName.GetClearString());
                            this.IsOpen = false;
                            this.Destroy();
                        }
                        else msg = Language.Translate(2301);
                    }

                }
                else msg = Language.Translate(2302);
            }
            catch (Exception ex) {
                throw ex;
            }

            // Shown only when the extension check or the existence check failed, after the try
            // block.
            if (!String.IsNullOrEmpty(msg)) MessageDG.ShowError(Language.Translate(2300), msg);
        }

        protected void OnButtonCancelClicked(object sender, EventArgs e) {
            this.Destroy();
            this.IsOpen = false;
        }

        protected void OnFilechooserbuttonImageSelectionChanged(object sender, EventArgs e) {
            if (this.filechooserbuttonImage != null)
                this.buttonOk.Sensitive = true;
            else
                this.buttonOk.Sensitive = false;
        }
    }
}
