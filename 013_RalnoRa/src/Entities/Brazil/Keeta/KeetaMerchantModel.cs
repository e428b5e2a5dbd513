/*
 * JSON shape of a merchant: id, status, contact details, services, and the menu split into flat
 * lists of menus, categories, items, item offers and option groups, reusing the Open Delivery menu
 * types. The list properties start empty, so keys missing from the JSON yield empty collections.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Business.Brazil.OpenDelivery;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu;

namespace RalnoRa.Entities.Brazil.Keeta
{
	public class KeetaBasicInfo
	{
		[JsonProperty(PropertyName = "contactPhones")]
		public KeetaContactPhones ContactPhones { get; set; }

		[JsonProperty(PropertyName = "contactEmails")]
		public List<string> ContactEmails { get; set; } = new List<string>();
	}

	public class KeetaContactPhones
	{
		[JsonProperty(PropertyName = "commercialNumber")]
		public string CommercialNumber { get; set; }
	}

	public class KeetaMerchantModel
	{
		[JsonProperty(PropertyName = "id")]
		public string Id { get; set; }
		[JsonProperty(PropertyName = "status")]
		public OpenDeliveryMerchantStatus Status { get; set; }
		[JsonProperty(PropertyName = "basicInfo")]
		public KeetaBasicInfo BasicInfo { get; set; }
		/// <summary>
		/// Unlike the menu lists, Services and BasicInfo have no initializer, so they stay null
		/// when the JSON omits them. KeetaService is declared with the status response types.
		/// </summary>
		[JsonProperty(PropertyName = "services")]
		public List<KeetaService> Services { get; set; }
		[JsonProperty(PropertyName = "menus")]
		public List<OpenDeliveryMenu> Menus { get; set; } = new List<OpenDeliveryMenu>();
		[JsonProperty(PropertyName = "categories")]
		public List<OpenDeliveryMenuCategory> Categories { get; set; } = new List<OpenDeliveryMenuCategory>();
		[JsonProperty(PropertyName = "items")]
		public List<OpenDeliveryMenuItem> Items { get; set; } = new List<OpenDeliveryMenuItem>();
		[JsonProperty(PropertyName = "itemOffers")]
		public List<OpenDeliveryItemOffer> ItemOffers { get; set; } = new List<OpenDeliveryItemOffer>();
		[JsonProperty(PropertyName = "optionGroups")]
		public List<OpenDeliveryOptionGroup> OptionGroups { get; set; } = new List<OpenDeliveryOptionGroup>();
	}
}
