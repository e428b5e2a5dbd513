/*
 * Form for editing the keyboard layout of a scale section. It covers column and row counts, the
 * initial key, the number of levels and the key orientation. Combos and radio buttons are built
 * first and then loaded from the Section. The keyboard config button writes the form back into the
 * same Section object before opening MaximaConfigKeyboardUI on it. Combo indexes map to stored
 * values by an offset of one for the counts and directly for the initial key.
 */
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRaConstants = RalnoRa.Utils.Constant;

namespace XRest
{
	/// <summary>
	/// Maxima keyboard option config user interface.
	/// </summary>
	public class MaximaKeyboardOptionConfigUI : CommonFormUI
	{
		/// <summary>
		/// The section.
		/// </summary>
		public ScaleSection Section;

		ComboBox comboNumberColumns,
		comboNumberRows,
		comboInitialKey,
		comboNumberLevels;

		RadioButton radioHorizontal,
		radioHorizontalInverted,
		radioVertical,
		radioVerticalInverted;

		XDctrButtonWT
		buttonKeyboardConfig;

		/// <summary>
		/// Gets a value indicating whether the user canceld.
		/// </summary>
		/// <value>
		/// true if user canceled; otherwise, false.
		/// </value>
		public bool
		UserCanceled = true;

		/// <summary>
		/// Initializes a new instance of the <see cref="XRest.MaximaKeyboardOptionConfigUI"/> class.
		/// </summary>
		/// <param name='parent'>
		/// Parent.
		/// </param>
		public MaximaKeyboardOptionConfigUI(Gtk.Window parent, ScaleSection section) :
		base(parent, 420, 550, "XRest.MaximaConfigSectionUI", Language.Translate(41254)) {
			Section = section;
			
			
			this.Initialize(CommonFormUI.FormType.ExitOnlyForm, false);

			// SetValuesToForm sets the controls that FormBuild creates, so the calls must stay in
			// this order.
			FormBuild();
			SetValuesToForm();
			
		}

		public void FormBuild() {


			HBox container = new HBox();
			Label l1 = GetNewLabel(Language.Translate(41255), 150,0,true, SkinUtilsUI.Font.FontSize.Paragraph1);
			container.PackStart(l1, false, false, 6);

			comboNumberColumns = GetNewCombo(120);
			// Index i-1 holds the text i, so index 0 is 1 column and index 19 is 20 columns.
			// SetValuesToSection and SetValuesToForm rely on this offset.
			for (int i = 1; i <= 20; i++) {
				comboNumberColumns.AppendText(i.ToString());
			}
			container.PackStart(comboNumberColumns, false, false, 6);
			Content.PackStart(container, false, false, 6);

			container = new HBox();
			l1 = GetNewLabel(Language.Translate(41257), 150,0,true, SkinUtilsUI.Font.FontSize.Paragraph1);
			container.PackStart(l1, false, false, 6);
			comboNumberRows = GetNewCombo(120);

			for (int i = 1; i <= 20; i++) {
				comboNumberRows.AppendText(i.ToString());
			}
			container.PackStart(comboNumberRows, false, false, 6);
			Content.PackStart(container, false, false, 6);
			
			



			container = new HBox();
			l1 = GetNewLabel(Language.Translate(41258), 150,0,true, SkinUtilsUI.Font.FontSize.Paragraph1);
			container.PackStart(l1, false, false, 6);
			comboInitialKey = GetNewCombo(120);
			// Here the index equals the value shown, index 0 is "0" and index 1 is "1", so no
			// offset is applied.
			comboInitialKey.AppendText("0");
			comboInitialKey.AppendText("1");
			container.PackStart(comboInitialKey, false, false, 6);
			Content.PackStart(container, false, false, 6);

			container = new HBox();
			l1 = GetNewLabel(Language.Translate(41259), 150,0,true, SkinUtilsUI.Font.FontSize.Paragraph1);
			container.PackStart(l1, false, false, 6);
			// The levels combo lists "1" and "2" at indexes 0 and 1, so levels use the same
			// plus-one offset as columns and rows.
			comboNumberLevels = GetNewCombo(120);
			comboNumberLevels.AppendText("1");
			comboNumberLevels.AppendText("2");
			container.PackStart(comboNumberLevels, false, false, 6);
			Content.PackStart(container, false, false, 6);

			var container2 = new VBox();
			
			l1 = GetNewLabel(Language.Translate(41260), -1,0.5f,true, SkinUtilsUI.Font.FontSize.Paragraph1);
			container2.PackStart(l1, false, false, 6);
			
			radioHorizontal = GetNewRadioButton(Language.Translate(41261), -1);
			container2.PackStart(
				radioHorizontal, false, false, 6);
			
			// The other radios join radioHorizontal's group, so only one orientation can be active
			// at a time.
			radioHorizontalInverted = 
				GetNewRadioButton(Language.Translate(41262), -1, true, false, radioHorizontal.Group);
			container2.PackStart(
				radioHorizontalInverted, false, false, 6);
			
			radioVertical = GetNewRadioButton(Language.Translate(41263), -1, true, false, radioHorizontal.Group);
			container2.PackStart(
				radioVertical, false, false, 6);
			
			radioVerticalInverted = GetNewRadioButton(Language.Translate(41264), -1, true, false, radioHorizontal.Group);
			container2.PackStart(
				radioVerticalInverted, false, false, 6);


			Content.PackStart(container2, false, false, 6);
			

			buttonKeyboardConfig = GetNewButton(Language.Translate(41265));
			Content.PackStart(buttonKeyboardConfig, false, false, 6);

			// The form values are copied into Section before MaximaConfigKeyboardUI is opened, so
			// the keyboard editor receives the current layout even if the form is never otherwise
			// saved.
			buttonKeyboardConfig.Clicked += (a) => {
		

				SetValuesToSection();
				var maximaKeyConfig = new MaximaConfigKeyboardUI(this, Section);
				maximaKeyConfig.ShowAll();
			};

		}

