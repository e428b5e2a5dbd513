/*
 * Holds a ConfigurationModel reference that other code reads and replaces through Configuration;
 * the constructor leaves it null.
 */
using Gdk;
using Gtk;

namespace AlriMex.Controller {
	public class ConfigurationController {

		private Model.ConfigurationModel configuration;

        public Model.ConfigurationModel Configuration
        {
            get { return configuration; }
            set { configuration = value; }
        }

        public ConfigurationController()
        {
		}
	}
}
