/*
 * A modal, undecorated Gtk window where the user gives a password to a function name and sees
 * existing assignments in a grid backed by FunctionPasswordProvider. The constructor builds the
 * allowed names, sorts them, and then builds and wires the widgets. The names come from the XML
 * combo-box file (translated), plus the main window's injected function names and API command
 * keys. Edit records the selected row in CurrentIndex and sets IsUpdate, and Add reads that state
 * to choose between updating that row and inserting a new one. Passwords are stored only as SHA1
 * hashes from Hash.GetHash, and closing reloads the function passwords in MainWindow before
 * destroying the window.
 */
using System;
using Gtk;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;
using System.Windows;
using static RalnoRa.Utils.Localization;

namespace XRest
{

    public class XConfigFunctionPasswordDG : Gtk.Window
    {

        Gtk.VBox vbox1;

        /// <summary>
        /// Fills the grid once through GetAll and then takes each Insert, Update and Delete, so
        /// grid and store are kept in step by hand in each handler.
        /// </summary>
        private FunctionPasswordProvider _controler = new FunctionPasswordProvider();
        Gtk.HBox hbox2;
        Gtk.HBox hbox3;
        Gtk.HBox hbox1;
        Gtk.HSeparator hseparator1;
        private DataGridList<FunctionPasswordsBE> functionGridList;
        private Entry PasswordEntry;
        private ComboBoxEntry FunctionComboBox;
        XDctrButtonWT AddButton;
        XDctrButtonWT DeleteButton;
        XDctrButtonWT ChangePassworButton;
        XDctrButtonWT ExitButton;
        XDctrButtonWT KeyboardButton;
        Fixed fixed1;
        private Gtk.Window _parentWin;
        /// <summary>
        /// Sorted list of accepted function names. The combo box is built from this same array, so
        /// an index here is also the combo item index, which the Edit handler relies on.
        /// </summary>
        private List<string> ListFunctions;
        /// <summary>
        /// Edit-mode state: IsUpdate and CurrentIndex are set together by Edit and reset together
        /// after a successful Add or a Delete.
        /// </summary>
        private bool IsUpdate;
        private int CurrentIndex = -1;


        public XConfigFunctionPasswordDG(Gtk.Window parentWin) : base(Gtk.WindowType.Toplevel)
        {
            this._parentWin = parentWin;
            ListFunctions = new List<string>();
            var posbilities = XmlComboBoxBO.GetInstance().LoadXml("POS_COMBO_BOX_FUNCTION_BUTTON.xml");
            ListFunctions = posbilities.Select(a => RalnoRa.Utils.Localization.TranslateFunction(a.Content)).ToList();

            // Injected functions add their GetFunctionName result and API functions add their
            // CommandKey, each only when the main window's dictionary is not null.
            if (ItemsSelectionWT.GetInstance().mainWindow.InjectedFunctions != null)
            {
                var Functions = ItemsSelectionWT.GetInstance().mainWindow.InjectedFunctions.Select(x => x.Value);
                ListFunctions.AddRange(Functions.Select(a => a.GetFunctionName()).ToList());
            }
            if(ItemsSelectionWT.GetInstance().mainWindow.InjectedAPIFunctions != null)
            {
                var Functions = ItemsSelectionWT.GetInstance().mainWindow.InjectedAPIFunctions.Select(x => x.Value);
                ListFunctions.AddRange(Functions.Select(a => a.CommandKey).ToList());
            }
            // Must run before MyBuild, because the combo box copies the list at creation and later
            // index lookups assume the same order.
            ListFunctions.Sort();

            this.Modal = true;
            this.TransientFor = _parentWin;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            // MyBuild later requests 480 by 445, so those are the sizes the window ends up asking
            // for.
            this.WidthRequest = 395;
            this.HeightRequest = 404;
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.MyBuild();
            // With no title bar, the Close button and the delete event are the ways out, and both
            // end in OnDelete.
            this.Decorated = false;

            LoadEvents();
        }

