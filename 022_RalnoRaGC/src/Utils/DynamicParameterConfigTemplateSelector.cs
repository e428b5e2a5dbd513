/*
 * Chooses the editing template for a report parameter from the dynamic parameter config dictionary
 * by its view type, with plain value parameters getting a template named after their value type.
 * Any failure yields null.
 */
using RalnoRa.GC.Reports.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RalnoRa.GC.Utils
{
    public class DynamicParameterConfigTemplateSelector : DataTemplateSelector
    {

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try
            {
                if (item != null)
                {
                    // The dictionary is loaded anew for every item, so each selection reloads the
                    // XAML.
                    ResourceDictionary rd = new ResourceDictionary();
                    rd.Source = new Uri("/RalnoRa.GC;component/DataTemplates/DynamicParameterConfig.xaml", UriKind.RelativeOrAbsolute);

                    // A non-ReportParameter item leaves prm null, and reading ViewType then
                    // throws, which the catch turns into null.
                    ReportParameter prm = item as ReportParameter;
                    switch (prm.ViewType)
                    {
                        case ReportParameter.ParameterViewType.None:
                            // E.g. an Int32 parameter looks up "Int32_ValueReportTemplate"; the
                            // dictionary indexer gives null for a missing key.
                            return (DataTemplate)rd[prm.ParameterType.Name + "_ValueReportTemplate"];
                        case ReportParameter.ParameterViewType.Lookup:
                            return (DataTemplate)rd["LookupReportParameterTemplate"];
                        case ReportParameter.ParameterViewType.ComboBox:
                            return (DataTemplate)rd["ComboBoxReportParameterTemplate"];
                        case ReportParameter.ParameterViewType.ListBox:
                            return (DataTemplate)rd["ListBoxReportParameterTemplate"];
                        case ReportParameter.ParameterViewType.Query:
                            return (DataTemplate)rd["QueryReportParameterTemplate"];
                    }
                }

                // View types without a case here, such as Dynamic, fall through to null.
                return null;
            }catch(Exception ex)
            {
                return null;
            }
        }
    }

}
