/*
 * Builds a multi-line, localized description of a UserTask for display. It covers the follow-up
 * type, the start and end dates, an optional reminder and a marker when the end date is today,
 * then who created the task and who last changed it. Label text comes from Language.Translate by
 * numeric id, and employee names are looked up in GlobalVars.GlobalListEmployee. Anything other
 * than a UserTask with a positive Id yields null, and ConvertBack always returns null.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    public class TaskToInfoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(value != null && value is UserTask)
            {
                UserTask task = (UserTask)value;
                // Tasks whose Id is zero or negative produce null, the same as non-task input.
                if(task.Id > 0)
                {
                    StringBuilder strBuilder = new StringBuilder();
                    strBuilder.Append(Language.Translate(39007));
                    strBuilder.Append(": ");
                    // FollowUp is cast to the enum. Any value that matches no listed member falls
                    // to the default branch and is shown with the Call display name.
                    switch ((UserTasksFollowUpType)task.FollowUp)
                    {
                        case UserTasksFollowUpType.Call:
                            strBuilder.Append(EnumExtensions.GetEnumDisplayName(UserTasksFollowUpType.Call)); break;
                        case UserTasksFollowUpType.Visit:
                            strBuilder.Append(EnumExtensions.GetEnumDisplayName(UserTasksFollowUpType.Visit)); break;
                        case UserTasksFollowUpType.Show:
                            strBuilder.Append(EnumExtensions.GetEnumDisplayName(UserTasksFollowUpType.Show)); break;
                        case UserTasksFollowUpType.Demonstration:
                            strBuilder.Append(EnumExtensions.GetEnumDisplayName(UserTasksFollowUpType.Demonstration)); break;
                        case UserTasksFollowUpType.Email:
                            strBuilder.Append(EnumExtensions.GetEnumDisplayName(UserTasksFollowUpType.Email)); break;
                        case UserTasksFollowUpType.Mailing:
                            strBuilder.Append(EnumExtensions.GetEnumDisplayName(UserTasksFollowUpType.Mailing)); break;
                        case UserTasksFollowUpType.Other:
                            strBuilder.Append(EnumExtensions.GetEnumDisplayName(UserTasksFollowUpType.Other)); break;
                        default: strBuilder.Append(EnumExtensions.GetEnumDisplayName(UserTasksFollowUpType.Call)); break;
                    }
                    strBuilder.Append(". ");
                    // The leading space in each format string separates the translated label from
                    // the date. These dates use ToString without a provider, so day and month
                    // names follow the thread's current culture, not the culture argument passed
                    // to Convert.
                    strBuilder.Append(Language.Translate(39027) + task.StartTime.ToString(" dddd, dd MMMM, yyyy."));
                    strBuilder.Append(" ");
                    strBuilder.Append(Language.Translate(39028) + task.EndTime.ToString(" dddd, dd MMMM, yyyy."));
                    strBuilder.Append(" ");
                    // The reminder part appears only when ReminderInfo is non-empty and
                    // GetReminder returns a value. Its date is followed by translated text 39030
                    // and a 24-hour time, for example 09:05.
                    if (!string.IsNullOrEmpty(task.ReminderInfo))
                    {
                        var reminder = UserTask.GetReminder(task.ReminderInfo);
                        if (reminder != null)
                        {
                            strBuilder.Append(Language.Translate(39029) + reminder.Value.ToString(" dddd, dd MMMM, yyyy") 
                                + " " + Language.Translate(39030) + " " + reminder.Value.ToString("HH:mm."));
                            strBuilder.Append(" ");
                        }
                    }
                    // Comparing day, month and year strings ignores the time of day. An EndTime of
                    // 23:30 today matches even when it is now 08:00, while any time yesterday does
                    // not.
                    if(task.EndTime.ToString("ddMMyyyy") == DateTime.Now.ToString("ddMMyyyy"))
                    {
                        strBuilder.Append(" ");
                        strBuilder.Append(Language.Translate(39031));
                        strBuilder.Append(".");
                    }
                    // A blank line separates the task details from the authorship part.
                    strBuilder.Append("\n\n");
                    strBuilder.Append(Language.Translate(39032));
                    strBuilder.Append(" ");
                    // An unknown creator id is shown as translated text 39033 rather than left
                    // blank.
                    var createUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == task.CreateUser);
                    if(createUser != null)
                    {
                        strBuilder.Append(createUser.Name);
                    }
                    else
                    {
                        strBuilder.Append(Language.Translate(39033));
                    }
                    strBuilder.Append(" ");
                    strBuilder.Append(Language.Translate(39034) + task.CreateDate.ToString(" dddd, dd MMMM, yyyy."));
                    // The change part is added only when ChangeUser differs from CreateUser. Its
                    // date comes from SyncStamp and uses the same label, 39034, as the creation
                    // date.
                    if(task.CreateUser != task.ChangeUser)
                    {
                        strBuilder.Append(" ");
                        strBuilder.Append(Language.Translate(39035));
                        strBuilder.Append(" ");
                        var updateUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == task.ChangeUser);
                        if (updateUser != null)
                        {
                            strBuilder.Append(updateUser.Name);
                        }
                        else
                        {
                            strBuilder.Append(Language.Translate(39033));
                        }
                        strBuilder.Append(" ");
                        strBuilder.Append(Language.Translate(39034) + task.SyncStamp.ToString(" dddd, dd MMMM, yyyy."));

                    }

                    return strBuilder.ToString();
                }
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
           return null;
        }
    }
}