		public void SetValuesToSection()
		{
			// Each count is the combo index plus one; for example index 4 stores 5 columns. A
			// combo with no selection has Active -1, which stores 0.
			Section.ScaleKeyboardNumColumns = comboNumberColumns.Active + 1;
			Section.ScaleKeyboardNumRows = comboNumberRows.Active + 1;
			Section.ScaleKeyboardInitialKey = comboInitialKey.Active;
			Section.ScaleKeyboardKeyLevels = comboNumberLevels.Active + 1;

			// The branches test the three non-default radios in turn. If none is active,
			// Horizontal is stored, the same default SetValuesToForm uses.
			if (radioHorizontalInverted.Active) {
				
				Section.ScaleKeyboardKeyOrientation = KeyOrientation.HorizontalBottomToTop;
				
			} else if (radioVertical.Active) {
				
				Section.ScaleKeyboardKeyOrientation = KeyOrientation.Vertical;
				
			} else if (radioVerticalInverted.Active) {
		
				Section.ScaleKeyboardKeyOrientation = KeyOrientation.VerticalBottomToTop;
				
			} else {
				
				Section.ScaleKeyboardKeyOrientation = KeyOrientation.Horizontal;
				
			}
		}

		public void SetValuesToForm()
		{
			// This is the reverse mapping: a count of 5 selects index 4, and the initial key
			// selects its own index.
			comboNumberColumns.Active = Section.ScaleKeyboardNumColumns - 1;
			comboNumberRows.Active = Section.ScaleKeyboardNumRows - 1;
			comboInitialKey.Active = Section.ScaleKeyboardInitialKey;
			comboNumberLevels.Active = Section.ScaleKeyboardKeyLevels - 1;
			
			// Any orientation other than the three listed, including Horizontal, selects
			// radioHorizontal.
			if (Section.ScaleKeyboardKeyOrientation == KeyOrientation.HorizontalBottomToTop ) {
				radioHorizontalInverted.Active = true;
				
			} else if (Section.ScaleKeyboardKeyOrientation == KeyOrientation.Vertical) {
				radioVertical.Active = true;
				
			} else if (Section.ScaleKeyboardKeyOrientation == KeyOrientation.VerticalBottomToTop) {
				radioVerticalInverted.Active = true;
				
			} else {
				radioHorizontal.Active = true;
			}
			

		}
	}
}