        private void MyBuild()
        {

            //==================
            //  Cria box
            //==================
            this.vbox1 = new Gtk.VBox();
            this.vbox1.Spacing = 6;
            this.vbox1.BorderWidth = ((uint)(3));

            // ======================
            // Cria lista de Grids
            // ======================
            this.hbox2 = new Gtk.HBox();
            this.hbox2.Spacing = 6;
            // Each column is one comma-joined string: translated header, then Function or
            // InvisiblePassword, then left and a width of 300 or 100.
            string[] orderBy = new string[] { Language.Translate(2109) + ",Function,left,300", Language.Translate(10477) + ",InvisiblePassword,left,100" };
            this.functionGridList = new DataGridList<FunctionPasswordsBE>(_controler.GetAll(), orderBy);
            this.functionGridList.WidthRequest = 400;
            this.functionGridList.HeightRequest = 300;
            this.hbox2.Add(this.functionGridList);
            Gtk.Box.BoxChild w22 = ((Gtk.Box.BoxChild)(this.hbox2[this.functionGridList]));
            w22.Position = 0;
            this.vbox1.Add(this.hbox2);
            Gtk.Box.BoxChild w23 = ((Gtk.Box.BoxChild)(this.vbox1[this.hbox2]));
            w23.Position = 0;
            w23.Expand = false;
            w23.Fill = false;
            // // =======================
            // // Cria textBox + Buttao
            // // =======================
            this.hbox3 = new Gtk.HBox();
            this.hbox3.Spacing = 6;

            this.FunctionComboBox = new Gtk.ComboBoxEntry(ListFunctions.ToArray());
            this.FunctionComboBox.WidthRequest = 185;
            this.hbox3.Add(this.FunctionComboBox);
            Gtk.Box.BoxChild w24 = ((Gtk.Box.BoxChild)(this.hbox3[this.FunctionComboBox]));
            w24.Position = 0;

            this.PasswordEntry = new Entry();
            // Hides typed characters in the password field.
            this.PasswordEntry.Visibility = false;
            this.PasswordEntry.WidthRequest = 165;
            this.hbox3.Add(this.PasswordEntry);
            Gtk.Box.BoxChild w25 = ((Gtk.Box.BoxChild)(this.hbox3[this.PasswordEntry]));
            w25.Position = 1;

            AddButton = new XDctrButtonWT(ButtonType.Add);
            AddButton.WidthRequest = 45;
            this.hbox3.Add(this.AddButton);
            Gtk.Box.BoxChild w26 = ((Gtk.Box.BoxChild)(this.hbox3[this.AddButton]));
            w26.Position = 2;
            w26.Expand = false;
            w26.Fill = false;

            this.vbox1.Add(this.hbox3);
            Gtk.Box.BoxChild w27 = ((Gtk.Box.BoxChild)(this.vbox1[this.hbox3]));
            w27.Position = 1;
            w27.Expand = false;
            w27.Fill = false;
            // =================
            // Cria hSeparator
            // =================
            this.hseparator1 = new Gtk.HSeparator();
            this.vbox1.Add(this.hseparator1);
            Gtk.Box.BoxChild w28 = ((Gtk.Box.BoxChild)(this.vbox1[this.hseparator1]));
            w28.Position = 2;
            w28.Expand = false;
            w28.Fill = false;
            // ===================
            // Cria Outros Botoes
            // ===================
            this.hbox1 = new Gtk.HBox();
            this.hbox1.Spacing = 6;

            this.KeyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            this.KeyboardButton.Clicked += OnKeyboardButtonClicked;
            this.hbox1.Add(this.KeyboardButton);
            Gtk.Box.BoxChild w31 = ((Gtk.Box.BoxChild)(this.hbox1[this.KeyboardButton]));
            w31.Position = 0;
            w31.Expand = false;
            w31.Fill = false;

            this.DeleteButton = new XDctrButtonWT(ButtonType.Delete);
            this.hbox1.Add(this.DeleteButton);
            Gtk.Box.BoxChild w29 = ((Gtk.Box.BoxChild)(this.hbox1[this.DeleteButton]));
            w29.Position = 1;
            w29.Expand = false;
            w29.Fill = false;

            this.ChangePassworButton = new XDctrButtonWT(ButtonType.Edit);
            this.hbox1.Add(this.ChangePassworButton);
            Gtk.Box.BoxChild w30 = ((Gtk.Box.BoxChild)(this.hbox1[this.ChangePassworButton]));
            w30.Position = 2;
            w30.Expand = false;
            w30.Fill = false;

            // Added with the default box packing, this spacer takes the spare width and pushes the
            // Close button to the far end of the row.
            this.fixed1 = new Fixed();
            this.fixed1.HasWindow = false;
            this.hbox1.Add(this.fixed1);
            Gtk.Box.BoxChild w32 = ((Gtk.Box.BoxChild)(this.hbox1[this.fixed1]));
            w32.Position = 3;

            this.ExitButton = new XDctrButtonWT(ButtonType.Close);
            this.ExitButton.HeightRequest = 40;
            this.hbox1.Add(this.ExitButton);

            Gtk.Box.BoxChild w33 = ((Gtk.Box.BoxChild)(this.hbox1[this.ExitButton]));
            w33.Position = 4;
            w33.Expand = false;
            w33.Fill = false;

            this.vbox1.Add(this.hbox1);
            Gtk.Box.BoxChild w34 = ((Gtk.Box.BoxChild)(this.vbox1[this.hbox1]));
            w34.Position = 3;
            w34.Expand = false;
            w34.Fill = false;
            // The outer Fixed carries the skin background colour; the content box sits at its
            // origin, and the border width of 15 set below gives the margin.
            Fixed aux = new Fixed();
            aux.WidthRequest = 480;
            aux.HeightRequest = 445;
            this.WidthRequest = 480;
            this.HeightRequest = 445;

            SkinUtilsUI.Background.SetFixedBackgroundColor(aux, 480, 445);
            aux.Put(this.vbox1, 0 , 0);
            this.vbox1.BorderWidth = 15;
            this.Add(aux);
            this.Show();
        }

