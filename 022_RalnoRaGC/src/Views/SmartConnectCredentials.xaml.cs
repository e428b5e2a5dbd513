/*
 * User control that exposes a credentials object, the global terminal list and display labels for
 * connection types as properties for its XAML to bind to. The constructor stores the credentials
 * and builds the label dictionary before loading the layout.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for SmartConnectCredentials.xaml
    /// </summary>
    public partial class SmartConnectCredentials : UserControl
    {
        private TorveVoCredentials _credentials;
        private Dictionary<SmartConnectionType, string> _SmartConnectionTypes;
        /// <summary>
        /// The ref argument is read once into the field; the constructor never assigns to it.
        /// </summary>
        public SmartConnectCredentials(ref TorveVoCredentials credentials)
        {
            _credentials = credentials;
            // Built before InitializeComponent so the dictionary already exists when the XAML
            // reads SmartConnectionTypes. The values are the text shown to the user for each
            // connection type.
            _SmartConnectionTypes = new Dictionary<SmartConnectionType, string>
            {
                { SmartConnectionType.XDOrders, "XD Orders" },
                { SmartConnectionType.XDItems, "XD Items" },
                { SmartConnectionType.KitchenDisplay, "Ecrã de Cozinha" },
                { SmartConnectionType.WebAPI, "XD Web API" }
            };
            InitializeComponent();
        }


        public TorveVoCredentials Credentials
        {
            get { return _credentials; }
            set { _credentials = value; }
        }

        public List<TerminalIdentification> Terminals
        {
            // Returns the global list on every read instead of a copy taken at construction.
            get { return GlobalVars.GlobalListTerminals; }
        }

        public Dictionary<SmartConnectionType, string> SmartConnectionTypes
        {
            get { return _SmartConnectionTypes; }
        }
    }
}
