/*
 * Describes one offer rule: card range, quantity and value caps, plafond, active flags, and
 * exclusion strings for bars, groups and items. The constructor stores a hash of all seventeen
 * fields, HasChanges recomputes that hash and compares, and Clone carries the stored value along.
 * GetEscludedGorups expands ExcludedGroups, which may mix single numbers and start..end ranges,
 * into a flat comma-terminated list of numbers. It returns an empty string for any input it cannot
 * parse.
 */
using System;
using System.ComponentModel;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class XConfigOfferSystemBE
    {
        private int _initialHashCode;
        private int _id;

        #region System atributes - Do NOT change ANY of the names or types of the members of this class since this are used by reflection
        private int _number;
        private int _minCard;
        private int _mAxCard;
        private int _maxQuantity;
        private decimal _value;
        private string _SerieId;
        private string _groupId;
        private string _itemKeyId;
        private string _description;
        private string _excludedBars;
        private string _excludedGroups;
        private string _excludedItems;
        private OfferType _type;
        private decimal _plafond;
        private bool _active;
        private bool _excessPlafond;

        #endregion

        public XConfigOfferSystemBE()
        {
            // Taken before any property is assigned, so the baseline is the hash of the default
            // state.
            _initialHashCode = ComputeStateHash();
        }

        #region System properties - Do NOT change the getters/setters since this are used by reflection
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public string GroupId
        {
            get { return _groupId; }
            set { _groupId = value; }
        }

        public string SerieId
        {
            get { return _SerieId; }
            set { _SerieId = value; }
        }

        public int MinCard
        {
            get { return _minCard; }
            set { _minCard = value; }
        }

        /// <summary>
        /// MaxCard reads and writes _mAxCard, whose casing differs from the property name.
        /// </summary>
        public int MaxCard
        {
            get { return _mAxCard; }
            set { _mAxCard = value; }
        }

        /// <summary>
        /// MaxItemValue reads and writes _value, so the property and field names do not match.
        /// </summary>
        public decimal MaxItemValue
        {
            get { return _value; }
            set { _value = value; }
        }

        public string ItemKeyId
        {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string ExcludedBars
        {
            get { return _excludedBars; }
            set { _excludedBars = value; }
        }

        public string ExcludedGroups
        {
            get { return _excludedGroups; }
            set { _excludedGroups = value; }
        }

        public string ExcludedItems
        {
            get { return _excludedItems; }
            set { _excludedItems = value; }
        }

        public OfferType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public int MaxQuantity
        {
            get { return _maxQuantity; }
            set { _maxQuantity = value; }
        }

        /// <summary>
        /// Only Item and Regist have a label. Any other OfferType yields the literal text "Null",
        /// not a null reference.
        /// </summary>
        public string StringType
        {
            get
            {
                string tipo = "Null";
                switch (_type)
                {
                    case OfferType.Item:
                        tipo = "Bebida";
                        break;
                    case OfferType.Regist:
                        tipo = "Registo";
                        break;
                }

                return tipo;
            }
        }

        public decimal Plafond
        {
            get { return _plafond; }
            set { _plafond = value; }
        }

        public bool Active
        {
            get { return _active; }
            set { _active = value; }
        }

        public bool ExcessPlafond
        {
            get { return _excessPlafond; }
            set { _excessPlafond = value; }
        }

        #endregion

        public XConfigOfferSystemBE Clone()
        {
            return (XConfigOfferSystemBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != ComputeStateHash())
                return true;
            return false;
        }

        private int ComputeStateHash()
        {
            unchecked
            {
                int h = 17;
                h = h * 31 + _id;
                h = h * 31 + _number;
                h = h * 31 + _minCard;
                h = h * 31 + _mAxCard;
                h = h * 31 + _maxQuantity;
                // Decimal, enum and bool fields add their GetHashCode, and string fields add 0
                // when null. Order sets the weights: _id ends up multiplied by 31 sixteen more
                // times, while _excessPlafond is added once.
                h = h * 31 + _value.GetHashCode();
                h = h * 31 + (_SerieId == null ? 0 : _SerieId.GetHashCode());
                h = h * 31 + (_groupId == null ? 0 : _groupId.GetHashCode());
                h = h * 31 + (_itemKeyId == null ? 0 : _itemKeyId.GetHashCode());
                h = h * 31 + (_description == null ? 0 : _description.GetHashCode());
                h = h * 31 + (_excludedBars == null ? 0 : _excludedBars.GetHashCode());
                h = h * 31 + (_excludedGroups == null ? 0 : _excludedGroups.GetHashCode());
                h = h * 31 + (_excludedItems == null ? 0 : _excludedItems.GetHashCode());
                h = h * 31 + _type.GetHashCode();
                h = h * 31 + _plafond.GetHashCode();
                h = h * 31 + _active.GetHashCode();
                h = h * 31 + _excessPlafond.GetHashCode();
                return h;
            }
        }


        /// <summary>
        /// Expands _excludedGroups into a comma-terminated list. For example, "1, 3..5" splits into
        /// "1" and " 3..5". The first parses to 1, the range becomes 3, 4 and 5, and the result is
        /// "1,3,4,5,".
        /// </summary>
        public string GetEscludedGorups()
        {
            try
            {
                
                string auxGrupos = _excludedGroups;
                string retorno = "";
                string[] rangeGrupos;
                int valor1 = 0, valor2 = 0;

                // Blank text or "0" means no exclusions. A null _excludedGroups throws on Trim,
                // which lands in the catch and also returns an empty string.
                if ((auxGrupos.Trim().Equals("")) || auxGrupos.Trim().Equals("0")) return "";

                //Validar se contem ,
                if (auxGrupos.Contains(","))
                {
                    rangeGrupos = auxGrupos.Split(',');
                }
                else
                {
                    rangeGrupos = new string[1];
                    rangeGrupos[0] = auxGrupos;
                }


                //Percorrer ,
                for (int i = 0; i < rangeGrupos.Length; i++)
                {
                    //Se o valor tiver range .. dar extend desses mesmos grupos 
                    if (rangeGrupos[i].ToString().Contains(".."))
                    {
                        //fazer um for dos valores.
                        string[] splitrangeGrupos = rangeGrupos[i].ToString().Split(new string[] { ".." }, System.StringSplitOptions.None);

                        // Only the first two parts around ".." are read. A missing number, as in
                        // "3..", fails TryParse, and the whole result becomes empty, not just this
                        // token.
                        if (!int.TryParse(splitrangeGrupos[0].ToString().Trim(), out valor1)) return "";
                        if (!int.TryParse(splitrangeGrupos[1].ToString().Trim(), out valor2)) return "";

                        // Ranges must rise strictly. "5..5" or "5..3" discards everything built so
                        // far and returns an empty string.
                        if (valor1 > valor2 || valor1 == valor2) return "";

                        // The upper bound is inclusive, so 3..5 emits 3, 4 and 5. In an unchecked
                        // build an end of int.MaxValue makes valor2 + 1 wrap to int.MinValue, and
                        // the loop adds nothing.
                        for (int j = valor1; j < valor2 + 1; j++)
                        {
                            retorno += j + ",";
                        }
                    }
                    else
                    {
                        // A single value is re-emitted from its parsed form, so " 07 " becomes
                        // "7,".
                        if (!int.TryParse(rangeGrupos[i].ToString().Trim(), out valor1)) return "";
                        retorno += valor1 + ",";
                    }
                }

                // The result keeps a trailing comma. Callers get "" for no groups and "n,...,"
                // otherwise.
                return retorno;
            }
            catch (Exception err)
            {
                // Unexpected exceptions are written to the log and to the console, and the method
                // then returns an empty string.
                Log.Write(err);
                Console.WriteLine(err);
                return "";
            }
        }
    }
}
