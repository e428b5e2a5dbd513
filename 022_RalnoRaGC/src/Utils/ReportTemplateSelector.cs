/*
 * Chooses the template for a report parameter by its view type, searching resources from the
 * container outward; the container must be a ContentPresenter. ComboBox parameters split on
 * whether multiple selection is allowed. Any exception, from a bad cast, a missing key or a null
 * parameter, ends as a null template.
 */
using RalnoRa.GC.Reports.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace RalnoRa.GC.Utils
{
    public class ReportTemplateSelector : DataTemplateSelector
    {

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try
            {
                if (item != null)
                {
                    // A non-ReportParameter item makes prm null, and reading ViewType then throws
                    // into the catch.
                    ReportParameter prm = item as ReportParameter;
                    switch (prm.ViewType)
                    {
                        case ReportParameter.ParameterViewType.None:
                            // E.g. a DateTime parameter looks up "DateTime_ValueReportTemplate".
                            return (DataTemplate)((ContentPresenter)container).FindResource(prm.ParameterType.Name + "_ValueReportTemplate");
                        case ReportParameter.ParameterViewType.Dynamic:
                            // Dynamic has its own template here, whereas the config selector has
                            // no case for it.
                            return (DataTemplate)((ContentPresenter)container).FindResource("DynamicParameterTemplate");
                        case ReportParameter.ParameterViewType.Lookup:
                            return (DataTemplate)((ContentPresenter)container).FindResource("LookupReportParameterTemplate");
                        case ReportParameter.ParameterViewType.ComboBox:
                            DataTemplate tempAux = null;
                            // AllowMultipleSelection decides between the multi-selection and
                            // single-selection combo templates.
                            if (prm.AllowMultipleSelection)
                            {
                                tempAux = (DataTemplate)((ContentPresenter)container).FindResource("ComboBoxMultiSelectionReportParameterTemplate");
                            }
                            else
                            {
                                tempAux = (DataTemplate)((ContentPresenter)container).FindResource("ComboBoxReportParameterTemplate");
                            }
                            return tempAux;
                        case ReportParameter.ParameterViewType.ListBox:
                            return (DataTemplate)((ContentPresenter)container).FindResource("ListBoxReportParameterTemplate");
                        case ReportParameter.ParameterViewType.Query:
                            return (DataTemplate)((ContentPresenter)container).FindResource("QueryReportParameterTemplate");
                    }
                }

                // A null item or a view type with no case reaches here.
                return null;
            }catch(Exception ex)
            {
                // FindResource throws on a missing key, so an absent template shows as no template
                // rather than an error.
                return null;
            }
        }

    }

}
