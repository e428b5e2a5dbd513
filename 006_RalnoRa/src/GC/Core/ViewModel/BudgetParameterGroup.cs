/*
 * Groups budget report parameters: the group starts hidden, with no orientation and an empty
 * parameter list, and adds a local id and a description. GetParamValue turns a parameter into its
 * current value by choosing, from its view type and then its ParameterType, which generic
 * parameter class to cast it to, and returns that Value boxed as object; the index overload
 * bounds-checks and forwards to it. Any pairing the branches do not cover, and any failure, comes
 * back as null.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using System;
using System.Collections.Generic;

namespace RalnoRa.GC.Core.ViewModel
{
    public class BudgetParameterGroup: ReportParameterGroup
    {
        private int _localId = 0;
        private string _parameterDescription;
        public int LocalId
        {
            get
            {
                return _localId;
            }
            set
            {
                _localId = value;
            }
        }
        public string ParameterDescription
        {
            get
            {
                return _parameterDescription;
            }
            set
            {
                _parameterDescription = value;
            }
        }

        /// <summary>
        /// The description is optional, and the group starts with an empty list, so parameters must
        /// be added before GetParamValue can find anything.
        /// </summary>
        public BudgetParameterGroup(string GroupCaption, string description = ""):base(GroupCaption)
        {
            IsVisible = false;
            _parameterDescription = description;
            Orientation = ItemOrientation.None;
            this.Parameters = new List<ReportParameter>();
        }

        public object GetParamValue(int index)
        {
            object value = null;
            // Out-of-range indexes return null rather than throwing: with three parameters, index
            // 3 or -1 both give null.
            if(Parameters.Count > index && index >= 0)
            {
                ReportParameter param = Parameters[index];
                value = GetParamValue(param);
            }
            return value;
            
        }

        public object GetParamValue(ReportParameter param)
        {
            object value = null;

            try
            {
                // List-style views read from ReportParameterList and only for int or string; other
                // element types fall through to the null at the end.
                if (param.ViewType == ReportParameter.ParameterViewType.MultiSelectWithSelectAll ||
                                        param.ViewType == ReportParameter.ParameterViewType.MultiSelector ||
                                        param.ViewType == ReportParameter.ParameterViewType.ComboBox)
                {
                    if (param.ParameterType == typeof(Int32))
                    {
                        return ((ReportParameterList<int>)(object)param).Value;
                    }
                    if (param.ParameterType == typeof(string))
                    {
                        return ((ReportParameterList<string>)(object)param).Value;
                    }
                }
                else if (param.ViewType == ReportParameter.ParameterViewType.TextBoxWithRange ||
                param.ViewType == ReportParameter.ParameterViewType.TextBoxControl)
                {
                    // Single-value text views cover int, decimal, string, Date and bool through
                    // ReportParameter<T>.
                    if (param.ParameterType == typeof(Int32))
                    {
                        return ((ReportParameter<int>)(object)param).Value;
                    }
                    else if (param.ParameterType == typeof(decimal))
                    {
                        return ((ReportParameter<decimal>)(object)param).Value;
                    }
                    else if (param.ParameterType == typeof(string))
                    {
                        return ((ReportParameter<string>)(object)param).Value;
                    }
                    else if (param.ParameterType == typeof(Date))
                    {
                        return ((ReportParameter<Date>)(object)param).Value;
                    }
                    else if (param.ParameterType == typeof(Boolean))
                    {
                        return ((ReportParameter<bool>)(object)param).Value;
                    }

                }
                else if (param.ViewType == ReportParameter.ParameterViewType.BooleanRadioButton)
                {
                    // Radio-button views use the lookup form with object as its second type
                    // argument; a bool ParameterType is not handled here and yields null.
                    if (param.ParameterType == typeof(string))
                    {
                        return ((ReportParameterLookup<string, object>)(object)param).Value;
                    }
                    if (param.ParameterType == typeof(int))
                    {
                        return ((ReportParameterLookup<int, object>)(object)param).Value;
                    }
                    if (param.ParameterType == typeof(decimal))
                    {
                        return ((ReportParameterLookup<decimal, object>)(object)param).Value;
                    }
                }
                return value;
            }
            catch (Exception)
            {

                // A null param, or a cast that fails because the runtime type does not match
                // ParameterType, lands here, so this null cannot be told apart from a parameter
                // whose Value is null.
                return null;
            }
            

        }
    }
}
