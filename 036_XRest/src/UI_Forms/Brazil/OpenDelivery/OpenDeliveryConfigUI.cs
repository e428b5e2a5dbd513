using Gtk;
using RalnoRa.Entities.Brazil.OpenDelivery;

namespace XRest.UI_Forms.Brazil.OpenDelivery
{
    /// <summary>
    /// The settings form of an Open Delivery platform (99Food): the Keeta form on that platform's
    /// config, manager and extender (the form's title names the extender).
    /// </summary>
    public class OpenDeliveryConfigUI : XRest.UI.Forms.Brazil.Keeta.KeetaConfigUI
    {
        public OpenDeliveryConfigUI(Window parentForm, OpenDeliveryPlatform platform, string formName, string formTitle)
            : base(parentForm, platform, formName, formTitle)
        {
        }
    }
}
