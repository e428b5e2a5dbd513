/*
 * Gives OffersTemplate.OfferAmount units free for every full TriggerAmount of eligible units in a
 * document. Eligibility chooses whether EligibleIdList holds item keys or item-group ids, and
 * changing it clears the list. The list setter raises change notices for the two display
 * properties computed from it. ApplyDiscount filters the document lines by that list and works out
 * how many units to offer. It then spreads them over the eligible lines in order, returning one
 * QuantityOffer setting per line touched.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;
using System.Linq;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
	[ClassTranslation("Leve X pague Y", "Leve X pague Y")]
	public class OffersTemplate: RalnoRa.Framework.BindableBase, IDiscountObjectTemplate

	{
		#region Subclasses

		public class EligibleItem
		{
			public string Id { get; set; }
			public string Description { get; set; }
		}

		public enum EligibleType
		{
			[EnumDisplayName("Artigo")]
			Item,
			[EnumDisplayName("Familia")]
			Family
		}
		#endregion

		#region Variables
		List<string> _eligibleIdList;
		EligibleType _eligibility;
		#endregion
		public OffersTemplate()
		{
		}


		/// <summary>
		/// Assigning a different value replaces EligibleIdList with an empty list, so ids of the
		/// old kind are not read as the new kind; assigning the same value keeps the list.
		/// </summary>
		public EligibleType Eligibility{
			get{ 
				return this._eligibility;
			}
			set {
				if (value != _eligibility) {
					_eligibility = value;
					this.EligibleIdList = new List<string>();
				}
			}
		}

		/// <summary>
		/// Null until assigned. SelectedEntitiesHolder and EligibilityItemList are computed from
		/// it, hence the two notifications.
		/// </summary>
		public List<string> EligibleIdList {
			get {
				return this._eligibleIdList;
			}
			set {
				this._eligibleIdList = value;
				RaisePropertyChanged ("SelectedEntitiesHolder");
				RaisePropertyChanged ("EligibilityItemList");
			}
		}

		public decimal TriggerAmount{ get; set; }

		public decimal OfferAmount { get; set; }

		[JsonIgnore]
		public string SelectedEntitiesHolder {
			get {
				if (this.EligibleIdList != null) {
					return this.EligibleIdList.Count + " " + this.Eligibility.GetEnumDisplayName ()+"(s)";
				} else {
					return "";
				}
			}
		}

		[JsonIgnore]
		public List<EligibleItem> EligibilityItemList { 
			get {
				List<EligibleItem> tempList = new List<EligibleItem>();
				if (this.EligibleIdList != null) {
					if (this.Eligibility == EligibleType.Item) {
						foreach (string itemKeyId in this.EligibleIdList) {
							if (GlobalVars.GlobalDictionaryItems.ContainsKey (itemKeyId)) {
								tempList.Add (new EligibleItem () {
									Id = itemKeyId,
									Description = GlobalVars.GlobalDictionaryItems [itemKeyId].Description
								});
							}
						}
					} else {
						
						foreach (string itemGroupId in this.EligibleIdList) {
							if (GlobalVars.GlobalListItemGroups.Any (x => x.Id.ToString () == itemGroupId)) {
								ItemGroupBE tempGroup = GlobalVars.GlobalListItemGroups.Where (x => x.Id.ToString () == itemGroupId).FirstOrDefault ();
								if (tempGroup != null) {
									tempList.Add (new EligibleItem () {
										Id = itemGroupId,
										Description = tempGroup.Description
									});
								}
							}
						}
					}
				}
				return tempList;
			}
			set{
				if (value != null) {
					this.EligibleIdList=(from x in value select x.Id).ToList();
				}
			}
		}

		public DiscountTemplateOfferType Type
		{
			get
			{
				return DiscountTemplateOfferType.Discount;
			}
		}

		public AdvancedDiscountMatchingGroup CanBeMatchedOn
		{
			get
			{
				return AdvancedDiscountMatchingGroup.Document;
			}
		}

		public List<AdvancedDiscountSettings> ApplyDiscount(DocumentHeaderBE header, List<DocumentBodyBE> lines)
		{
			List<AdvancedDiscountSettings> appliedDiscounts = new List<AdvancedDiscountSettings>();
			List<DocumentBodyBE> eligibleLines;


			// Ids are compared as text, so a line matches when its ItemGroupId, or ItemKeyId
			// below, turned into a string equals an entry in the list.
			if (this.Eligibility == EligibleType.Family) {
				if (!lines.Any (x => this.EligibleIdList.Contains (x.ItemGroupId.ToString ()))) {
					return appliedDiscounts;
				}
				eligibleLines = (from x in lines where this.EligibleIdList.Contains (x.ItemGroupId.ToString ()) select x).ToList ();
			} else {
				if (!lines.Any (x => this.EligibleIdList.Contains (x.ItemKeyId.ToString ()))) {
					return appliedDiscounts;
				}
				eligibleLines = (from x in lines where this.EligibleIdList.Contains (x.ItemKeyId.ToString ()) select x).ToList ();
			}

			decimal eligibleTotalQty = eligibleLines.Sum (x => x.Quantity);

			//Testar se o TriggerAmount existe no DOcumento
			if (eligibleTotalQty >= this.TriggerAmount && (int)this.TriggerAmount > 0) {
				//Testar se degraus completos de items acrescidos pelo OfferAmount fixo
				int numberOfTimes = (int)eligibleTotalQty / (int)this.TriggerAmount;

				// numberOfTimes truncates both the quantity and TriggerAmount to integers. E.g.
				// TriggerAmount 3, OfferAmount 1 and eligible quantities 1, 1 and 5 give 7 / 3 = 2
				// full steps, so 2 units are offered.
				decimal itemsToOffer = this.OfferAmount * numberOfTimes;
				// Offers nothing when fewer eligible units exist than would be offered, e.g.
				// TriggerAmount 2, OfferAmount 3 and a quantity of 2.
				if (eligibleTotalQty >= itemsToOffer) {
					decimal itemsAlreadyOffered = 0;

					int i = 0;
					// Walks the eligible lines in order until the offered total reaches
					// itemsToOffer. Continuing the example, the lines of 1 and 1 each take 1 unit
					// through the middle branch, and the line of 5 is never reached.
					while (itemsAlreadyOffered < itemsToOffer) {
						DocumentBodyBE tempLine = eligibleLines [i];

						// A line that alone holds the whole target takes all of it if nothing is
						// offered yet, otherwise only the remainder.
						if (tempLine.Quantity >= itemsToOffer) {
							if (itemsAlreadyOffered == 0) {
								//Esta linha tem quantidade suficiente para o oferecer
								AdvancedDiscountSettings temp = new AdvancedDiscountSettings ();
								temp.Id = Guid.NewGuid ();
								temp.AffectedObjectId = tempLine.Guid;
								temp.AffectedObjectType = AdvancedDiscountSettings.AffectedType.Line;
								temp.Amount = itemsToOffer;
								temp.Changes = AdvancedDiscountSettings.ChangeType.QuantityOffer;
								appliedDiscounts.Add (temp);
								itemsAlreadyOffered = itemsToOffer;
							} else {
								AdvancedDiscountSettings temp = new AdvancedDiscountSettings ();
								temp.Id = Guid.NewGuid ();
								temp.AffectedObjectId = tempLine.Guid;
								temp.AffectedObjectType = AdvancedDiscountSettings.AffectedType.Line;
								temp.Amount = itemsToOffer - itemsAlreadyOffered;
								temp.Changes = AdvancedDiscountSettings.ChangeType.QuantityOffer;
								appliedDiscounts.Add (temp);
								itemsAlreadyOffered = itemsToOffer;
							}

						} else if ((itemsAlreadyOffered + tempLine.Quantity) <= itemsToOffer) {
							//Esta linha tem uma quantidade inferior, já alcancamos em cima do pretendido, mas tambem nao passamos por cima
							AdvancedDiscountSettings temp = new AdvancedDiscountSettings ();
							temp.Id = Guid.NewGuid ();
							temp.AffectedObjectId = tempLine.Guid;
							temp.AffectedObjectType = AdvancedDiscountSettings.AffectedType.Line;
							temp.Amount = tempLine.Quantity;
							temp.Changes = AdvancedDiscountSettings.ChangeType.QuantityOffer;
							appliedDiscounts.Add (temp);
							itemsAlreadyOffered += tempLine.Quantity;

						} else {
							//Esta linha tem uma quantidade inferior, ainda nao alcancamos o que é pretendido e passamos por cima
							AdvancedDiscountSettings temp = new AdvancedDiscountSettings ();
							temp.Id = Guid.NewGuid ();
							temp.AffectedObjectId = tempLine.Guid;
							temp.AffectedObjectType = AdvancedDiscountSettings.AffectedType.Line;
							temp.Amount = itemsToOffer - itemsAlreadyOffered;
							temp.Changes = AdvancedDiscountSettings.ChangeType.QuantityOffer;
							appliedDiscounts.Add (temp);
							itemsAlreadyOffered = itemsToOffer;
						}
						i++;
					}
				}
			}




			return appliedDiscounts;
		}
	}
}
