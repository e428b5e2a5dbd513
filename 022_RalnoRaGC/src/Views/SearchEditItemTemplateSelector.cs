/*
 * Chooses a WPF data template for search results by asking the card factory service registered for
 * each result's ResultType. Items that are not a SearchResult, results with no factory, templates
 * that are not a DataTemplate and any exception all return null, which leaves WPF to use its
 * default presentation.
 */
using RalnoRa.Framework;
using RalnoRa.Framework.Search;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Views
{
    public class SearchEditItemTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            try
            {
                if (item != null && item is SearchResult)
                {
                    SearchResult searchResult = (SearchResult)item;
                    var ItemFactory = Services.SearchItemCardFactoryService.GetService(searchResult.ResultType);
                    if (ItemFactory != null)
                    {
                        var template = ItemFactory.GetDataTemplate();
                        if (template is DataTemplate)
                            return (DataTemplate)template;
                        else
                            return null;
                    }
                    else
                        return null;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                // The exception is logged to the console and null is returned, so one failing
                // factory does not stop the list from rendering.
                Console.WriteLine(ex);
                return null;
            }
        }
    }
}
