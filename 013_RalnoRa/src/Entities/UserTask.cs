using System;
using System.Globalization;
using System.Xml.Linq;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    /// <summary>
    /// What the back office's task layouts print: the base of the user task types (the layouts of
    /// UserTasksDataSet are found by it).
    /// </summary>
    public abstract class UserTaskBase
    {
        public int Id { get; set; }
        public int ResourceId { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public int AssignTo { get; set; }
        public int PercentComplete { get; set; }
        public int Priority { get; set; }
    }

    /// <summary>
    /// A task of the back office's task list and Gantt planning (a row of table UserTask), as the
    /// screens edit it: read from its row, edited, and written back with Update.
    /// </summary>
    public class UserTask : UserTaskBase
    {
        public bool AllDay { get; set; }
        public int Label { get; set; }
        public string Location { get; set; }
        public string RecurrenceInfo { get; set; }
        /// <summary>The reminder of the task, as the scheduler stores it (see GetReminder).</summary>
        public string ReminderInfo { get; set; }
        public int EventType { get; set; }
        public int FollowUp { get; set; }
        public int CreateUser { get; set; }
        public DateTime CreateDate { get; set; }
        public int ChangeUser { get; set; }
        public DateTime SyncStamp { get; set; }
        public bool HasFiles { get; set; }
        public int EstimatedDays { get; set; }

        public static explicit operator UserTask(UserTasksDataSet.TasksRow row)
        {
            if (row == null)
            {
                return null;
            }
            return new UserTask
            {
                Id = row.Id,
                ResourceId = Value(row, "ResourceId", 0),
                Subject = row.Subject,
                Description = row.Description,
                StartTime = Value(row, "StartTime", DateTime.MinValue),
                EndTime = Value(row, "EndTime", DateTime.MinValue),
                AllDay = Value(row, "AllDay", false),
                Label = Value(row, "Label", 0),
                Location = row.Location,
                PercentComplete = Value(row, "PercentComplete", 0),
                RecurrenceInfo = row["RecurrenceInfo"] as string,
                ReminderInfo = row["ReminderInfo"] as string,
                EventType = Value(row, "EventType", 0),
                AssignTo = Value(row, "AssignTo", 0),
                FollowUp = Value(row, "FollowUp", 0),
                Priority = Value(row, "Priority", 0),
                CreateUser = Value(row, "CreateUser", 0),
                CreateDate = Value(row, "CreateDate", DateTime.MinValue),
                ChangeUser = Value(row, "ChangeUser", 0),
                SyncStamp = Value(row, "SyncStamp", DateTime.MinValue),
                HasFiles = Value(row, "HasFiles", false),
                EstimatedDays = Value(row, "EstimatedDays", 0)
            };
        }

        private static T Value<T>(UserTasksDataSet.TasksRow row, string column, T empty)
        {
            object value = row[column];
            return value == null || value == DBNull.Value ? empty : (T)value;
        }

        /// <summary>
        /// Writes the task into a row of the tasks table (its own row, or a new one) and returns
        /// the row. The row keeps its id; the database sets the creation and change stamps.
        /// </summary>
        public UserTasksDataSet.TasksRow Update(UserTasksDataSet.TasksRow row)
        {
            row.ResourceId = ResourceId;
            row.Subject = Subject;
            row.Description = Description;
            row.StartTime = StartTime;
            row.EndTime = EndTime;
            row.AllDay = AllDay;
            row.Label = Label;
            row.Location = Location;
            row.PercentComplete = PercentComplete;
            row["RecurrenceInfo"] = (object)RecurrenceInfo ?? DBNull.Value;
            row["ReminderInfo"] = (object)ReminderInfo ?? DBNull.Value;
            row["EventType"] = EventType;
            row.AssignTo = AssignTo;
            row.FollowUp = FollowUp;
            row.Priority = Priority;
            row.EstimatedDays = EstimatedDays;
            return row;
        }

        public UserTask Clone()
        {
            return (UserTask)MemberwiseClone();
        }

        /// <summary>Copies the task's values of row source into row target (a new row of a tasks table) and returns target.</summary>
        public static UserTasksDataSet.TasksRow Clone(UserTasksDataSet.TasksRow source, UserTasksDataSet.TasksRow target)
        {
            if (source == null)
                return null;
            target.ItemArray = source.ItemArray;
            return target;
        }

        /// <summary>Sets the moment the user is reminded of the task.</summary>
        public void SetReminder(DateTime alertTime)
        {
            ReminderInfo = new XElement("Reminders",
                new XElement("Reminder", new XAttribute("AlertTime", alertTime.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture)))).ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>The moment of the reminder that ReminderInfo holds; null when it holds none.</summary>
        public static DateTime? GetReminder(string reminderInfo)
        {
            if (string.IsNullOrWhiteSpace(reminderInfo))
            {
                return null;
            }
            try
            {
                XElement reminder = XElement.Parse(reminderInfo).Element("Reminder");
                string alertTime = (string)reminder?.Attribute("AlertTime");
                DateTime value;
                if (alertTime != null && DateTime.TryParse(alertTime, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
                {
                    return value;
                }
            }
            catch (System.Xml.XmlException)
            {
            }
            return null;
        }
    }
}
