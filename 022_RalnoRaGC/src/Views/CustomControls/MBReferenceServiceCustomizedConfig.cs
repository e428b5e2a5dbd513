/*
 * Opens the configuration dialog for the customized reference service and returns the same
 * settings object, which the dialog binds to and edits in place, or null when cancelled.
 */
using System;
using System.Windows;
using RalnoRa.Plugins;
using static RalnoRa.Plugins.MBReferenceServiceCustomized;

namespace RalnoRa.GC.Views.CustomControls
{
    public class MBReferenceServiceCustomizedConfig : IMBReferenceServiceCustomizedConfig
    {
        private MBReferenceServiceCustomizedSettings _settings;

        public MBReferenceServiceCustomizedSettings Show(MBReferenceServiceCustomizedSettings settings, object parent)
        {
            _settings = settings;

            // A null dialog result counts as accepted.
            if(new MBReferenceServiceCustomizedConfigView(this).ShowDialog() ?? true) { return _settings; }

            return null;
        }


        /// <summary>
        /// Obtiene los parámetros de configuración.
        /// </summary>
        public MBReferenceServiceCustomizedSettings Settings { get { return _settings; } }
    }
}
