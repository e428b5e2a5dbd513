/*
 * Runs a borderless modal dialog that lists, creates, edits and deletes address types through an
 * AddressTypeProvider. Construction stores the parent and the provider, then builds the layout,
 * which fills the grid from the provider and puts the form into new-record mode. Activating a row
 * or pressing Edit copies that record into the entries and switches to edit mode. New, and every
 * successful save or delete, reload the grid and return the form to new-record mode with the next
 * free id. The _isNewAddressType flag carries the mode from those steps to the save call.
 */
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
namespace XRest
{
	public class AddressTypeConfigUI : Gtk.Dialog
	{
		/// <summary>
		/// Parent window, used as the owner of the warning messages.
		/// </summary>
		private Gtk.Window _parentWindow;

		private AddressTypeProvider _addressTypeProvider;

		private DataGridList<AddressType> addressTypeDataGrid;

		private EntryXD entryId;

		private EntryXD entryDescription;
		private AddressType currentAddressType;
		/// <summary>
		/// Scaled dialog size; the same values size the dialog, the main box and the background.
		/// </summary>
		private readonly int _width = ViewUtils.scale(600);
		private readonly int _height = ViewUtils.scaleHeight(500);

		/// <summary>
		/// True while the form describes a record to be created, and passed to the provider's Save
		/// as its second argument. SetDataForEdition clears it and ReloadAddressTypeConfig sets it.
		/// </summary>
		bool _isNewAddressType = true;

		public AddressTypeConfigUI (Gtk.Window parent)
		{
			this.Decorated = false;
			this.WindowPosition = WindowPosition.CenterOnParent;
			this.Modal = true;
			this.TransientFor = parent;
			this.TypeHint = WindowTypeHint.Dialog;

			_parentWindow = parent;

			// The provider must exist before MyBuild, because building loads the grid and computes
			// the next id from the provider.
			_addressTypeProvider = new AddressTypeProvider ();

			MyBuild ();
		}
		
