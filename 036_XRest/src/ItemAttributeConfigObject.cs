/*
 * A read-only summary panel for one item attribute: a frame titled with its name, disabled check
 * boxes showing its stock-control and ask-price flags, and its values listed as "Id - Value"
 * sorted by Order.
 */
using System.Linq;
using Gtk;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class ItemAttributeConfigObject : BinContainer
	{
		string _title;
		ItemAttribute _itemAttribute;
        public ItemAttributeConfigObject(ItemAttribute itemAttribute)
        {
			_itemAttribute = itemAttribute;
			MyBuild();
        }

		private void MyBuild()
		{
			Frame frameControl = new Frame(_itemAttribute.Name);	
			var vboxControl = new VBox();
			CheckButton stockControl = new CheckButton(Language.Translate(812));
			stockControl.Active = _itemAttribute.StockControl;
			// Both check boxes are disabled, so they only display the flags.
			stockControl.Sensitive = false;
			var priceControll = new CheckButton(Language.Translate(42496));
			priceControll.Sensitive = false;
			priceControll.Active = _itemAttribute.AskPrice;
			vboxControl.PackStart(stockControl, false, false, 1);
			vboxControl.PackStart(priceControll, false, false, 1);
			vboxControl.PackStart(new HSeparator(), false, false, 1);
			// Sorts a copy, so the attribute's own Values keep their order.
			var list = _itemAttribute.Values.OrderBy(x=> x.Order).ToList();
			for (int i = 0; i < list.Count; i++)
			{
				var label = new Label(list[i].Id.ToString() + " - " + list[i].Value);
                label.Xalign = 0;
                vboxControl.PackStart(label, false, false, 1);
			}

			frameControl.Add(vboxControl);
			this.Add(frameControl);
			this.ShowAll();
		}
    }
}
