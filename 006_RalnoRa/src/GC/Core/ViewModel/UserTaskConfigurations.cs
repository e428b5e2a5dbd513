using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The tasks' settings shared by all users: the categories (the gantt's 11 labels), stored as
    /// one serialized text in ExtraConfigData.
    /// </summary>
    public class UserTaskConfigurations : IExtraConfigData
    {
        public string Id { get; set; } = "UserTasks";

        [JsonIgnore]
        public Type ObjectType
        {
            get { return typeof(UserTaskConfigurations); }
        }

        public List<SchedulerCrmCategoriesBE> UserTaskCategories { get; set; } = new List<SchedulerCrmCategoriesBE>();

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            if (string.IsNullOrEmpty(objectString))
                return false;
            JsonConvert.PopulateObject(objectString, this, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            return true;
        }
    }

    /// <summary>
    /// A user's own tasks settings (Id: the user's id), stored as one serialized text in ExtraConfigData.
    /// </summary>
    public class UserTaskUserConfiguration : IExtraConfigData
    {
        public string Id { get; set; }

        [JsonIgnore]
        public Type ObjectType
        {
            get { return typeof(UserTaskUserConfiguration); }
        }

        /// <summary>The list shows its group panel.</summary>
        public bool ShowGroupPanel { get; set; }

        /// <summary>The navigation also shows the projects whose tasks are all complete.</summary>
        public bool ShowProjectsCompleted { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            if (string.IsNullOrEmpty(objectString))
                return false;
            JsonConvert.PopulateObject(objectString, this);
            return true;
        }
    }
}