		private void MyBuild ()
		{
			this.SetSizeRequest ( _width, _height);

			VBox mainVBox = new VBox ();
			((Widget)mainVBox).SetSizeRequest ( _width, _height);
			mainVBox.Spacing = 6;
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight (15);

			// The main box is later put at 0,0 inside this Fixed, so the coloured background and
			// the content share the same size.
			Fixed backgroundFixed = new Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor(backgroundFixed,_width,_height);

			HBox topContainer = new HBox ();

			var labelId = new Label( Language.Translate(4251)) ;
			SkinUtilsUI.Font.SetLabelFont(labelId);

			var labelDescription = new Label( Language.Translate(70)) ;
			SkinUtilsUI.Font.SetLabelFont(labelDescription);

			this.entryId = new EntryXD ();
			((Widget)this.entryId).SetSizeRequest (35, 30);
			// Integer format for the id, which Save later reads with int.Parse.
			this.entryId.Format = EntryXD.FormatType.Integer;

			// Pressing Return in this entry saves; see EntryDescription_KeyReleaseEvent.
			this.entryDescription = new EntryXD ();
			((Widget)this.entryDescription).HeightRequest = 30;
			((Widget)this.entryDescription).KeyReleaseEvent += EntryDescription_KeyReleaseEvent;

			XDctrButtonWT btnKeyboard = new XDctrButtonWT (ButtonType.Keyboard);
			((Widget)btnKeyboard).SetSizeRequest (40, 30);
			btnKeyboard.Clicked += BtnKeyboard_Clicked;

			topContainer.PackStart (labelId, false, false, 3);
			topContainer.PackStart (this.entryId, false, false, 3);
			topContainer.PackStart (labelDescription, false, false, 3);
			topContainer.PackStart (this.entryDescription, true, true, 3);
			topContainer.PackEnd (btnKeyboard, false, false, 2);

			mainVBox.PackStart (topContainer, false, false, 10);
			VBox centerContainer = new VBox ();
			// Must run after both entries exist and before the grid settings below. It creates the
			// grid on first use, and it also writes the next id and an empty description into the
			// entries.
			this.ReloadAddressTypeDataGrid ();

			((Widget)this.entryDescription).IsFocus = true;

			((Widget)this.addressTypeDataGrid).WidthRequest = ViewUtils.scale (500);
			//Settings
			((Widget)this.addressTypeDataGrid).HeightRequest = ViewUtils.scaleHeight (350);
			this.addressTypeDataGrid.HeadersVisible = true;
			this.addressTypeDataGrid.SetTextMargin (30);
			this.addressTypeDataGrid.SetTextFont ("Sans " + ViewUtils.scaleHeight (10));
			this.addressTypeDataGrid.SetScrollBarPolicy (PolicyType.Never, PolicyType.Always);

			//eventos
			this.addressTypeDataGrid.RowActivated += AddressTypeDataGrid_RowActivated;

			centerContainer.PackStart (this.addressTypeDataGrid, true, true, 5);
			mainVBox.PackStart (centerContainer, true, true, 0);
			XDctrButtonWT buttonEdit = new XDctrButtonWT (ButtonType.Edit);
			((Widget)buttonEdit).Name = "buttonEdit";
			((Widget)buttonEdit).HeightRequest = 45;
			buttonEdit.Clicked += BtnEdit_Clicked;

			XDctrButtonWT buttonDelete = new XDctrButtonWT (ButtonType.Delete);
			((Widget)buttonDelete).Name = "buttonDelete";
			((Widget)buttonDelete).HeightRequest = 45;
			buttonDelete.Clicked += BtnDelete_Clicked;

			XDctrButtonWT buttonExit = new XDctrButtonWT (ButtonType.Exit);
			((Widget)buttonExit).Name = "buttonExit";
			((Widget)buttonExit).HeightRequest = 45;
			buttonExit.Clicked += BtnExit_Clicked;

			XDctrButtonWT buttonSave = new XDctrButtonWT (ButtonType.Save);
			((Widget)buttonSave).Name = "buttonSave";
			((Widget)buttonSave).HeightRequest = 45;
			buttonSave.Clicked += BtnSave_Clicked;

			XDctrButtonWT buttonNew = new XDctrButtonWT (ButtonType.New);
			((Widget)buttonNew).Name = "buttonNew";
			((Widget)buttonNew).HeightRequest = 45;
			buttonNew.Clicked += BtnNew_Clicked;

			var bottomContainer = new HBox ();
			// New sits at the left. The PackEnd calls stack from the right edge in call order, so
			// the row reads Edit, Delete, Exit, Save from left to right.
			bottomContainer.PackStart(buttonNew,false,false,2);
			bottomContainer.PackEnd(buttonSave,false,false,2);
			bottomContainer.PackEnd(buttonExit,false,false,2);
			bottomContainer.PackEnd(buttonDelete,false,false,2);
			bottomContainer.PackEnd(buttonEdit,false,false,2);

			mainVBox.PackStart (bottomContainer, false, false, 0);

			//WIDGETS ADICIONAR A JANELA
			backgroundFixed.Put (mainVBox, 0, 0);
			this.VBox.Add (backgroundFixed);
			ShowAll ();
		}
		
		void BtnSave_Clicked (XDctrButtonWT sender)
		{
			// Both fields must be filled; otherwise, for a new record, the id box is refilled with
			// the next free id, and a warning is shown, and nothing is saved.
			if (!string.IsNullOrEmpty (this.entryDescription.Text) && !string.IsNullOrEmpty (this.entryId.Text)) {
				// A fresh object is built from the entries on each save, and the current mode flag
				// is sent with it.
				currentAddressType = new AddressType ();
				currentAddressType.Description = this.entryDescription.Text;
				currentAddressType.Id = int.Parse (this.entryId.Text);

				if (_addressTypeProvider.Save (currentAddressType, _isNewAddressType)) {
					// Reloading also resets the form to new-record mode with the next id.
					ReloadAddressTypeDataGrid ();
				}
            } else
            {
				if (_isNewAddressType)
					entryId.Text = GetNewId().ToString();
				MessageDG.ShowExclamation(_parentWindow, Language.Translate(63),Language.Translate(46037));
			}
			
		}

