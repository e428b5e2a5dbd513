/*
 * Abstract factory that builds an editor widget for a discount template object.
 */
using Gtk;
using RalnoRa.Entities;

namespace XRest
{
	public abstract class AdvancedDiscountTemplateFactory
	{
		public abstract Widget CreateTemplate(Window window, IDiscountObjectTemplate discountObject);
	}
}
