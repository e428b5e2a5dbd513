/*
 * Project form of an extended user task resource: it passes UniversalExtendedResource.Project to
 * the base and holds dates and progress as ready-to-show strings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(38990)]
    public class UserTaskResourceProject : UserTaskResourceExtended
    {
        public UserTaskResourceProject()
        {

        }
        public UserTaskResourceProject(
            UserTaskResource resource,
            int count,
            List<int> resources,
            List<UserBE> allocatedResources,
            DateTime initialDate,
            DateTime finalDate,
            int currentProgress)
            : base(resource, count, resources, allocatedResources, UniversalExtendedResource.Project)
        {
            // DateTime.MinValue means no date and becomes an empty string; otherwise the date has
            // a two-digit day, a two-digit month and a four-digit year, split by the current
            // culture's date separator.
            InitialDate = initialDate == DateTime.MinValue ? "" : initialDate.ToString("dd/MM/yyyy");
            FinalDate = finalDate == DateTime.MinValue ? "" : finalDate.ToString("dd/MM/yyyy");
            // Appends a percent sign, so 40 becomes "40%".
            CurrentProgress = currentProgress.ToString() + "%";
        }

        /// <summary>
        /// Read straight from the wrapped resource held by the base class.
        /// </summary>
        public int DaysPlanned
        {
            get { return _resource.DaysPlanned; }
        }

        public string Belongs
        {
            get { return _resource.Belongs; }
        }

        public string InitialDate { get; private set; }
        public string FinalDate { get; private set; }
        public string CurrentProgress { get; private set; }
    }
}
