/*
 * Form for changing a table's number and description. When a positive table id is given, both
 * fields are pre-filled from the matching entry in GlobalVars.GlobalListBoardsBD. Ok saves the
 * description through SaleZoneAreaObjectBO, then updates the controller and closes. On failure it
 * shows a message and leaves the form open.
 */
using Gtk;

using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.Entities;
using System.Linq;

namespace XRest
{
	public class ChangeTableNameUI:CommonFormUI
	{
		Window _parent;
		RVCControllerBO _fwController;

		private int _tableId;
		private EntryXD entryId;
		private EntryXD entryDescription;

		public ChangeTableNameUI(Gtk.Window parent,RVCControllerBO fwc,int tableId):base(parent,400,300,"XRest.ChangeTableNameUI",Language.Translate(15090))
		{
			_fwController = fwc;
			_parent = parent;
			_tableId = tableId;

			Initialize(FormType.OkCancelForm,true);

			MyBuild();

		}

		private void MyBuild(){

			HBox hbId = new HBox ();
			hbId.PackStart(GetNewLabel(Language.Translate(4124),100,0,true,SkinUtilsUI.Font.FontSize.Paragraph1),false,false,6);
			entryId = GetNewEntryInt(0,false,100);
			hbId.PackStart(entryId,false,false,6);

			// The expanding empty Fixed takes up the spare width so the id label and entry stay
			// packed to the left.
			hbId.PackStart(new Fixed(),true,true,6);

			HBox hbName = new HBox ();
			hbName.PackStart (GetNewLabel (Language.Translate (70), 100, 0, true, SkinUtilsUI.Font.FontSize.Paragraph1), false, false, 6);
			entryDescription = GetNewEntryText ("", -1, 100);
			hbName.PackStart (entryDescription, true, true, 6);

			if (_tableId > 0) {
				entryId.Text = _tableId.ToString ();

				// If no loaded board has this id, only the id field is filled and the description
				// stays empty.
				var tableObj = GlobalVars.GlobalListBoardsBD.FirstOrDefault(o => o.Id == _tableId);

				if (tableObj != null) {
					entryDescription.Text = tableObj.Description;
				}
			
			}


			//Botões
			FormButtonOK.Clicked +=  delegate(XDctrButtonWT sender) {

				bool result = false;

					// The id is read back from the entry rather than from _tableId, so whatever
					// the user typed there is the id that gets saved; zero or negative fails.
					if (entryId.GetInteger() > 0)
						result = SaleZoneAreaObjectBO.GetInstance().SetBoardDescription (entryId.GetInteger(),entryDescription.Text);
					else 
						result = false;

					if (result) {
						// The controller is updated only after the save succeeds, so its
						// description never gets ahead of the stored one.
						_fwController.SetDescription(entryId.GetInteger(),entryDescription.Text);
						Destroy ();
					}else
						MessageDG.ShowExclamation (_parent, Constant.ApplicationName, Language.Translate (15089));


					
			};


			Content.PackStart (hbId, false, false, 6);
			Content.PackStart (hbName, false, false, 6);


			// The trailing expanding Fixed takes the spare height, keeping both rows at the top of
			// the content area.
			Content.PackStart(new Fixed(),true,true,6);

		}
	}
}
