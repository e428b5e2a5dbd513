using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// A report parameter chosen from a list of values with their captions (a combo box by default). With
    /// AllowMultipleSelection the chosen keys are in Values.
    /// </summary>
    public class ReportParameterList<T> : ReportParameter<T>
    {
        private List<KeyValuePair<T, string>> _valueList = new List<KeyValuePair<T, string>>();

        public ReportParameterList()
        {
            ViewType = ParameterViewType.ComboBox;
        }

        public List<KeyValuePair<T, string>> ValueList
        {
            get { return _valueList; }
            set { _valueList = value; OnPropertyChanged(nameof(ValueList)); }
        }

        /// <summary>The list with its keys as objects, as the screens read it.</summary>
        public List<KeyValuePair<object, string>> ValueStore
        {
            get { return _valueList?.Select(x => new KeyValuePair<object, string>(x.Key, x.Value)).ToList(); }
        }

        /// <summary>The keys chosen when several may be chosen.</summary>
        public List<object> Values { get; set; }

        public override string ValueHolder
        {
            get
            {
                var item = _valueList?.FirstOrDefault(x => Equals(x.Key, Value));
                return item?.Value ?? base.ValueHolder;
            }
        }
    }
}
