/*
 * Opens the custom reference settings dialog and hands those settings to it through the Settings
 * property. It returns them only when the dialog ends with Ok, and returns null otherwise.
 */
using XRest;
using Gtk;
using RalnoRa.Plugins;
using System.ComponentModel.Composition;

namespace XRest
{
	public class MBReferenceServiceCustomizedConfig:
		RalnoRa.Plugins.MBReferenceServiceCustomized.IMBReferenceServiceCustomizedConfig
	{
		MBReferenceServiceCustomizedSettings _settings;

	
		public MBReferenceServiceCustomizedSettings Show (MBReferenceServiceCustomizedSettings settings, object parent)
		{
			_settings = settings;
			var ui = new MBReferenceServiceCustomizedConfigUI (this, parent);
			ui.Run ();
			if (ui.Response == MessageDG.MessageResponse.Ok) {
				return _settings;
			}
			return null;
		}

		public MBReferenceServiceCustomizedSettings Settings {
			get {
				return _settings;
			}
		}
	}
}
