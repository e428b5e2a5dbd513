using RalnoRa.Utils;
using System.ComponentModel;

namespace RalnoRa.Entities
{

	[ClassTranslation(36529)]
	public class XConfigTaxTypeBE
	{

		#region Constructors

		public XConfigTaxTypeBE()
		{
			// Snapshot taken once at construction. HasChanges compares the current hash against
			// it.
			_initialHashCode = GetStateHashCode();
		}
        #endregion

        #region Properties and Fields

        int _initialHashCode; // utilizado no editor para saber se houve alterações aos registos de forma a preguntar se deve ou não guardar
		string _keyId;
		string _description;

		[ColumnWidth(75)]
		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEdits)]
		[DisplayNameLocalized(36530)]
		public string KeyId
		{
			get {
				return _keyId; 
			}
			set {
				_keyId = value; 
			}
		}

	
		[ColumnWidth(300)]
		[BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEdits)]
		[DisplayNameLocalized(36531)]
		public string Description
		{
			get {
				return _description; 
			}
			set {
				_description = value; 
			}
		}

		#endregion
	
	
		#region Methods
		

		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns>XCONFIGTAXTYPEBE the description of the object Taxcode to clone</returns>
		public XConfigTaxTypeBE Clone()
		{
			// Shallow copy that also carries over the original's _initialHashCode.
			return (XConfigTaxTypeBE)this.MemberwiseClone();
		}
	
		/// <summary>
		/// Has changes method to verify the initial state of the XCONFIGTAXTYPE  vs end state...
		/// </summary>
		/// <returns>bool true if anything changed...</returns>
		public bool HasChanges()
		{
			// The hash is computed from the current KeyId and Description values.
			if(_initialHashCode != GetStateHashCode())
			{
				return true;
			}
			return false;
		}

		private int GetStateHashCode()
		{
			unchecked
			{
				int hash = 17;
				hash = hash * 31 + (_keyId == null ? 0 : _keyId.GetHashCode());
				hash = hash * 31 + (_description == null ? 0 : _description.GetHashCode());
				return hash;
			}
		}
		#endregion
	}

}
