/*
 * Builds a modal, undecorated dialog where the user picks a function from a localized, sorted
 * list, optionally enters a parameter and a hashed numeric password, captures a key combination,
 * and adds the result as a KeyboardShortcutBE to the dictionary the caller passed in. The
 * constructor loads and sorts the functions, builds the widgets, wires the handlers and fills the
 * combo box, in that order. Choosing a function puts the Clone() of the matching entry into
 * tempFunc, and the password, key-capture and insert handlers then work on that object. Insert
 * requires a captured key that is not already in the dictionary before it saves and closes.
 */
using System;
using System.Linq;
using Gtk;
using System.Collections.Generic;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace XRest
{
	/// <summary>
	/// Window holding the add-shortcut form; its only output is the entry it adds to commandList,
	/// and cancel or close leaves that dictionary untouched.
	/// </summary>
	public class AddKeyboardShortcutUI : Window
	{
		/// <summary>
		/// Both sizes go through ViewUtils scaling, and the same values size the window, the skin
		/// background and the main VBox so the three line up.
		/// </summary>
		int windowWidth = ViewUtils.scale(375);
		int windowHeight = ViewUtils.scaleHeight(275);

		/// <summary>
		/// Entries from the XML file plus those appended by MefUtils, sorted by the text column for
		/// the client's country; the combo box lists them in this same order.
		/// </summary>
		List<XmlComboBoxBE> functionList;

		/// <summary>
		/// Result of Clone() on the entry picked in the combo box, null until a function is chosen;
		/// the insert, password and key-selection handlers check it before use.
		/// </summary>
		XmlComboBoxBE tempFunc;

		private VBox mainVBox;
		private Table table2;
		private Button btnFunctionKeySelection;
		private ComboBox cmbFunctions;
		private HBox hbox1;
		private Entry txtPassword;
		private XDctrButtonWT btnInsertPassword;
		private Label label3;
		private Label lblFunction;
		private Label lblKey;
		private Label lblParameter;
		private EntryXD txtParameter;
		private HBox hbox2;
		private Fixed fixed1;
		private XDctrButtonWT btnInsert;
		private XDctrButtonWT btnCancel;

		/// <summary>
		/// The order matters: MyBuild must create the widgets before Initialize attaches handlers
		/// to them and fills cmbFunctions from the already sorted functionList.
		/// </summary>
		public AddKeyboardShortcutUI(Window parent, ref Dictionary<string, KeyboardShortcutBE> dtList): 
			base(WindowType.Toplevel)
		{
			functionList = XmlComboBoxBO.GetInstance().LoadXml("POS_COMBO_BOX_FUNCTION_BUTTON.xml");
			XRest.Util.MefUtils.AppendMefFunctionsToList(functionList);

			// Sorts by the same column that Initialize shows and HandleFunctionChanged matches,
			// ignoring case, so "abrir" sorts before "Fechar" in the list the user sees.
			switch (SolroMex.ClientCountryCode)
			{
				case 55: // Brasil
				case 244: // Angola
				case 351: // Portugal
					functionList.Sort((x, y) => string.Compare(x.Content, y.Content, StringComparison.InvariantCultureIgnoreCase));
					break;
				case 34: // spain
					functionList.Sort((x, y) => string.Compare(x.ContentES, y.ContentES, StringComparison.InvariantCultureIgnoreCase));
					break;
				default:
					functionList.Sort((x, y) => string.Compare(x.ContentEN, y.ContentEN, StringComparison.InvariantCultureIgnoreCase));
					break;
			}


			MyBuild();

			// Undecorated, always centered, modal and transient for parent, so input goes to this
			// dialog until it is destroyed.
			this.Decorated = false;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			TransientFor = parent;
			this.Modal = true;
			commandList = dtList;

			Initialize();
			ShowAll();
		}

		/// <summary>
		/// Lays out a 4-row, 2-column table with labels in column 0 and inputs in column 1: row 0
		/// function combo, row 1 parameter, row 2 password entry with its button, row 3 key-capture
		/// button; the button row sits below the table.
		/// </summary>
		private void MyBuild()
		{
			this.Name = "XRest.AddKeyboardShortcutDG";
			this.Title = "Adicionar novo atalho";
			this.WidthRequest = windowWidth;
			this.HeightRequest = windowHeight;

			// The Fixed is the window's only child and carries the skin background; the VBox is
			// placed at 0,0 on top of it.
			Fixed background = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(background, windowWidth, windowHeight);
			this.Add(background);

			mainVBox = new VBox(false, 6);
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(10);
			mainVBox.SetSizeRequest(windowWidth, windowHeight);
			background.Put(mainVBox, 0, 0);

			table2 = new Table(4, 2, false);
			table2.Name = "table2";
			table2.RowSpacing = 6;
			table2.ColumnSpacing = 6;
			table2.BorderWidth = 5;
			mainVBox.Add(table2);

			btnFunctionKeySelection = new Button();
			btnFunctionKeySelection.HeightRequest = 40;
			btnFunctionKeySelection.CanFocus = true;
			btnFunctionKeySelection.Name = "btnFunctionKeySelection";
			btnFunctionKeySelection.UseUnderline = true;
			btnFunctionKeySelection.Label = "Clique para selecionar tecla";
			table2.Add(btnFunctionKeySelection);
			Table.TableChild keySelectionChild = (Table.TableChild)table2[btnFunctionKeySelection];
			keySelectionChild.TopAttach = 3;
			keySelectionChild.BottomAttach = 4;
			keySelectionChild.LeftAttach = 1;
			keySelectionChild.RightAttach = 2;
			keySelectionChild.XOptions = AttachOptions.Fill;
			keySelectionChild.YOptions = AttachOptions.Fill;

			cmbFunctions = ComboBox.NewText();
			cmbFunctions.WidthRequest = 200;
			cmbFunctions.HeightRequest = 40;
			cmbFunctions.Name = "cmbFunctions";
			table2.Add(cmbFunctions);
			Table.TableChild functionsChild = (Table.TableChild)table2[cmbFunctions];
			functionsChild.LeftAttach = 1;
			functionsChild.RightAttach = 2;
			functionsChild.XOptions = AttachOptions.Fill;
			functionsChild.YOptions = AttachOptions.Fill;

			hbox1 = new HBox();
			hbox1.Name = "hbox1";
			hbox1.Spacing = 6;

			// Display only: it stays insensitive and shows asterisks once a password exists, while
			// the hash itself is held in tempFunc.
			txtPassword = new Entry();
			txtPassword.HeightRequest = 40;
			txtPassword.Sensitive = false;
			txtPassword.CanFocus = true;
			txtPassword.Name = "txtPassword";
			txtPassword.IsEditable = true;
			txtPassword.InvisibleChar = '●';
			hbox1.Add(txtPassword);
			((Box.BoxChild)hbox1[txtPassword]).Position = 0;

			btnInsertPassword = new XDctrButtonWT();
			btnInsertPassword.HeightRequest = 40;
			btnInsertPassword.CanFocus = true;
			btnInsertPassword.Name = "btnInsertPassword";
			btnInsertPassword.Text = "Inserir password";
			hbox1.Add(btnInsertPassword);
			Box.BoxChild insertPasswordChild = (Box.BoxChild)hbox1[btnInsertPassword];
			insertPasswordChild.Position = 1;
			insertPasswordChild.Expand = false;
			insertPasswordChild.Fill = false;

			table2.Add(hbox1);
			Table.TableChild passwordBoxChild = (Table.TableChild)table2[hbox1];
			passwordBoxChild.TopAttach = 2;
			passwordBoxChild.BottomAttach = 3;
			passwordBoxChild.LeftAttach = 1;
			passwordBoxChild.RightAttach = 2;
			passwordBoxChild.XOptions = AttachOptions.Fill;
			passwordBoxChild.YOptions = AttachOptions.Fill;

			label3 = new Label();
			label3.Name = "label3";
			label3.Xalign = 0f;
			label3.LabelProp = "Password";
			table2.Add(label3);
			Table.TableChild passwordLabelChild = (Table.TableChild)table2[label3];
			passwordLabelChild.TopAttach = 2;
			passwordLabelChild.BottomAttach = 3;
			passwordLabelChild.XOptions = AttachOptions.Fill;
			passwordLabelChild.YOptions = AttachOptions.Fill;

			lblFunction = new Label();
			lblFunction.Name = "lblFunction";
			lblFunction.Xalign = 0f;
			lblFunction.LabelProp = "Função";
			table2.Add(lblFunction);
			Table.TableChild functionLabelChild = (Table.TableChild)table2[lblFunction];
			functionLabelChild.XOptions = AttachOptions.Fill;
			functionLabelChild.YOptions = AttachOptions.Fill;

			lblKey = new Label();
			lblKey.Name = "lblKey";
			lblKey.Xalign = 0f;
			lblKey.LabelProp = "Tecla";
			table2.Add(lblKey);
			Table.TableChild keyLabelChild = (Table.TableChild)table2[lblKey];
			keyLabelChild.TopAttach = 3;
			keyLabelChild.BottomAttach = 4;
			keyLabelChild.XOptions = AttachOptions.Fill;
			keyLabelChild.YOptions = AttachOptions.Fill;

			lblParameter = new Label();
			lblParameter.Name = "lblParameter";
			lblParameter.Xalign = 0f;
			lblParameter.LabelProp = "Parâmetro";
			table2.Add(lblParameter);
			Table.TableChild parameterLabelChild = (Table.TableChild)table2[lblParameter];
			parameterLabelChild.TopAttach = 1;
			parameterLabelChild.BottomAttach = 2;
			parameterLabelChild.XOptions = AttachOptions.Fill;
			parameterLabelChild.YOptions = AttachOptions.Fill;

			txtParameter = new EntryXD();
			table2.Add(txtParameter);
			Table.TableChild parameterChild = (Table.TableChild)table2[txtParameter];
			parameterChild.TopAttach = 1;
			parameterChild.BottomAttach = 2;
			parameterChild.LeftAttach = 1;
			parameterChild.RightAttach = 2;
			parameterChild.XOptions = AttachOptions.Fill;
			parameterChild.YOptions = AttachOptions.Fill;

			Box.BoxChild tableChild = (Box.BoxChild)mainVBox[table2];
			tableChild.Position = 0;
			tableChild.Expand = false;
			tableChild.Fill = false;

			hbox2 = new HBox();
			hbox2.Name = "hbox2";
			hbox2.Spacing = 6;

			// Empty Fixed added with the default expand and fill, so it takes the spare width and
			// pushes Insert and Cancel, which do not expand, to the right.
			fixed1 = new Fixed();
			fixed1.Name = "fixed1";
			fixed1.HasWindow = false;
			hbox2.Add(fixed1);
			((Box.BoxChild)hbox2[fixed1]).Position = 0;

			btnInsert = new XDctrButtonWT(ButtonType.Insert);
			btnInsert.CanFocus = true;
			btnInsert.Name = "btnInsert";
			hbox2.Add(btnInsert);
			Box.BoxChild insertChild = (Box.BoxChild)hbox2[btnInsert];
			insertChild.Position = 1;
			insertChild.Expand = false;
			insertChild.Fill = false;

			btnCancel = new XDctrButtonWT(ButtonType.Cancel);
			btnCancel.WidthRequest = 120;
			btnCancel.HeightRequest = 50;
			btnCancel.CanFocus = true;
			btnCancel.Name = "btnCancel";
			hbox2.Add(btnCancel);
			Box.BoxChild cancelChild = (Box.BoxChild)hbox2[btnCancel];
			cancelChild.Position = 2;
			cancelChild.Expand = false;
			cancelChild.Fill = false;

			mainVBox.Add(hbox2);
			Box.BoxChild buttonsChild = (Box.BoxChild)mainVBox[hbox2];
			buttonsChild.Position = 1;
			buttonsChild.Expand = false;
			buttonsChild.Fill = false;

			// Only the four labels get the paragraph font; entries and buttons keep their own
			// styling.
			SkinUtilsUI.Font.SetLabelsFont(new Label[] { lblFunction, lblKey, lblParameter, label3 }, false, SkinUtilsUI.Font.FontSize.Paragraph2, false);
		}

		/// <summary>
		/// Fills cmbFunctions using the same country code groups and column as the constructor's
		/// sort, so the combo items appear in functionList order.
		/// </summary>
		public void Initialize()
		{
			InitializeUI();

			if (SolroMex.ClientCountryCode == 351 || SolroMex.ClientCountryCode == 55 || SolroMex.ClientCountryCode == 244)
			{
				foreach (XmlComboBoxBE function in functionList)
				{
					cmbFunctions.AppendText(function.Content);
				}
			}
			else if (SolroMex.ClientCountryCode == 34)
			{
				foreach (XmlComboBoxBE function in functionList)
				{
					cmbFunctions.AppendText(function.ContentES);
				}
			}
			else
			{
				foreach (XmlComboBoxBE function in functionList)
				{
					cmbFunctions.AppendText(function.ContentEN);
				}
			}
		}

		/// <summary>
		/// Attaches handlers and replaces the placeholder texts set in MyBuild with translated
		/// ones.
		/// </summary>
		public void InitializeUI()
		{
			Behavoir();
			LanguageSet();
			txtParameter.FontSize = 20;
		}

		/// <summary>
		/// Called once from the constructor; a second call would attach every handler again and
		/// each event would then run twice.
		/// </summary>
		public void Behavoir()
		{
			this.DeleteEvent += HandleDeleteEvent;
			btnCancel.Clicked += BtnCancelClicked;
			btnInsert.Clicked += BtnInsertShortcut;
			btnFunctionKeySelection.Clicked += SetFunctionKeySelectionHandler;
			this.KeyPressEvent += HandleKeyPressEvent;
			cmbFunctions.Changed += HandleFunctionChanged;
			btnInsertPassword.Clicked += BtnInserPasswordClickHandler;
		}

		private void LanguageSet()
		{
			this.Title = Language.Translate(12245);
			lblFunction.LabelProp = Language.Translate(2109);
			lblParameter.LabelProp = Language.Translate(2115);
			lblKey.LabelProp = Language.Translate(10532);
			btnInsertPassword.Text = Language.Translate(12243);
			btnInsert.Text = Language.Translate(2015);
			btnCancel.Text = Language.Translate(2112);
			btnFunctionKeySelection.Label = Language.Translate(12244);
		}

		/// <summary>
		/// Checks in order: a function is chosen, a key has been captured, and that key is not yet
		/// in commandList; only then is the entry saved and the window destroyed. Each failed check
		/// shows a message and leaves the dialog open.
		/// </summary>
		protected void BtnInsertShortcut(object sender)
		{
			if (tempFunc != null)
			{
				if (String.IsNullOrEmpty(tempFunc.KeyBoardCommand)) {
					MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(12247));
					return;
				}

				// commandList is keyed by the key string, and Dictionary.Add throws on an existing
				// key, so this check keeps SaveConfiguration from failing on a duplicate.
				if (commandList.ContainsKey(tempFunc.KeyBoardCommand)) {
					MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14427));
					return;
				}

				SaveConfiguration();

				Destroy();
			}
			else
			{
				MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(12246));
			}
		}

		/// <summary>
		/// CommandName always takes the Content column, whatever language column the combo box
		/// showed; the password is the hash set by the password handler or the one the entry
		/// already carried.
		/// </summary>
		private void SaveConfiguration()
		{
			KeyboardShortcutBE configuration = new KeyboardShortcutBE();
			configuration.CommandName = tempFunc.Content;
			configuration.Parameters = txtParameter.Text;
			configuration.Keys = tempFunc.KeyBoardCommand;
			configuration.Password = tempFunc.KeyboardShortcutPassword;
			// The shortcut goes into the caller's dictionary, keyed by the chosen key combination.
			// The caller sees it because the dictionary is shared, not copied.
			commandList.Add(tempFunc.KeyBoardCommand, configuration);

		}

		/// <summary>
		/// Opens the numeric keypad and, when OK is pressed, stores a hash of the entered number in
		/// tempFunc; the plain number itself is not kept.
		/// </summary>
		protected void BtnInserPasswordClickHandler(object sender)
		{

			if (tempFunc != null)
			{
				var pw = GTKViewUtils.OpenNumericKeyboard(Language.Translate(66), this);
				pw.OnOKClickedEvent += (double Value) =>
				{
					// Casting to decimal before ToString makes large values hash as plain digits,
					// for example 1e15 becomes "1000000000000000" rather than the double form
					// "1E+15".
					var password = Hash.GetHash(((decimal)Value).ToString());
					this.tempFunc.KeyboardShortcutPassword = password;
                    txtPassword.Text = "*****";
                };
			}
			else
			{
				MessageDG.ShowError (this, Constant.ApplicationName, Language.Translate(12246));
			}
		}

		/// <summary>
		/// Enables the parameter entry only for functions whose shown text contains "_N" or
		/// "SCRIPT" or appears in ParameterExceptionList, then looks up the matching entry and puts
		/// its Clone() into tempFunc.
		/// </summary>
		protected void HandleFunctionChanged(object sender, EventArgs e)
		{
			if (cmbFunctions.ActiveText.Contains("_N") || CommandReceiver.ParameterExceptionList.Any(x=> x == cmbFunctions.ActiveText) || cmbFunctions.ActiveText.Contains("SCRIPT"))
			{
				txtParameter.Sensitive = true;
			}
			else
			{
				txtParameter.Sensitive = false;
			}

			switch (SolroMex.ClientCountryCode) {
				case 55:
				case 244:
				case 351:
					// Matching uses the same column the combo box shows; if several entries have
					// that exact text, Last takes the one sorted last.
					tempFunc = functionList.Where(o => o.Content.Equals(cmbFunctions.ActiveText)).Last().Clone();
					break;
				case 34: // spain
					tempFunc = functionList.Where(o => o.ContentES.Equals(cmbFunctions.ActiveText)).Last().Clone();
					break;
				default:
					tempFunc = functionList.Where(o => o.ContentEN.Equals(cmbFunctions.ActiveText)).Last().Clone();
					break;
			}

			// An entry that already carries a key and needs no parameter shows its preset key text
			// and, if it has a password, asterisks; any other choice clears both fields.
			if (!string.IsNullOrEmpty(tempFunc.KeyBoardCommand) && !tempFunc.Content.Contains("_N") && !CommandReceiver.ParameterExceptionList.Any(x => x == cmbFunctions.ActiveText))
			{
				txtPassword.Text = string.IsNullOrEmpty(tempFunc.KeyboardShortcutPassword)?"":"****";
				txtParameter.Text = tempFunc.KeyBoardCommandString;
			} else {
				txtParameter.Text = "";
				txtPassword.Text = "";
			}

		}

		/// <summary>
		/// Key capture acts only while btnFunctionKeySelection is insensitive, which
		/// SetFunctionKeySelectionHandler sets only when tempFunc is not null.
		/// </summary>
		protected void HandleKeyPressEvent (object o, KeyPressEventArgs args) 
		{
			if (!btnFunctionKeySelection.Sensitive)
			{
				// A press of a modifier key alone is ignored, so capture waits for the real key
				// and then records the held modifiers from GetKeyModifyers followed by the key
				// from GetCorrectKey.
				if (KeyboardMapper.KeyModifyersList.Any(x => args.Event.Key.ToString().Contains(x)))
				{
					return;
				}

				btnFunctionKeySelection.Label = (KeyboardMapper.GetKeyModifyers (args.Event.State).Length > 0 ?
												KeyboardMapper.GetKeyModifyers (args.Event.State) : "") +
												KeyboardMapper.GetCorrectKey (args.Event.Key, args.Event.HardwareKeycode);

				// This text becomes both the stored Keys value and the dictionary key checked for
				// duplicates on insert.
				tempFunc.KeyBoardCommand = btnFunctionKeySelection.Label;

				// Making the button sensitive again ends capture; later key presses are ignored
				// until the button is clicked again.
				btnFunctionKeySelection.Sensitive = true;
			}
		}

		/// <summary>
		/// Toggles capture mode, where an insensitive button means the dialog is waiting for a key
		/// press.
		/// </summary>
		protected void SetFunctionKeySelectionHandler(object sender, EventArgs e)
		{
			if (tempFunc != null)
			{
				if (btnFunctionKeySelection.Sensitive)
				{
					btnFunctionKeySelection.Sensitive = false;
				}
				else
				{
					btnFunctionKeySelection.Sensitive = true;
				}
			}
			else
			{
				MessageDG.ShowError (this, Constant.ApplicationName, Language.Translate(12246));
			}
		}

		/// <summary>
		/// Closes without saving, so commandList keeps whatever it held when the dialog opened.
		/// </summary>
		protected void BtnCancelClicked(object sender)
		{
			Destroy();
            Dispose();
		}

		protected void HandleDeleteEvent(object o, DeleteEventArgs args)
		{
			Destroy();
            Dispose();
		}
		#region PivateMembers
		/// <summary>
		/// The caller's dictionary, stored by the constructor; SaveConfiguration is the only method
		/// that writes to it, and BtnInsertShortcut reads it for the duplicate check.
		/// </summary>
		private Dictionary<string, KeyboardShortcutBE> commandList;
		#endregion
	}
}