		void BtnExit_Clicked (XDctrButtonWT sender)
		{
			// Respond emits the Close response first, so a caller blocked in Run receives it
			// before the dialog is destroyed.
			this.Respond (ResponseType.Close);
			this.Destroy ();
		}

		void BtnEdit_Clicked (XDctrButtonWT sender)
		{
			// When no row is selected, the entries are left unchanged and a warning is shown
			// instead.
			currentAddressType = this.addressTypeDataGrid.GetSelectedDocument ();

			if (currentAddressType != null) {
				SetDataForEdition (currentAddressType);
			}else {
                    MessageDG.ShowExclamation(_parentWindow, Language.Translate(63), Language.Translate(46038));
            }
		}

		void BtnDelete_Clicked (XDctrButtonWT sender)
		{	
			currentAddressType = this.addressTypeDataGrid.GetSelectedDocument ();

			if (currentAddressType != null) {
					// On success, the grid reload also clears the form back to new-record mode.
					if ( _addressTypeProvider.Delete (currentAddressType)) {
						ReloadAddressTypeDataGrid ();
					}
			}else {
				MessageDG.ShowExclamation (_parentWindow, Language.Translate (63), Language.Translate (46039));
			}

		}

		void BtnNew_Clicked (XDctrButtonWT sender)
		{	
			ReloadAddressTypeConfig ();
		}

		void BtnKeyboard_Clicked (XDctrButtonWT sender)
		{	
			// The description entry is passed by reference; it is the same field that the
			// Return-key save reads.
			new KeyboardWT (this, ref entryDescription, false);
		}
		
		private void AddressTypeDataGrid_RowActivated (object sender, RowActivatedArgs args)
		{
			this.SetDataForEdition (this.addressTypeDataGrid.GetSelectedDocument ());
		}
		void EntryDescription_KeyReleaseEvent (object sender, KeyReleaseEventArgs args)
		{
			// Return calls the save handler directly. The handler never reads its sender, so null
			// is passed.
			if (args.Event.Key == Gdk.Key.Return)
				BtnSave_Clicked (null);
		}

		// 									/FUNCTIONS
		private void ReloadAddressTypeDataGrid ()
		{
			// The grid is created only on the first call; later calls only replace its rows. Each
			// column string holds a translated header followed by the bound property name and
			// layout values.
			if (this.addressTypeDataGrid == null) {
				this.addressTypeDataGrid = new DataGridList<AddressType>(new System.Collections.Generic.List<AddressType>(), new string[] {
						Language.Translate(12330)+",Id,Left,80",
						Language.Translate(70)+",Description,left,300"
				});
			}

			addressTypeDataGrid.ModifyList(_addressTypeProvider.GetAll());

			ReloadAddressTypeConfig();
		}

		private void SetDataForEdition (AddressType addressType)
		{
			this.entryId.Text = addressType.Id.ToString ();
	
			this.entryDescription.Text = addressType.Description;

			((Widget)this.entryId).Sensitive = false;
			// The id box is locked and the flag cleared, so the next save sends the existing id
			// with the flag false.
			this._isNewAddressType = false;
		}

		private void ReloadAddressTypeConfig ()
		{
			this.entryId.Text = GetNewId().ToString ();
			this.entryDescription.Text = "";

			((Widget)this.entryId).Sensitive = true;
			// Unlocks the id box so the suggested id for a new record can be typed over.
			this._isNewAddressType = true;
		}

		/// <summary>
		/// Returns one more than the largest stored id, or 1 when there are none. For ids 1, 2 and
		/// 5 it returns 6. It reads the full list from the provider on every call.
		/// </summary>
		int GetNewId ()
		{
			var list = _addressTypeProvider.GetAll ();

			int id = 0;

			if (list.Any ())
				id = list.Max (x => x.Id);

			return id + 1;
		}
	}
}
