using System;
using RalnoRa.Data;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The flag reports whether the save succeeded.
    /// </summary>
    public delegate void SaveEventHandler(bool result);

    public interface IAppTaskScheduler
    {
        event SaveEventHandler OnTaskSaved;
        /// <summary>
        /// The task type this scheduler handles; SaveTaskData receives BaseAppTask instances of it.
        /// </summary>
        Type TaskType
        {
            get;
        }

        void SaveTaskData(BaseAppTask appTask);
    }
}
