/*
 * Holds a cancellation reason as an identifier and a description. Change detection compares the
 * value GetHashCode returns now with the one captured by the parameterless constructor.
 */
namespace RalnoRa.Entities
{
	#region Using directives
	using System;
	using System.Xml.Serialization;
	using RalnoRa.Utils;
	#endregion
	
	[UniqueKeyId(new string[] { "Id" }, null)]
	[ClassTranslation(30517)]
	public class ReasonsCancellationBE : ExtendableObject
	{		
		#region Private fields
		int _initialHashCode;
		private Int32 _id;
		private string _description;
		#endregion

		#region Public properties
		[BrowsableFlags(BrowsableFlagTypes.CrudGrid | BrowsableFlagTypes.QueryResult)]
		public Int32 Id
		{
			get { return _id; }
			set { _id = value;}
		}
		[BrowsableFlags(BrowsableFlagTypes.CrudGrid | BrowsableFlagTypes.QueryResult)]
        public string Description
		{
			get { return _description; }
			set { _description = value;}
		}
		#endregion

        #region Class constructors

        public ReasonsCancellationBE()
        {
            // Only this constructor takes the snapshot. The other two leave _initialHashCode at 0,
            // so HasChanges compares the current hash against 0.
            _initialHashCode = GetHashCode();
        }

        public ReasonsCancellationBE(string description) 
        {
            _description = description;
        }

        public ReasonsCancellationBE(int id, string description)
        {
            _id = id;
            _description = description;
        }
        #endregion

        #region Public methods
        // Reports true whenever GetHashCode now returns something other than the stored snapshot.
        public bool HasChanges()
        {
            if (_initialHashCode != GetHashCode())
                return true;

            return false;
        }
        #endregion		
	}
}
