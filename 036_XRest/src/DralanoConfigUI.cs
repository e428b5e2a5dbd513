using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// The Dralano part of the online menu link (AirMenuConfig): whether the menu goes to Dralano,
    /// in which of its business models (delivery, take-away) and under which categories.
    /// </summary>
    public class DralanoConfigUI : CommonFormUI
    {
        private readonly AirMenuConfig _config = new AirMenuConfig();
        private readonly CheckButton _isDralano;
        private readonly Dictionary<AirMenuAPI.DralanoEnterpriseType, CheckButton> _models = new Dictionary<AirMenuAPI.DralanoEnterpriseType, CheckButton>();
        private readonly Dictionary<AirMenuAPI.DralanoCategory, CheckButton> _categories = new Dictionary<AirMenuAPI.DralanoCategory, CheckButton>();

        public DralanoConfigUI(Window parent) : base(parent, 500, 560, "XRest.DralanoConfigUI", "Dralano")
        {
            Initialize(FormType.OkCancelForm, false);
            new ConfigProvider().Get(_config);

            _isDralano = GetNewCheckBox("Dralano", -1, true, _config.IsDralano);
            Content.PackStart(_isDralano, false, false, 5);
            foreach (var model in new[] { AirMenuAPI.DralanoEnterpriseType.Delivery, AirMenuAPI.DralanoEnterpriseType.TakeAway })
            {
                _models[model] = GetNewCheckBox(model.ToString(), -1, true, _config.DralanoBusinessModel.Contains(model.ToString()));
                Content.PackStart(_models[model], false, false, 2);
            }
            var categories = new VBox();
            foreach (AirMenuAPI.DralanoCategory category in Enum.GetValues(typeof(AirMenuAPI.DralanoCategory)))
            {
                _categories[category] = GetNewCheckBox(category.GetEnumDisplayName(), -1, true, _config.DralanoCategories.Contains((int)category));
                categories.PackStart(_categories[category], false, false, 2);
            }
            var scroll = new ScrolledWindow();
            scroll.AddWithViewport(categories);
            Content.PackStart(scroll, true, true, 5);
            ShowAll();
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            _config.IsDralano = _isDralano.Active;
            _config.DralanoBusinessModel = _models.Where(m => m.Value.Active).Select(m => m.Key.ToString()).ToList();
            _config.DralanoCategories = _categories.Where(c => c.Value.Active).Select(c => (int)c.Key).ToList();
            new ConfigProvider().Save(_config);
            GlobalVars.GlobalAirMenuConfig = _config;
            Destroy();
        }
    }
}
