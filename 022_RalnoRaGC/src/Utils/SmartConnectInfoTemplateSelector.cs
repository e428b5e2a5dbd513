/*
 * Maps a credentials item to a status template from the various templates dictionary, loaded on
 * every call. WebAPI connections come first, then expired, then active or inactive; a null item or
 * any other type shows as inactive.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using RalnoRa.Entities;

namespace RalnoRa.GC.Utils
{
    public class SmartConnectInfoTemplateSelector : DataTemplateSelector
    {

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            ResourceDictionary rd = new ResourceDictionary();
            rd.Source = new Uri("/RalnoRa.GC;component/DataTemplates/VariousTemplates.xaml", UriKind.RelativeOrAbsolute);

            if (item != null && item is TorveVoCredentials)
            {
                TorveVoCredentials cred = (TorveVoCredentials)item;
                // Type is checked before expiry, so an expired WebAPI credential still shows
                // SM_WebAPI.
                if (cred.Type == SmartConnectionType.WebAPI)
                {
                    return (DataTemplate)rd["SM_WebAPI"];
                }

                if (cred.IsExpired)
                {
                    return (DataTemplate)rd["SM_Expired"];
                }

                if (cred.Active)
                {
                    return (DataTemplate)rd["SM_Active"];
                }
                else
                {
                    return (DataTemplate)rd["SM_Inactive"];
                }

            }else
            {
                // Null or other item types reuse the inactive template.
                return (DataTemplate)rd["SM_Inactive"];
            }
        }
    }
}