        protected  void OnKeyboardButtonClicked(XDctrButtonWT button)
        {
            // The on-screen keyboard gets the password entry by reference so its keys go into that
            // field.
            new KeyboardWT(this, ref PasswordEntry, false, true);
        }

        private void LoadEvents()
        {
            this.DeleteEvent += new DeleteEventHandler(this.OnDelete);
            ExitButton.Clicked += OnExitButtonClicked;
            AddButton.Clicked += OnAddButtonClicked;
            ChangePassworButton.Clicked += OnCHangePasswordButtonClicked;
            DeleteButton.Clicked += OnDeleteButtonClicked;
        }

        /// <summary>
        /// SelectedRow of -1 means no selection, so nothing happens then. The row is deleted from
        /// the store before the grid, and edit mode is cleared so a later Add cannot update a row
        /// index that no longer exists.
        /// </summary>
        protected  void OnDeleteButtonClicked(object sender)
        {
            if (functionGridList.SelectedRow > -1)
            {
                _controler.Delete(functionGridList.GetSelectedDocument());
                functionGridList.RemoveDocument(functionGridList.GetSelectedDocument());
                functionGridList.ReConnectData();
                IsUpdate = false;
                CurrentIndex = -1;
            }
        }

        protected void OnCHangePasswordButtonClicked(object sender)
        {
            if (functionGridList.SelectedRow > -1)
            {
                // If the stored function name is not in ListFunctions, IndexOf gives -1 and the
                // combo box shows no selection. The password field is left as it is.
                FunctionComboBox.Active = ListFunctions.IndexOf(functionGridList.GetSelectedDocument().Function);
                CurrentIndex = functionGridList.SelectedRow;
                IsUpdate = true;
            }
        }

        protected void OnAddButtonClicked(object sender)
        {
            try
            {
                // Only names typed or picked exactly as they appear in the list are accepted;
                // anything else shows message 5064.
                if (!ListFunctions.Contains(FunctionComboBox.ActiveText))
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(5064));
                    return;
                }



                // Counts as an edit only when the combo box still shows the function of the
                // recorded row. Example: Edit on row 2 with function A, then the user picks B:
                // editing is false and the entry is treated as a new B, so if B already exists,
                // message 5065 appears.
                bool editing = IsUpdate && CurrentIndex != -1 && functionGridList.DocumentList[CurrentIndex].Function.Equals(FunctionComboBox.ActiveText);
                if (functionGridList.DocumentList.Any(a => a.Function.Equals(FunctionComboBox.ActiveText)) && !editing)
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(5065));
                    return;
                }
                // A password of only spaces is rejected, but the hash below is taken from the
                // untrimmed text.
                if (PasswordEntry.Text.Trim().Length == 0)
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(5066));
                    return;
                }

                if (editing)
                {
                    // The new hash is written into the grid's own document, which is then passed
                    // to Update.
                    functionGridList.DocumentList[CurrentIndex].Password = Hash.GetHash(PasswordEntry.Text, Hash.HashType.SHA1, null);
                    this.Focus = PasswordEntry;
                    SaveFunctionPassword(functionGridList.DocumentList[CurrentIndex], true);
                }
                else
                {
                    var Function = new FunctionPasswordsBE();

                    Function.Function = FunctionComboBox.ActiveText;
                    Function.Password = Hash.GetHash(PasswordEntry.Text, Hash.HashType.SHA1, null);
                    // The grid gets the new row before the provider inserts it.
                    functionGridList.AddDocument(Function);
                    SaveFunctionPassword(Function, false);
                }

                MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(10473));
                IsUpdate = false;
                CurrentIndex = -1;
                ClearForm();

            }
            catch (Exception ex)
            {
                // Failures are only logged and printed. No message is shown, and the edit state
                // and form fields stay as they were.
                Log.Write(ex);
                Console.WriteLine(ex);
            }
        }

        protected void OnExitButtonClicked(object sender)
        {
            // Close uses the same path as a window delete event.
            OnDelete(null, null);
        }

        protected void OnDelete(object o, Gtk.DeleteEventArgs args)
        {
            // Reloads the main window's function passwords before this window goes away, so
            // changes made here are picked up.
            MainWindow.LoadXConfigFunctionPasswords();

            this.Destroy();
            this.Dispose();
        }
        private void ClearForm()
        {
            FunctionComboBox.Active = -1;
            PasswordEntry.Text = "";
        }
        /// <summary>
        /// isUpdate selects Update for an edited row and Insert for a new one.
        /// </summary>
        private void SaveFunctionPassword(FunctionPasswordsBE function, bool isUpdate)
        {
            if (isUpdate)
            {
                _controler.Update(function);
            }
            else
            {
                _controler.Insert(function);
            }
        }
    }
}
