/*
 * Describes one variable as a node for a self-referencing tree view, where Key and ParentKey link
 * nodes, Caption labels them and Icon picks an image from the variable's type. Setting
 * ExampleValue also sets VariableType to the value's runtime type, so whichever of the two is set
 * last decides the type, and a null example leaves the type unchanged.
 */
using System;
using RalnoRa.Framework;

namespace RalnoRa.Utils.Engines
{
    /// <summary>
    /// The ITreeView members answer with fixed values: search is allowed, derivation is
    /// self-referencing, and Key and ParentKey are the named fields.
    /// </summary>
    public class TextVariable : ITreeView
    {
        private Type _type;
        private object _exampleValue;

        public string Caption { get; set; }
        public Type VariableType
        {
            get
            {
                return _type;
            }

            set
            {
                _type = value;
            }
        }

        public Type GenericType { get; set; }

        public Uri Icon
        {
            get
            {
                // Icons are returned only when SolroMex.DefaultXDProg equals this License.XDProg
                // value, and otherwise Icon is null.
                if (SolroMex.DefaultXDProg == License.XDProg.nGestiune2000)
                {
                    // The folder image is the default for a null type and for any type name not
                    // listed below, such as a generic List`1.
                    Uri toReturn = new Uri("pack://application:,,,/RalnoRa.GC.HtmlEngine;component/Resources/Images/folder.png");

                    if (_type != null)
                    {
                        // The switch compares lower-cased CLR short names, so System.Int32 becomes
                        // "int32" and System.DateTime becomes "datetime". The interface cases
                        // match only when the type is IList or IDictionary itself.
                        switch (_type.Name.ToLower())
                        {
                            case "string":
                            case "guid":
                                toReturn = new Uri("pack://application:,,,/RalnoRa.GC.HtmlEngine;component/Resources/Images/text.png");
                                break;
                            case "double":
                            case "decimal":
                            case "int":
                            case "int16":
                            case "int32":
                            case "int64":
                            case "float":
                                toReturn = new Uri("pack://application:,,,/RalnoRa.GC.HtmlEngine;component/Resources/Images/number.png");
                                break;
                            case "date":
                            case "datetime":
                                toReturn = new Uri("pack://application:,,,/RalnoRa.GC.HtmlEngine;component/Resources/Images/date.png");
                                break;
                            case "bool":
                            case "boolean":
                                toReturn = new Uri("pack://application:,,,/RalnoRa.GC.HtmlEngine;component/Resources/Images/boolean.png");
                                break;
                            case "bitmap":
                            case "image":
                            case "bitmapimage":
                                toReturn = new Uri("pack://application:,,,/RalnoRa.GC.HtmlEngine;component/Resources/Images/picture.png");
                                break;
                            case "ilist":
                                toReturn = new Uri("pack://application:,,,/RalnoRa.GC.HtmlEngine;component/Resources/Images/list.png");
                                break;
                            case "idictionary":
                                toReturn = new Uri("pack://application:,,,/RalnoRa.GC.HtmlEngine;component/Resources/Images/dictionary.png");
                                break;
                            default:
                                // An enum has its own type name, so it only reaches the text icon
                                // through this check.
                                if (_type.IsEnum)
                                {
                                    toReturn = new Uri("pack://application:,,,/RalnoRa.GC.HtmlEngine;component/Resources/Images/text.png");
                                }
                                break;
                        }
                    }

                    return toReturn;
                }
                else
                {
                    return null;
                }
            }
        }

        public string Key { get; set; }
        public string ParentKey { get; set; }
        public object ExampleValue
        {
            get
            {
                return _exampleValue;
            }

            set
            {
                _exampleValue = value;
                // A null value keeps the previous type, so the icon does not revert to the folder.
                if (_exampleValue != null)
                {
                    _type = _exampleValue.GetType();
                }
            }
        }

        public bool IsFolder { get; set; }
        public bool AllowTreeViewSearch
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The field names are given as strings, so they must stay equal to the Key and ParentKey
        /// property names.
        /// </summary>
        public string KeyFieldName
        {
            get
            {
                return "Key";
            }
        }

        public string ParentFieldName
        {
            get
            {
                return "ParentKey";
            }
        }

        public TreeDerivationMode DerivationMode
        {
            get
            {
                return TreeDerivationMode.Selfreference;
            }
        }
    }
}
