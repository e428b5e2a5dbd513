/*
 * Describes a contract group as an integer Id and a free-text Description with no validation;
 * EntityContract refers to an instance through its ContractGroup property.
 */
namespace RalnoRa.Entities
{
	#region Using Directives

	using System;
	using RalnoRa.Utils;
	using RalnoRa.Business;

	#endregion

	[ClassTranslation(37490, 37490)]
	public class EntityContractGroup
	{
		#region Class Variables

		private Int32 _id;
		private String _description;

		#endregion

		public EntityContractGroup()
		{
			
		}

		[ColumnWidth(75)]
		[DisplayNameLocalized(37415)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public Int32 Id {
			// Id stays 0 and Description stays null until assigned.
			get { return _id; }
			set { _id = value; }
		}

		[ColumnWidth(200)]
		[DisplayNameLocalized(37416)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public String Description {
			get { return _description; }
			set { _description = value;}
		}
	}
}
