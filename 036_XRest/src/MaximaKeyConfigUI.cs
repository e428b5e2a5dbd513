/*
 * Dialog for assigning one PLU key of a scale section. It shows the key number, its kind and its
 * current PLU and description, with three buttons. The Item button offers items whose group
 * belongs to the section, and the Employee button offers the global employee list. The Clear
 * button empties the key after a yes/no confirmation. Each path edits the MaximaPLUKey in place
 * and sets its Section to the section number, then destroys the dialog. Closing the picker without
 * a choice leaves the key unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRaConstants = RalnoRa.Utils.Constant;

namespace XRest
{
	public class MaximaKeyConfigUI : CommonFormUI {
		private MaximaPLUKey _currentKey;
		private ScaleSection _currentSection;

		//Window UI components
		private Label
		labelButtonNumber,
		labelKeyType,
		labelDescription;
		
		public MaximaKeyConfigUI(Window parent, ScaleSection section, MaximaPLUKey key)
			: base(parent, 400, 300, "XRest.MaximaConfigSendUI", Language.Translate(41265)) {
			_currentKey = key;
			_currentSection = section;
			
			// A null key is replaced by a new MaximaPLUKey, so the form and the handlers always
			// have an object to read and write.
			if (_currentKey == null)
				_currentKey = new MaximaPLUKey();
			
			Initialize(CommonFormUI.FormType.ExitOnlyForm, false);
			FormBuild();
			
		}

		public void FormBuild() {
			var description = string.Empty;
			labelButtonNumber = GetNewLabel(Language.Translate(13545) + ": " + _currentKey.Key, -1, 0.5f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			Content.PackStart(labelButtonNumber, false, false, 6);
			
			description = Language.Translate(42783) + ": ";
			
			// The kind label shows the "none" text when there is no PLU. Otherwise KeyType "1"
			// maps to the employee text (the same text as the Employee button), and any other
			// value maps to the item text.
			if (string.IsNullOrEmpty(_currentKey.Plu)) {
				description = description + "(" + Language.Translate(4109) + ")";
			} else if (_currentKey.KeyType == "1") {
				description += Language.Translate(10325);
			} else {
				description += Language.Translate(14043);
			}
			labelKeyType = GetNewLabel(description, -1, 0.5f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			Content.PackStart(labelKeyType, false, false, 6);
			
			description = string.Empty;
			// The third label reads "PLU - Description", just the PLU when there is no
			// description, and stays empty when no PLU is assigned.
			if (!string.IsNullOrEmpty(_currentKey.Plu)) {
				description = _currentKey.Plu;
				
				if (!string.IsNullOrEmpty(_currentKey.Description))
					description = description + " - " + _currentKey.Description;
			}
			labelDescription = GetNewLabel(description, -1, 0.5f, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			Content.PackStart(labelDescription, false, false, 6);
			
			var boxButtons = new HBox();

			XDctrButtonWT buttonItem = GetNewButton(Language.Translate(14043), -1, ButtonType.ButtonSkin);
			buttonItem.Clicked += ButtonItem_Clicked;
			buttonItem.HeightRequest =  ViewUtils.scaleHeight(40);
			XDctrButtonWT buttonEmployee = GetNewButton(Language.Translate(10325), -1, ButtonType.ButtonSkin);
			buttonEmployee.Clicked += ButtonEmployee_Clicked;
			XDctrButtonWT buttonClear = GetNewButton(Language.Translate(30351), -1, ButtonType.ButtonSkin);
			buttonClear.Clicked += ButtonClear_Clicked;

			boxButtons.PackStart (buttonItem, true, true, 6);
			boxButtons.PackStart (buttonEmployee, true, true, 6);
			boxButtons.PackStart (buttonClear, true, true, 6);

			
			Content.PackStart(boxButtons, false, false, 6);
			
			// The expanding empty Fixed takes the spare height, which keeps the labels and buttons
			// packed at the top.
			Content.PackStart(new Fixed(), true, true, 6);
		}

		void ButtonClear_Clicked (XDctrButtonWT button)
		{
			// A key with no PLU is already clear, so the handler returns without asking anything.
			if (string.IsNullOrEmpty (_currentKey.Plu))
				return;
			if(MessageDG.ShowQuestionYesNo(this, RalnoRa.Utils.Constant.ApplicationName, Language.Translate(42784)) == MessageDG.MessageResponse.Yes)
			{
				ClearKey();	
				Destroy();
			}
		}

		void ButtonItem_Clicked (XDctrButtonWT button)
		{
			// Without item groups on the section no item can match, so the user is warned and no
			// picker opens.
			if (_currentSection.ItemGroups == null || _currentSection.ItemGroups.Count <= 0) {
				MessageDG.ShowExclamation (this, RalnoRaConstants.ApplicationName, 
					Language.Translate (42785));
				return;
			}

			var scaleItemsList = new List<ItemBE> ();
			foreach (var groupId in _currentSection.ItemGroups) {
				// Keeps items whose GroupId equals one of the section's group keys and whose PLU
				// is positive, so items with PLU 0 never reach the picker.
				scaleItemsList.AddRange (GlobalVars.GlobalListItemBE.Where (o => o.GroupId == groupId.Key && o.PLU > 0).ToList ());
			}
			if (scaleItemsList.Count > 0) {
				var itemWindow = new QuickListSearchUI<ItemBE> (this, scaleItemsList, QuickSearchTypes.Items, 800, 600, null, null);
				var selectedItem = (ItemBE)itemWindow.GetSelectedItem();
			
				
				// Only a confirmed, non-null selection changes the key. Cancelling leaves both the
				// key and the dialog as they were.
				if (!itemWindow.Canceled && selectedItem != null) {
					AssignToKey(selectedItem);
					Destroy();
				}
			} else {
				MessageDG.ShowExclamation(this, RalnoRaConstants.ApplicationName,
					Language.Translate(42786));
			}
		}

		void ButtonEmployee_Clicked (XDctrButtonWT button)
		{
			var employeeWindow = new
				QuickListSearchUI<UserBE> (this, GlobalVars.GlobalListEmployee, QuickSearchTypes.Users, 800, 600, null, null);
			
			var selectedItem = (UserBE)employeeWindow.GetSelectedItem();
			// This path has no Canceled check; a null selection alone leaves the key unchanged.
			if (selectedItem != null) {
				AssignToKey(selectedItem);
				Destroy();
			}
		}

		/// <summary>
		/// A cleared key gets KeyType "0", the same value as an item key, and keeps the section
		/// number.
		/// </summary>
		private void ClearKey()
		{
			_currentKey.Plu = string.Empty;
			_currentKey.Description = string.Empty;
			_currentKey.KeyType = "0";
			_currentKey.Section = _currentSection.SectionNumber.ToString();
		}

		private void AssignToKey (ItemBE item)
		{
			// Item keys store the item's PLU in Plu with KeyType "0". The employee overload below
			// stores the user Id instead and uses KeyType "1", which is the value FormBuild
			// checks.
			_currentKey.Plu = item.PLU.ToString ();
			_currentKey.Description = item.Description;
			_currentKey.KeyType = "0";
			_currentKey.Section = _currentSection.SectionNumber.ToString();
		}

		private void AssignToKey (UserBE item)
		{
			_currentKey.Plu = item.Id.ToString ();
			_currentKey.Description = item.Name;
			_currentKey.KeyType = "1";
			_currentKey.Section = _currentSection.SectionNumber.ToString();
		}
	}
}
