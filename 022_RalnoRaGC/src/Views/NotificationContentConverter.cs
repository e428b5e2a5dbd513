/*
 * Turns a notification object into its card element. It looks up a NotificationCardFactory
 * registered for the notification's runtime type and returns that factory's template output, or
 * null when any step fails.
 */
using System;
using System.Windows.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using System.Windows;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    public class NotificationContentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Values that are not BaseNotification instances, including null, produce null.
                if (value != null && value is BaseNotification)
                {
                    var model = (BaseNotification)value;
                    // The lookup uses the concrete runtime type of the model, so each notification
                    // subclass is matched to its own factory.
                    NotificationCardFactory factory = Services.NotificationCardFactoryService.GetService(model.GetType());
                    if (factory != null)
                    {
                        object template = factory.GetDataTemplate(model);
                        // Only a FrameworkElement is passed back to the binding. Any other
                        // template result becomes null.
                        if (template is FrameworkElement)
                        {
                            return template;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                return null;
            }
            catch (Exception exc)
            {
                Console.WriteLine(exc);
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Console.WriteLine();
            return null;
        }
    }
}
