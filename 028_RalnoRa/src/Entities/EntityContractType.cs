/*
 * Describes a contract type as an integer Id, a Description, a Renewable flag and two enum
 * settings: Periodicity, and the service kind exposed as ContractType. All members are bare
 * getters and setters with no checks. EntityContract refers to an instance through its own
 * ContractType property.
 */
namespace RalnoRa.Entities
{
	#region Using Directives

	using System;
	using RalnoRa.Utils;
	using RalnoRa.Business;

	#endregion

	[ClassTranslation(37491, 37491)]
	public class EntityContractType
	{
		#region Class Variables

		private Int32 _id;
		private String _description;
		private Boolean _renewable;
		/// <summary>
		/// Backs the ContractType property. The name matches EntityContract's property of the same
		/// name, but this field holds a ContractServiceType value.
		/// </summary>
		private ContractServiceType _contractType;
		private SimplePeriodicityType _periodicity;

		#endregion

		public EntityContractType()
		{
			
		}

		[ColumnWidth(75)]
		[DisplayNameLocalized(37415)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public Int32 Id {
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

		[ColumnWidth(75)]
		[DisplayNameLocalized(37488)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		public Boolean Renewable {
			get { return _renewable; }
			set { _renewable = value;}
		}

		/// <summary>
		/// Both enums start at their zero value and Renewable starts at false until assigned.
		/// EnumCellTemplate receives the enum type plus two false flags.
		/// </summary>
		[ColumnWidth(75)]
		[DisplayNameLocalized(37489)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		[EnumCellTemplate(typeof(SimplePeriodicityType), false, false)]
		public SimplePeriodicityType Periodicity {
			get { return _periodicity; }
			set { _periodicity = value;}
		}

		[ColumnWidth(75)]
		[DisplayNameLocalized(37516)]
		[BrowsableFlags(BrowsableFlagTypes.Editable | BrowsableFlagTypes.ShowInList | BrowsableFlagTypes.Searchable)]
		[EnumCellTemplate(typeof(ContractServiceType), false, false)]
		public ContractServiceType ContractType {
			get { return _contractType; }
			set { _contractType = value;}
		}
	}
}
