/*
 * Identifies a document by type, series and number and renders it as text such as "ABC 4/17". Type
 * and series are held as entity references. The integer Type and Series properties resolve ids
 * against the global configuration lists when set, and on get return the entity's Id, or 0 when no
 * entity is held. The string constructor reverses the rendering through FromString and a KeyId
 * lookup. Both equality and the string form work from the resolved ids, so an id missing from the
 * lists reads back as 0.
 */
namespace RalnoRa.Entities
{
    using System;
    using System.Linq;

    using RalnoRa.Utils;

    public partial class DocumentIdentifier
    {

		#region Constructors
			
		public DocumentIdentifier ()
		{
		}
		
			/// <summary>
			/// Stores the type entity as given, skipping the global list lookup that the Type
			/// setter does; the series still resolves through Series.
			/// </summary>
			public DocumentIdentifier(XConfigDocumentsTypesBE typeEntity, int seriesId, int number)
        {
            this._typeEntity = typeEntity;
            this.Series = seriesId;
            this.Number = number;
        }

        public DocumentIdentifier(int typeId, int seriesId, int number)
        {
            this.Type = typeId;
            this.Series = seriesId;
            this.Number = number;
        }

        public DocumentIdentifier(DocumentHeaderBE header)
        {
            this.Type = header.DocumentTypeId;
            this.Series = header.SerieId;
            this.Number = header.Number;
        }

        /// <summary>
        /// Parses text such as "ABC 4/17" into type key ABC, series 4 and number 17. If the key
        /// matches no configured type, or the series part is not an integer, every field keeps its
        /// default: Type, Series and Number all read 0 and StringIdentifier is empty.
        /// </summary>
        public DocumentIdentifier(string identifier)
        {
            string type = string.Empty;
            string serie = string.Empty;
            int number = 0;
            int sid = 0;

            FromString(identifier, out type, out serie, out number);

            XConfigDocumentsTypesBE documentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.KeyId == type);

            if (documentType != null && Int32.TryParse(serie, out sid))
            {
                this.TypeEntity = documentType;
                this.Series = sid;
                this.Number = number;
            }
        }
        #endregion

        #region Properties
        [DisplayNameLocalized(32074)]
        [BrowsableFlags(BrowsableFlagTypes.FormReadOnly | BrowsableFlagTypes.FormFilter | BrowsableFlagTypes.ListVisible)]
        public int Number { get; set; }

        [DisplayNameLocalized(32075)]
        [BrowsableFlags(BrowsableFlagTypes.FormReadOnly | BrowsableFlagTypes.FormFilter | BrowsableFlagTypes.ListVisible)]
        public int Series
        {
            get
            {
                return _seriesEntity != null ? _seriesEntity.Id : 0;
            }
            set
            {
                // SingleOrDefault throws when more than one series shares the id. That case, like
                // no match, leaves no series entity, so Series then reads 0.
                try
                {
                    _seriesEntity = GlobalVars.GlobalListXConfigDocumentsSeries.SingleOrDefault(x => x.Id == value);
                }
                catch
                {
                    _seriesEntity = null;
                }
            }
        }

        [DisplayNameLocalized(32074)]
        [BrowsableFlags(BrowsableFlagTypes.FormReadOnly | BrowsableFlagTypes.FormFilter | BrowsableFlagTypes.ListVisible)]
        public DateTime CreationDate { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public XConfigDocumentsSeriesBE SeriesEntity
        {
            get
            {
                return _seriesEntity;
            }
            set
            {
                _seriesEntity = value;
            }
        }

        /// <summary>
        /// Document Type
        /// </summary>
        [DisplayNameLocalized(32076)]
        [BrowsableFlags(BrowsableFlagTypes.FormReadOnly | BrowsableFlagTypes.FormFilter | BrowsableFlagTypes.ListVisible)]
        public int Type
        {
            get { return _typeEntity != null ? _typeEntity.Id : 0;}
            set
            {
                // An id found in the configured types wins. Otherwise only -3 and -2 get a bare
                // entity carrying just that Id, and any other unknown id clears the type so that
                // Type reads 0.
                if (GlobalVars.GlobalListXConfigDocumentsTypes.Any(x => x.Id == value))
                {
                    _typeEntity = GlobalVars.GlobalListXConfigDocumentsTypes.SingleOrDefault(x => x.Id == value);
                }
                else
                {
                    if (value == -3)
                        _typeEntity = new XConfigDocumentsTypesBE{ Id = -3};
                    else if(value == -2)
                        _typeEntity = new XConfigDocumentsTypesBE{ Id = -2};
                    else
                        _typeEntity = null;
                }
            }
        }

        /// <summary>
        /// Document Type
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public XConfigDocumentsTypesBE TypeEntity
        {
            get
            {
                return _typeEntity;
            }
            set
            {
                _typeEntity = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.FormReadOnly | BrowsableFlagTypes.FormFilter | BrowsableFlagTypes.ListVisible)]
        [DisplayNameLocalized(32077)]
        public string StringIdentifier
        {
            get
            {
                // The two negative ids render with fixed prefixes and need no series or number, so
                // type -3 with series 0 and number 0 gives "PO 0/0". A configured type needs a
                // nonzero series and number, or the result is empty.
                if (Type == -3)
                    return GenerateIdentifier("PO", this.Series, this.Number);
                else if (Type == -2)
                    return GenerateIdentifier("SO", this.Series, this.Number);
                else if ((_typeEntity != null && Series != 0 && Number != 0))
                    return GenerateIdentifier(_typeEntity.KeyId, this.Series, this.Number);
                else
                    return string.Empty;
            }
        }

        public static string GetIdentifier(XConfigDocumentsTypesBE doc, int seriesId, int number)
        {
            // Unlike StringIdentifier, this also returns an empty string for negative series or
            // numbers.
            if (doc == null || seriesId <= 0 || number <= 0)
                return string.Empty;

            return doc.KeyId + " " + seriesId + "/" + number ;
        }
        #endregion

        #region Services
            
        public override string ToString ()
        {
            return this.StringIdentifier;
        }
        
        public static void FromString(string identifier, out string type, out string serie, out int number)
        {
            type = null;
            serie = null;
            number = 0;


            // Splitting on both spaces and slashes means only input yielding exactly three parts
            // is read. "ABC 4/17" works, while "A B 4/17" or a missing slash leaves type and serie
            // null and number 0. Convert.ToInt32 throws on a non-numeric third part.
            var arr = identifier.Split(new char[] { ' ', '/' });
            if (arr.Length == 3)
            {
                type = arr[0];
                serie = arr[1];
                number = Convert.ToInt32(arr[2]);
            }
        }
        
        public static string GenerateIdentifier(string documentKeyId, int serieId, int number)
        {
            return string.Format("{0} {1}/{2}", documentKeyId, serieId, number);
        }
        #endregion

        /// <summary>
        /// Compares resolved ids only, so identifiers built from different unknown type ids both
        /// carry Type 0 and match on type.
        /// </summary>
        public bool Equals(DocumentIdentifier doc)
        {
            if (doc == null)
                return false;
            
            return doc.Type == this.Type && doc.Series == this.Series && doc.Number == this.Number;
        }
        
        #region Members
			private XConfigDocumentsTypesBE _typeEntity;

			private XConfigDocumentsSeriesBE _seriesEntity;			
			#endregion
		}
	}
