using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.HtmlEngine;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The e-invoicing notices (022 EInvoicingConfigView, from the settings screen): whether a closed
    /// invoice goes to the customer by e-mail and/or SMS, with which e-mail and SMS layouts and which
    /// document layout, chosen among the sales document layouts. Edited on a copy and stored as the
    /// EInvoicingConfig that EInvoicingUtils reads (GlobalVars.GlobalEInvoicingConfig).
    /// </summary>
    public class EInvoicingConfigViewModel : BindableBase
    {
        private readonly LayoutPresenter _layouts = new LayoutPresenter();

        public EInvoicingConfigViewModel()
        {
            Config.Deserialize(GlobalVars.GlobalEInvoicingConfig.Serialize());
            List<Layout> layouts = _layouts.GetAll(typeof(SalesDocument).GetLayoutPath());
            EmailLayouts = layouts.FindAll(x => x.LayoutType == LayoutTypes.Html);
            SmsLayouts = layouts.FindAll(x => x.LayoutType == LayoutTypes.SMS);
            DocumentLayouts = layouts.FindAll(x => x.LayoutType == LayoutTypes.ListAndLabel);
        }

        public EInvoicingConfig Config { get; } = new EInvoicingConfig();

        public List<Layout> EmailLayouts { get; }

        public List<Layout> SmsLayouts { get; }

        public List<Layout> DocumentLayouts { get; }

        /// <summary>The e-mail (html) or SMS layout chosen is designed in the text engine and stored (a shipped one is only read).</summary>
        public void EditLayout(bool html)
        {
            Layout layout = _layouts.GetLayout(html ? Config.LayoutEmail : Config.LayoutSMS);
            if (layout == null || layout.Internal)
                return;
            if (layout.Content == null)
                _layouts.FillContent(ref layout);
            if (Engine.Design(layout))
                _layouts.Save(layout, false);
        }

        public bool Save()
        {
            if (!new ConfigProvider().Save(Config))
                return false;
            GlobalVars.GlobalEInvoicingConfig = Config;
            return true;
        }
    }
}
