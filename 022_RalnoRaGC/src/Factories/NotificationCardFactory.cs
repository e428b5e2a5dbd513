/*
 * Supplies what a text notification card needs: a data template looked up by key in the shared
 * notification template dictionary, and a converter that turns a message image kind into the pack
 * URI of its icon.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.Utils;

namespace RalnoRa.GC.Factories
{
    public class TextNotificationCardFactory : NotificationCardFactory
    {
        /// <summary>
        /// The notification is not inspected, so every notification gets the same template.
        /// </summary>
        public override object GetDataTemplate(BaseNotification notification)
        {
            string templateKey = "TextNotificationCard";
            // Returns null when the dictionary has no TextNotificationCard entry.
            if (NotificationItemDataTemplates.Contains(templateKey))
                return NotificationItemDataTemplates.Get(templateKey);
            return null;
        }
    }

    public class TextNotificationImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is not a MessageImage, null included, yields null.
            if(value is MessageImage messageImage)
            {
                System.Uri url= null;
                // Paired kinds share one icon. For example, Warning and Exclamation both map to
                // the warning image, and a kind that is not listed leaves url null.
                if (messageImage == MessageImage.Error)
                    url = new System.Uri("pack://application:,,,/RalnoRa.Resources;component/Images/diverse/critical48x48.png");
                else if (messageImage == MessageImage.Stop || messageImage == MessageImage.Hand)
                    url = new System.Uri("pack://application:,,,/RalnoRa.Resources;component/Images/diverse/stop48x48.png");
                else if (messageImage == MessageImage.Question)
                    url = new System.Uri("pack://application:,,,/RalnoRa.Resources;component/Images/diverse/question48x48.png");
                else if (messageImage == MessageImage.Warning || messageImage == MessageImage.Exclamation)
                    url = new System.Uri("pack://application:,,,/RalnoRa.Resources;component/Images/diverse/warning48x48.png");
                else if (messageImage == MessageImage.Information || messageImage == MessageImage.Asterisk)
                    url = new System.Uri("pack://application:,,,/RalnoRa.Resources;component/Images/diverse/info48x48.png");

                return url;
            }

            return null;
        }

        /// <summary>
        /// Throws, so this converter only supports bindings that flow from source to target.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
