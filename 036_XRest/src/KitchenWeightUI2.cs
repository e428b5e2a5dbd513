/*
 * Lists pending kitchen weight entries from the shared global list, optionally narrowed to item
 * groups passed in the button parameter, and records a weight for the chosen entry. The
 * constructor parses the groups, builds the grid, subscribes to the global kitchen-weight
 * notification and loads the list; each notification reloads it, and Destroy unsubscribes.
 * ReadWeight takes a weight from the scale or a keypad, writes it as the quantity of the matching
 * body in "TmpDocumentsTables", recalculates that body, then drops the entry from the local and
 * global lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Color = Gdk.Color;

namespace XRest
{
	public class KitchenWeightUI2 : CommonFormUI
	{
		private DataGridList<KitchenWeightBE> grid;
		/// <summary>
		/// Item groups that filter the list; empty means every global entry is shown.
		/// </summary>
		private readonly List<int> _itemGroupsList = new List<int>();
		/// <summary>
		/// The grid is bound to this instance, so LoadGlobalList clears and refills it in place and
		/// then calls ReConnectData.
		/// </summary>
		private List<KitchenWeightBE> _kitchenWeightList = new List<KitchenWeightBE>();

		public KitchenWeightUI2(Gtk.Window parent, string buttonParameter = "")
			: base(parent, 1024, 768, "XRest.KitchenWeightUI2", Language.Translate(39899))
		{
			Initialize(CommonFormUI.FormType.ExitOnlyForm, false);

			if (!string.IsNullOrEmpty(buttonParameter))
			{
				int itemGroup = 0;
				// Example: "3;7;3;x;-1" yields [3, 7], since unparsable, non-positive and repeated
				// ids are skipped; a single "0" adds nothing and leaves the list unfiltered.
				if (buttonParameter.Contains(";"))
				{
					var ids = buttonParameter.Split(';');
					if (ids != null && ids.Length > 0)
					{
						for (int i = 0; i < ids.Length; i++)
						{
							if (int.TryParse(ids[i], out itemGroup) && itemGroup > 0 && !_itemGroupsList.Contains(itemGroup))
								_itemGroupsList.Add(itemGroup);
						}
					}
				}
				else if (int.TryParse(buttonParameter, out itemGroup) && itemGroup > 0)
				{
					_itemGroupsList.Add(itemGroup);
				}
			}

			// Build must run before LoadGlobalList, which calls ReConnectData on the grid that
			// Build creates.
			Build();
			GlobalVars.KitchenWeightNotificationEvent += OnKitchenWeightNotificationEvent;
			LoadGlobalList();
		}

		public void Build()
		{
			// Each column spec joins a translated header, the KitchenWeightBE property shown,
			// alignment and scaled width with commas.
			var colsGrid = new[] { Language.Translate(4124) + ",BoardNumber,right," + ViewUtils.scale(100), Language.Translate(14043) + ",ItemDescription,left," + ViewUtils.scale(700), Language.Translate(4289) + ",QuantityHolder,right," + ViewUtils.scale(100) };
			grid = new DataGridList<KitchenWeightBE>(_kitchenWeightList, colsGrid);
			grid.SetBackgroundColor(new Color(255, 255, 255));
			grid.SetTextMargin(ViewUtils.scaleSizeHeight == 0 ? ViewUtils.scaleHeight(40) : ViewUtils.scaleHeight(50));
			grid.SetTextFont("Bold " + (ViewUtils.scaleHeight(15)));
			grid.SetSelectedRowColor(new Color(0, 0, 0));
			grid.WidthRequest = ViewUtils.scaleHeight(996);
			// Releasing any key on the grid reads a weight for the selected row, the same as the
			// button.
			grid.KeyReleaseEvent += (a, b) => ReadWeight();
			Content.PackStart(grid, true, true, 6);
			
			var btnRead = GetNewButton(Language.Translate(14195), ViewUtils.scale(100), ButtonType.Confirm);
			btnRead.Clicked += (a) => ReadWeight();
			ContentButtons.PackStart(btnRead, true, true, 0);

			if (IniFile.AutoScale)
			{
				Fullscreen();
			}

			ShowAll();
		}

		public void ReadWeight()
		{
			var kw = grid.GetSelectedDocument();
			if (kw == null)
				return;

			// Starting at -1 means that without a scale driver the keypad path always runs.
			decimal weight = -1.0m;
			if (IniFile.TerminalConfiguration.TradeBalanceDriver > 0)
			{
				weight = GetScaleWeight();
			}

			// if it was not possible to read the weight
			if (weight <= 0)
			{
				// Show keyboard
				KeyboardDG kb = new KeyboardDG(Language.Translate(10302), "0", this, Gtk.DialogFlags.DestroyWithParent);
				// Keypad values below 0.001 count as a cancel.
				if (kb.Run() == (int)Gtk.ResponseType.Accept && kb.Value >= 0.001m)
				{
					weight = kb.Value;
				}
			}
			// cancel request
			if (weight <= 0)
				return;

			try
			{
				SalesDocumentProvider salesDocumentProvider = new SalesDocumentProvider();
				DocumentBodyBE originalBody = salesDocumentProvider.DocumentBodySelect(kw.BodyGuid, "TmpDocumentsTables");
				// If no body is found, the entry is still removed.
				if (originalBody != null)
				{
					originalBody.Quantity = weight;
					DocumentBodyBO.GetInstance().CalculateBody(originalBody, true);
					salesDocumentProvider.DocumentBodyUpdate(originalBody, "TmpDocumentsTables");
				}

				kw.Quantity = weight;
				_kitchenWeightList.Remove(kw);
				GlobalVars.GlobalListKitchenWeight.Remove(kw);

				DataOperationsManager.OnDelete(kw);
			}
			catch (Exception)
			{
				// Any failure shows a message; how much of the update already happened depends on
				// where it threw.
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44092));
			}
			finally
			{
				// Redraws in both outcomes so the grid matches the list.
				grid.ReConnectData();
			}
		}

		private decimal GetScaleWeight()
		{
			decimal weight = new decimal();
			try
			{
				// On a failed parse TryParse leaves 0, so choosing Cancel returns 0 or the
				// non-positive reading and ReadWeight falls back to the keypad; Retry recurses for
				// a fresh reading.
				if (!decimal.TryParse(new WeighingScaleManager().ReadWeight(IniFile.TerminalConfiguration.TradeBalanceDriver, 10, 0), out weight) || weight <= 0m)
				{
					if (MessageDG.ShowQuestionRetryCancel(this, Constant.ApplicationName, Language.Translate(38518))
						== MessageDG.MessageResponse.Retry)
					{
						return GetScaleWeight();
					}
				}
			}
			catch (Exception ex)
			{
				// After an exception, Cancel returns the initial 0, which also sends ReadWeight to
				// the keypad.
				if (MessageDG.ShowQuestionRetryCancel(this, Constant.ApplicationName, Language.Translate(38518) + "\n\n" + ex.Message)
					== MessageDG.MessageResponse.Retry)
				{
					return GetScaleWeight();
				}
			}

			return weight;
		}

		public void LoadGlobalList()
		{
			_kitchenWeightList.Clear();
			if (_itemGroupsList.Count == 0)
			{
				_kitchenWeightList.AddRange(GlobalVars.GlobalListKitchenWeight);
			}
			else
			{
				// Keeps entries for which ItemGroupBE.IsDescendent holds against at least one
				// configured group.
				_kitchenWeightList.AddRange(GlobalVars.GlobalListKitchenWeight.Where(kw => _itemGroupsList.Any(ig => ItemGroupBE.IsDescendent(kw.ItemGroupId, ig))));
			}

			grid.ReConnectData();
		}

		public override void Destroy()
		{
			// Unsubscribing stops the global event from reloading this form's grid after it is
			// destroyed.
			GlobalVars.KitchenWeightNotificationEvent -= OnKitchenWeightNotificationEvent;
			base.Destroy();
		}

		private void OnKitchenWeightNotificationEvent(object sender, KitchenWeightNotification e)
		{
			LoadGlobalList();
		}
	}
}
