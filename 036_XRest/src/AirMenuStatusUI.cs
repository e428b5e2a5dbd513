/*
 * Shows one button per order status value and, when one is pressed, sends that status for the
 * table's linked order through AirMenuAPI and closes the form. Build stores each status's integer
 * value in the button name. The click handler parses that value back, looks up the table's sale
 * zone area object and calls the API only when that object's second id is above zero.
 */
using System;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class AirMenuStatusUI : CommonFormUI
	{
		int _table;
		public AirMenuStatusUI(Gtk.Window parentForm, int table) : base(parentForm, 400, 300, "AirMenuStatusUI", Language.Translate(42494))
		{
			_table = table;
			this.Initialize(CommonFormUI.FormType.ExitOnlyForm);
			Build();
			if (FormButtonKeyboard != null)
				FormButtonKeyboard.Hide();
		}

		private void Build()
		{
			Gtk.Table table = new Gtk.Table(1, 1, true);
			table.RowSpacing = 5;
			table.ColumnSpacing = 5;
			Content.PackStart(table, true, true, 0);
			uint l = 0, r = 1, t = 0, b = 1;
			foreach (AirMenuAPI.OrderStatus orderState in Enum.GetValues(typeof(RalnoRa.Entities.AirMenu.AirMenuAPI.OrderStatus)))
			{
				String label = orderState.GetEnumDisplayName();

				var btn = new ButtonXD();
				// The integer value travels in Name so the shared click handler can recover which
				// status was pressed.
				btn.Name = ((int)orderState).ToString();
				btn.Label = label;
				btn.Clicked += new ButtonXD.ClickedEventHandler(BtStatus_Clicked);

				table.Attach(btn, l, r, t, b);
				// Wraps after the fifth column: with seven statuses, row 0 holds columns 0 to 4
				// and row 1 holds columns 0 and 1.
				if (r >= 5)
				{
					t++; b++;
					l = 0; r = 1;
				}
				else
				{
					l++; r++;
				}
			}
			base.ShowAll();
		}

		void BtStatus_Clicked(ButtonXD button)
		{
			try
			{
				SaleZoneAreaObjectBE saleZoneAreaObjectBE = SaleZoneAreaObjectBO.GetInstance().DbSelect(_table);
				if (saleZoneAreaObjectBE != null && saleZoneAreaObjectBE.SaleZoneAreaObjectId2 > 0)
				{
					int result;
					if (Int32.TryParse(button.Name, out result))
					{
						AirMenuAPI _airMenuAPI = new AirMenuAPI(GlobalVars.GlobalAirMenuConfig.LoginData.username, GlobalVars.GlobalAirMenuConfig.LoginData.password);
                        AirMenuAPI.OrderStatus status = (AirMenuAPI.OrderStatus)result;
						// status.ToString() sends the enum member name, not its number.
						_airMenuAPI.UpdateOrderState(saleZoneAreaObjectBE.SaleZoneAreaObjectId2.ToString(), status.ToString());
					}
				}
				// Closes whether or not an update was sent. An exception skips this, so the form
				// stays open behind the error message.
				Destroy();
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				MessageDG.ShowError(this, string.Empty, ex.Message);
			}
		}

		#region events
		public override void FormButtonExit_Clicked(XDctrButtonWT button)
		{
			base.FormButtonExit_Clicked(button);
		}
		#endregion

	}
}
