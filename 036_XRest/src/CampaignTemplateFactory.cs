/*
 * Builds a CampaignTemplateView. The template object must be a CampaignTemplate, or the cast
 * throws.
 */
using Gtk;
using RalnoRa.Entities;

namespace XRest
{
	public class CampaignTemplateFactory: AdvancedDiscountTemplateFactory
	{
		public override Widget CreateTemplate(Window window, IDiscountObjectTemplate discountObject) {
			return new CampaignTemplateView(window, (CampaignTemplate) discountObject);
		}
	}
}
