/*
 * Keeps the single TorleDor configuration held in GlobalVars in step with sync operations. Every
 * change first stops the TorleDor service, then alters or reloads the setting, and restarts the
 * service only when the terminal is marked active. Save and Update share one replace path, Delete
 * clears the setting, and GetList exposes it as a list of zero or one item.
 */
using System.Collections;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Service.TorleDor;
using RalnoRa.Utils;

namespace RalnoRa.DataSync.Syncers
{
    public class TorleDorSettingsSynchronizer : InMemoryOperationProvider
    {
        public void Delete(object entity)
        {
            // The null-conditional call skips stopping when no service instance exists.
            TorleDorService.Instance?.Stop();

            GlobalVars.GlobalTorleDorSettings = null;
        }

        public IEnumerable GetList()
        {
            // An absent configuration yields an empty list rather than a list holding null.
            var result = new List<TorleDorConfiguration>();
            if (GlobalVars.GlobalTorleDorSettings != null)
            {
                result.Add(GlobalVars.GlobalTorleDorSettings);
            }
            return result;
        }

        public void ReloadList()
        {
            TorleDorService.Instance?.Stop();
            GlobalVars.LoadTorleDorSettings();
            if (GlobalVars.IsTorleDorActiveOnThisTerminal)
            {
                TorleDorService.Instance?.Start();
            }
        }

        public void Save(object entity)
        {
            ReplaceSettings((TorleDorConfiguration)entity);
        }

        public void Update(object entity)
        {
            ReplaceSettings((TorleDorConfiguration)entity);
        }

        /// <summary>
        /// The service is stopped before the assignment, so any Start that follows runs only after
        /// the new settings are in place.
        /// </summary>
        private void ReplaceSettings(TorleDorConfiguration settings)
        {
            TorleDorService.Instance?.Stop();

            GlobalVars.GlobalTorleDorSettings = settings;
            if (GlobalVars.IsTorleDorActiveOnThisTerminal)
            {
                TorleDorService.Instance?.Start();
            }
        }
    }
}
