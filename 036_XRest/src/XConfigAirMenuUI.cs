using System;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// The online menu link (AirMenuConfig): the terminal that runs it, the account and the
    /// enterprise, how the menu is exported, its prices and taxes and how orders come in. The
    /// account is checked with the service before an active link is saved; the menus are sent and
    /// fetched from here through AirMenuSyncUI.
    /// </summary>
    public class XConfigAirMenuUI : CommonFormUI
    {
        private readonly AirMenuConfig _config = new AirMenuConfig();
        private readonly EntryXD _terminal, _user, _password, _enterprise, _priceLine, _menuPriceLine, _defaultTax, _alternativeTax, _zone;
        private readonly ComboBox _exportMode, _restaurantMode;
        private readonly CheckButton _usePriceItem, _observationAsDescription, _favoritesAsDayMenu, _createItem, _confirmation, _openInDelivery,
            _digitalMenu, _customerOrder, _customerOrderConfirmation, _tableReservation, _beep;

        public XConfigAirMenuUI(Window parent) : base(parent, 700, 620, "XRest.XConfigAirMenuUI", "AirMenu")
        {
            Initialize(FormType.OkCancelForm);
            new ConfigProvider().Get(_config);

            var form = new Table(11, 2, false) { RowSpacing = 4, ColumnSpacing = 8 };
            uint row = 0;
            void Line(string caption, Widget widget)
            {
                form.Attach(GetNewLabel(caption), 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
                form.Attach(widget, 1, 2, row, row + 1);
                row++;
            }
            Line("Terminal", _terminal = GetNewEntryInt(_config.Terminal == 0 ? IniFile.Terminal : _config.Terminal));
            Line("Utilizador", _user = GetNewEntryText(_config.LoginData.username ?? string.Empty));
            Line("Senha", _password = GetNewEntryText(_config.LoginData.password ?? string.Empty));
            _password.Visibility = false;
            Line("Empresa", _enterprise = GetNewEntryText(_config.EnterpriseId ?? string.Empty));
            Line("Exportação", _exportMode = EnumCombo(typeof(ExportModes), (int)_config.ExportMode));
            Line("Restaurante", _restaurantMode = EnumCombo(typeof(RestaurantMode), (int)_config.RestaurantMode));
            Line("Linha de preço", _priceLine = GetNewEntryInt(_config.PriceLine));
            Line("Linha de preço dos menus", _menuPriceLine = GetNewEntryInt(_config.MenuPriceLine));
            Line("Taxa", _defaultTax = GetNewEntryInt(_config.DefaultTax));
            Line("Taxa alternativa", _alternativeTax = GetNewEntryInt(_config.AlternativeTaxId));
            Line("Zona", _zone = GetNewEntryInt(_config.ZoneId));
            Content.PackStart(form, false, false, 5);

            var flags = new Table(6, 2, true);
            int flag = 0;
            CheckButton Flag(string caption, bool value)
            {
                var check = GetNewCheckBox(caption, -1, true, value);
                flags.Attach(check, (uint)(flag % 2), (uint)(flag % 2 + 1), (uint)(flag / 2), (uint)(flag / 2 + 1));
                flag++;
                return check;
            }
            _usePriceItem = Flag("Usar preço do artigo", _config.UsePriceItem);
            _observationAsDescription = Flag("Observação como descrição", _config.UseObservationAsDescription);
            _favoritesAsDayMenu = Flag("Favoritos como menu do dia", _config.SendFavoritesAsDayMenu);
            _createItem = Flag("Criar artigos", _config.CreateItem);
            _confirmation = Flag("Confirmar pedidos", _config.Confirmation);
            _openInDelivery = Flag("Abrir em entregas", _config.OpenInDelivery);
            _digitalMenu = Flag("Menu digital", _config.AllowDigitalMenu);
            _customerOrder = Flag("Pedidos no menu digital", _config.AllowCustomerOrderOnDigitalMenu);
            _customerOrderConfirmation = Flag("Confirmar pedidos do menu digital", _config.CustomerOrderOnDigitalMenuConfirmation);
            _tableReservation = Flag("Reservas", _config.AllowTableReservation);
            _beep = Flag("Aviso sonoro", _config.BeepOnNewOrder);
            Content.PackStart(flags, false, false, 5);

            var sync = GetNewButton("Sincronizar");
            sync.Clicked += delegate { Synchronize(); };
            ContentButtons.PackStart(sync, false, false, 5);
            ShowAll();
        }

        private ComboBox EnumCombo(Type enumType, int value)
        {
            var combo = GetNewCombo();
            var values = Enum.GetValues(enumType);
            for (int i = 0; i < values.Length; i++)
            {
                combo.AppendText(((Enum)values.GetValue(i)).GetEnumDisplayName());
                if ((int)values.GetValue(i) == value)
                    combo.Active = i;
            }
            return combo;
        }

        private void ReadForm()
        {
            _config.Terminal = _terminal.GetInteger();
            _config.LoginData.username = _user.Text.Trim();
            _config.LoginData.password = _password.Text;
            _config.EnterpriseId = _enterprise.Text.Trim();
            _config.ExportMode = (ExportModes)Enum.GetValues(typeof(ExportModes)).GetValue(Math.Max(0, _exportMode.Active));
            _config.RestaurantMode = (RestaurantMode)Enum.GetValues(typeof(RestaurantMode)).GetValue(Math.Max(0, _restaurantMode.Active));
            _config.PriceLine = _priceLine.GetInteger();
            _config.MenuPriceLine = _menuPriceLine.GetInteger();
            _config.DefaultTax = _defaultTax.GetInteger();
            _config.AlternativeTaxId = _alternativeTax.GetInteger();
            _config.ZoneId = _zone.GetInteger();
            _config.UsePriceItem = _usePriceItem.Active;
            _config.UseObservationAsDescription = _observationAsDescription.Active;
            _config.SendFavoritesAsDayMenu = _favoritesAsDayMenu.Active;
            _config.CreateItem = _createItem.Active;
            _config.Confirmation = _confirmation.Active;
            _config.OpenInDelivery = _openInDelivery.Active;
            _config.AllowDigitalMenu = _digitalMenu.Active;
            _config.AllowCustomerOrderOnDigitalMenu = _customerOrder.Active;
            _config.CustomerOrderOnDigitalMenuConfirmation = _customerOrderConfirmation.Active;
            _config.AllowTableReservation = _tableReservation.Active;
            _config.BeepOnNewOrder = _beep.Active;
        }

        /// <summary>The service's session for the account typed, or null (told) when it refuses it.</summary>
        private AirMenuAPI Connect()
        {
            try
            {
                return new AirMenuAPI(_config.LoginData.username, _config.LoginData.password) { EnterpriseId = _config.EnterpriseId };
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, ex.Message);
                return null;
            }
        }

        private void Synchronize()
        {
            ReadForm();
            AirMenuAPI api = Connect();
            if (api != null)
                new AirMenuSyncUI(this, api, _config);
        }

        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            ReadForm();
            if (_config.ExportMode != ExportModes.Disabled && Connect() == null)
                return;
            new ConfigProvider().Save(_config);
            GlobalVars.GlobalAirMenuConfig = _config;
            Destroy();
        }
    }
}
