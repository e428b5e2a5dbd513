/*
 * Shows the configured generic scales in a grid and lets the user add, edit, remove and reorder
 * them in a dialog. The grid is bound to a local list copied from GenericScaleManager.Scales. Add,
 * edit and remove go through a GenericScaleManager instance and then reload that copy from the
 * static list. Up and down reorder only the local copy. OK writes the local order to configuration
 * and hands it to the manager, so reordering without OK is not kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Widgets;
using RalnoRa.Scales;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Action = System.Action;

namespace XRest
{
	public class ConfigGenericScalesUI : CommonFormUI
	{
		private DataGridList<ScaleDriverConfig> datagridGenericScalesList;
		private XDctrButtonWT buttonNewGenericScale;
		private XDctrButtonWT buttonEditGenericScale;
		private XDctrButtonWT buttonRemoveGenericScale;
		private XDctrButtonWT buttoGenericScaleUp;
		private XDctrButtonWT buttoGenericScaleDown;
		/// <summary>
		/// Instance used for the add, edit, delete and save actions, while the scale list itself is
		/// read from static members of GenericScaleManager.
		/// </summary>
		private GenericScaleManager _manager;
		/// <summary>
		/// Working copy that the grid is bound to; reordering changes only this list until
		/// SaveScaleOrder runs.
		/// </summary>
		private List<ScaleDriverConfig> _genericScalesList;

		public ConfigGenericScalesUI(Gtk.Window parent)
			: base(parent, 600, 600, "XRest.ConfigGenericScalesUI", Language.Translate(45724))
		{
			Initialize(FormType.OkCancelForm, true);

			_manager = new GenericScaleManager();
			// The list must exist before the form is built, because the grid is created over it.
			LoadingScales();
			BuildGenericScalesForms();
			RefreshGenericScales();
		}

		private void LoadingScales()
		{
			// Copies into a new list so that reordering does not touch the manager's list; a null
			// or empty source gives an empty list.
			if (GenericScaleManager.Scales != null && GenericScaleManager.Scales.Count > 0)
				_genericScalesList = new List<ScaleDriverConfig>(GenericScaleManager.Scales);
			else
				_genericScalesList = new List<ScaleDriverConfig>();
		}

		public void BuildGenericScalesForms()
		{
			HBox _box = new HBox();

			// The column spec appears to map a translated header onto the ScaleName property.
			datagridGenericScalesList = new DataGridList<ScaleDriverConfig>(_genericScalesList, Language.Translate(31588) + ",ScaleName,left,100");
			_box.PackStart(datagridGenericScalesList, true, true, 6);

			VBox vButtons = new VBox();

			buttonNewGenericScale = new XDctrButtonWT(ButtonType.Add)
			{
				Text = Language.Translate(40684),
				HeightRequest = 50,
			};
			buttonNewGenericScale.Clicked += (button) =>
			{
				var _group = new RequestItemGroup(Language.Translate(43880))
				{
					Orientation = ItemGroupOrientation.Vertical,
					AllowGroupActivation = false,
					Content = new List<BaseRequestItem>()
				};

				// Each available driver becomes a button in the group that opens a new
				// configuration for that driver; with no drivers, a single label item is shown
				// instead.
				if (GenericScaleManager.AvailableDrivers != null && GenericScaleManager.AvailableDrivers.Count() > 0)
				{
					foreach (var lazy in GenericScaleManager.AvailableDrivers)
					{
						// Each action keeps its own driver reference, so each button opens the
						// driver it was built for.
						var driver = lazy;
						Action _action = () => _manager.ShowNewConfiguration(driver);

						var _item = new RequestItem<Action>(driver.Metadata["DriverName"].ToString(), _action);
						_item.Caption = driver.Metadata["DriverName"].ToString();
						_item.ItemSize = DataRequestItemHeight.Big;
						_item.Template = ItemTemplate.Button;
						_group.Content.Add(_item);
					}
				}

				if (_group.Content.Count == 0)
				{
					var _empty = new RequestItem<string>();
					_empty.Caption = Language.Translate(45730);
					_empty.CaptionPosition = LabelPosition.Left;
					_empty.Template = ItemTemplate.Label;
					_group.Content.Add(_empty);
				}

				// The list is reloaded only when the request dialog returns true; reloading also
				// drops any unsaved order changes.
				if (MessageDispatcher.RequestData(Language.Translate(43880), 450, 0, new RequestItemGroup[] { _group }))
				{
					RefreshGenericScales();
				}
			};
			vButtons.PackStart(buttonNewGenericScale, false, false, 6u);

			buttonEditGenericScale = new XDctrButtonWT(ButtonType.Edit)
			{
				Text = Language.Translate(40211),
				HeightRequest = 50,
			};
			buttonEditGenericScale.Clicked += (button) =>
			{
				ScaleDriverConfig _selected = datagridGenericScalesList.GetSelectedDocument();
				if (_selected == null) return;

				// The grid is reloaded only when the edit reports Success.
				if (_manager.ShowScaleDriver(_selected).Success)
				{
					RefreshGenericScales();
				}
			};
			vButtons.PackStart(buttonEditGenericScale, false, false, 6u);

			buttonRemoveGenericScale = new XDctrButtonWT(ButtonType.Remove)
			{
				Text = Language.Translate(2021),
				HeightRequest = 50,
			};
			buttonRemoveGenericScale.Clicked += (button) =>
			{
				ScaleDriverConfig _selected = datagridGenericScalesList.GetSelectedDocument();
				if (_selected == null) return;

				// Deletion needs a Yes to a question that includes the scale's name.
				if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(45660, _selected.ScaleName)) == MessageDG.MessageResponse.Yes)
				{
					_manager.DeleteScale(_selected);
					RefreshGenericScales();
				}
			};
			vButtons.PackStart(buttonRemoveGenericScale, false, false, 6u);

			vButtons.PackStart(new HSeparator(), false, true, 6u);

			buttoGenericScaleUp = new XDctrButtonWT(ButtonType.DataUp)
			{
				Text = Language.Translate(2122),
				HeightRequest = 50,
			};
			buttoGenericScaleUp.Clicked += (button) =>
			{
				ScaleDriverConfig _selected = datagridGenericScalesList.GetSelectedDocument();
				// The check returns false for no selection or for the first row, so the index
				// below is at least 1.
				if (CanSwitchItemUp(_selected))
				{
					int index = _genericScalesList.IndexOf(_selected);
					// Example: with [A, B, C] and C selected, index 2 is swapped with 1, giving
					// [A, C, B], and row 1 is then selected.
					SwapScaleDriver(_genericScalesList, index, index - 1);
					// The grid is rebound and the moved item reselected so that repeated clicks
					// keep moving the same scale.
					datagridGenericScalesList.ModifyList(_genericScalesList);
					datagridGenericScalesList.ReConnectData();
					datagridGenericScalesList.SelectedRow = index - 1;
					datagridGenericScalesList.ModifySelectedDocument(_selected);
				}
			};
			vButtons.PackStart(buttoGenericScaleUp, false, true, 6u);

			buttoGenericScaleDown = new XDctrButtonWT(ButtonType.DataDown)
			{
				Text = Language.Translate(30134),
				HeightRequest = 50,
			};
			buttoGenericScaleDown.Clicked += (button) =>
			{
				ScaleDriverConfig _selected = datagridGenericScalesList.GetSelectedDocument();
				// The check returns false for no selection or for the last row, so index + 1 stays
				// inside the list.
				if (CanSwitchItemDown(_selected))
				{
					int index = _genericScalesList.IndexOf(_selected);
					SwapScaleDriver(_genericScalesList, index, index + 1);
					datagridGenericScalesList.ModifyList(_genericScalesList);
					datagridGenericScalesList.ReConnectData();
					datagridGenericScalesList.SelectedRow = index + 1;
					datagridGenericScalesList.ModifySelectedDocument(_selected);
				}
			};
			vButtons.PackStart(buttoGenericScaleDown, false, true, 6u);


			_box.PackStart(vButtons, false, false, 6);

			Content.PackStart(_box);
		}

		/// <summary>
		/// Returns false for a null selection, an empty list or an item not in the list; otherwise
		/// true when the item is not first.
		/// </summary>
		public bool CanSwitchItemUp(ScaleDriverConfig genericScaleSelected)
		{
			if (genericScaleSelected == null) return false;
			if (_genericScalesList == null || _genericScalesList.Count <= 0) return false;
			if (genericScaleSelected == null || !_genericScalesList.Contains(genericScaleSelected)) return false;
			return _genericScalesList.IndexOf(genericScaleSelected) > 0;
		}

		/// <summary>
		/// Same checks as CanSwitchItemUp, but true when the item is not last.
		/// </summary>
		public bool CanSwitchItemDown(ScaleDriverConfig genericScaleSelected)
		{
			if (genericScaleSelected == null) return false;
			if (_genericScalesList == null || _genericScalesList.Count <= 0) return false;
			if (genericScaleSelected == null || !_genericScalesList.Contains(genericScaleSelected)) return false;
			return _genericScalesList.IndexOf(genericScaleSelected) < _genericScalesList.Count - 1;
		}

		public void RefreshGenericScales()
		{
			// Reloads from the manager's static list, so any order set with up and down but not
			// saved is replaced.
			LoadingScales();
			datagridGenericScalesList.ModifyList(_genericScalesList);
			datagridGenericScalesList.ReConnectData();
		}

		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			// Cancel leaves the saved order and the manager's list unchanged.
			Respond(Gtk.ResponseType.Cancel);
			base.FormButtonExit_Clicked(button);
		}

		public override void FormButtonOK_Clicked(XDctrButtonWT button)
		{
			// Saving must come before Respond so the new order is stored and applied before the
			// dialog reports Ok.
			SaveScaleOrder();
			Respond(Gtk.ResponseType.Ok);
			base.Destroy();
		}

		public void SaveScaleOrder()
		{
			var _config = new ConfigProvider();
			var _scaleConfig = new GenericScalesOrderConfig();

			_scaleConfig.Scales = new List<ScaleDriverConfig>();
			foreach (var item in _genericScalesList)
			{
				_scaleConfig.Scales.Add(item);
			}

			_config.Save(_scaleConfig);

			// The manager gets the same list that was saved, so memory and configuration hold the
			// same order.
			_manager.SetScales(_scaleConfig.Scales);
		}

		/// <summary>
		/// Does nothing for a null list, an index out of range or equal indices. Example with [A,
		/// B, C], indexA 0 and indexB 2: removing A and C leaves [B], inserting C at 0 gives [C,
		/// B], and inserting A at 2 gives [C, B, A]. The else branch reaches the same result when
		/// indexA is larger.
		/// </summary>
		public void SwapScaleDriver<ScaleDriverConfig>(List<ScaleDriverConfig> list, int indexA, int indexB)
		{
			if (list != null && indexA >= 0 && indexB >= 0 && indexA < list.Count && indexB < list.Count && indexA != indexB)
			{
				ScaleDriverConfig tmp = list[indexA];
				ScaleDriverConfig tmp2 = list[indexB];

				list.Remove(tmp);
				list.Remove(tmp2);

				// The lower index is filled first, so the second insert lands at its target
				// position.
				if (indexA < indexB)
				{
					list.Insert(indexA, tmp2);
					list.Insert(indexB, tmp);
				}
				else
				{
					list.Insert(indexB, tmp);
					list.Insert(indexA, tmp2);
				}
			}
		}
	}
}
