using System;
using System.Collections.Generic;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class DeliveryTabClientHelper
    {
        // atributos
        private readonly List<Entity> listCustomers = new List<Entity>();
        /// <summary>
        /// A single shared instance, created lazily by Get(); it keeps listCustomers and
        /// TakeAwayInfo between calls.
        /// </summary>
        private static DeliveryTabClientHelper _instance;
        public TakeAwayInfoBE TakeAwayInfo { get; set; }


        /// <summary>
        /// Constructor da classe
        /// </summary>
        public DeliveryTabClientHelper()
        {
            ClearVariables();
        }

        /// <summary>
        /// Limpa variáveis da classe
        /// </summary>
        public void ClearVariables()
        {
            TakeAwayInfo = null;
        }

        /// <summary>
        /// Get instance
        /// </summary>
        /// <returns></returns>
        public static DeliveryTabClientHelper Get()
        {
            // This lazy creation has no locking, so Get() is expected to be called from the GTK UI
            // thread.
            if (_instance == null)
            {
                _instance = new DeliveryTabClientHelper();
            }
            return _instance;
        }


        /// <summary>
        /// Este método é disparado toda vez que se liberar uma tecla no teclado de busca de telefone
        /// se foi a tecla enter, ele busca o cliente e joga no grid
        /// se for outra tecla, ele limpa o grid
        /// </summary>
        /// <param name="args"></param>
        public void EntryPhoneAction(KeyReleaseEventArgs args, uscDeliveryTabClient win)
        {
            try
            {
                var keyId = win.entryT1Phone.Text;

                if (args.Event.Key == Gdk.Key.Return)
                {
                    // Enter moves to the next tab only when a customer and an address are already
                    // chosen and the field is not empty. Otherwise Enter runs the search.
                    if (DeliveryHelper.Get().CurrentCustomer != null && DeliveryHelper.Get().CurrentAddress != null && !string.IsNullOrEmpty(keyId))
                        win.deliveryUI.GoToTab2();
                    else
                        FindCustomer(keyId, win);
                }
                else
                {
                    // Any other key means the phone text changed, so the earlier customer and
                    // address choice no longer applies and is cleared.
                    DeliveryHelper.Get().CurrentCustomer = null;
                    DeliveryHelper.Get().CurrentAddress = null;
                }
            }
            catch (System.Exception ex)
            {
                Log.Write("[DeliveryTabClientHelper - EntryPhoneAction] " + ex.Message);
            }
        }

        /// <summary>
        /// Ao pressionar uma tecla na tela, o valor da tecla é jogado no campo
        /// </summary>
        /// <param name="button"></param>
        public void KeyboardT1Clicked(object button, uscDeliveryTabClient win)
        {
            try
            {
                // The on-screen key "DEL" removes the last character; on an empty field it does
                // nothing. Every other key appends its text.
                if ((button as KeyBoardButton).Caracter == "DEL")
                {
                    if (win.entryT1Phone.Text != null && win.entryT1Phone.Text != "")
                        win.entryT1Phone.Text = win.entryT1Phone.Text.Remove(win.entryT1Phone.Text.Length - 1);
                }
                else
                    win.entryT1Phone.Text += (button as KeyBoardButton).Caracter;
            }
            catch (System.Exception ex)
            {
                Log.Write("[DeliveryTabClientHelper - KeyboardT1Clicked] " + ex.Message);
            }
        }

        /// <summary>
        /// Busca o cliente com base na entrada
        /// se for idClient busca na lista de cliente na memieria (busca exata)
        /// se nao busca em todos os campos de telefone do cliente
        /// </summary>
        public void FindCustomer(string customerEntry, uscDeliveryTabClient win)
        {
            try
            {
                // listCustomers is shared by the ID and phone lookups, so it is emptied before
                // each search; otherwise results from an earlier search would be shown again.
                listCustomers.Clear();
                if (string.IsNullOrWhiteSpace(customerEntry))
                {
                    NewClientOrAddress(win, null, null);
                    return;
                }

                customerEntry = customerEntry.Trim();

                //verifica se é uma string válida para procurar por id de cliente
                bool clientByIdOk = FindUserById(customerEntry, win);

                //se nao encontrar pelo id então procura por telefone
                if (!clientByIdOk)
                {
                    bool clientByPhoneOk = FindUsersByFone(customerEntry, win);

                    //se nao encontrar pelo Fone... Redireciona para o cadastro do cliente para pegar informação do novo cliente.
                    if (!clientByPhoneOk)
                    {
                        NewClientOrAddress(win, null, null);
                        return;
                    }
                }

                FillCustomerData(listCustomers, win);
            }
            catch (System.Exception ex)
            {
                Log.Write("[DeliveryTabClientHelper - FindCustomer] " + ex.Message);
            }
        }


        /// <summary>
        /// Abre uma janela de busca de cliente e retorna um cliente para a delivery
        /// </summary>
        private void OpenCustomerChooser(uscDeliveryTabClient win)
        {
            var objCustomerChooser = new CustomerChooserUI("", win.parent, true, DialogFlags.Modal, false);
            var response = objCustomerChooser.Run();

            // -3 is Gtk.ResponseType.Accept, meaning a customer was picked; -1 is
            // ResponseType.None, which clears the fields.
            if (response == -3)
            {
                //se tinha desconto, apaga
                if (GlobalVars.GlobalDiscountPercentage > 0 && GlobalVars.GlobalBoardNumber > 1000000)
                {
                    GlobalVars.GlobalDiscountPercentage = 0;
                    ItemsSelectionWT.GetInstance().UpdateDiscounts(GlobalVars.GlobalBoardNumber);
                }

                // The chosen customer is read from GlobalVars.GlobalCustomer after the modal
                // dialog returns.
                FillCustomerData(new List<Entity> { GlobalVars.GlobalCustomer }, win);
            }
            else if (response == -1)
            {
                win.ClearFields();
            }
        }

        public bool FindUserById(string keyId, uscDeliveryTabClient win)
        {
            if (!GlobalVars.GlobalDictionaryEntities.TryGetValue(keyId, out var customer))
            {
                return false;
            }
            listCustomers.Add(customer);
            return true;
        }


        /// <summary>
        /// preenche os grids de cliente e endereços caso tenha achado o cliente pelo telefone
        /// </summary>
        /// <param name="customers"></param>
        private void FillCustomerData(List<Entity> customers, uscDeliveryTabClient win)
        {
            //se ele achou o cliente preenche o primeiro na classe delivery global
            if (customers?.Count >= 1)
            {
                //joga o telefone, mas tentando primeiro a propriedade telefone normal
                win.entryT1Phone.Text = string.IsNullOrEmpty(customers[0].Phone1) ? customers[0].MobilePhone1 : customers[0].Phone1;

                // Only one match is auto-selected as the current customer. With several matches
                // the grid lists them all and the user must pick one, so no customer or address is
                // chosen yet.
                if (customers.Count == 1)
                {
                    DeliveryHelper.Get().CurrentCustomer = customers[0];
                    FillAddressData(customers[0], win);
                }
                else
                {
                    DeliveryHelper.Get().CurrentCustomer = null;
                    FillAddressData(null, win);
                }
            }
            else
            {
                DeliveryHelper.Get().CurrentCustomer = null;
                FillAddressData(null, win);
                // An empty list replaces null so the grid always gets a list.
                customers = new List<Entity>();
            }

            //enche o grid do cliente
            win.gridT1Client.ModifyList(customers);

            //atualiza os labels de resumo...
            UpdateResumeLabels(win);
            // Runs last, so the blacklist check uses the phone text set above.
            ChangeBlackListButtonColor(win, win.entryT1Phone.Text);
        }

        /// <summary>
        /// Preenche grid de endereço
        /// </summary>
        /// <param name="customer"></param>
        private void FillAddressData(Entity customer, uscDeliveryTabClient win)
        {
            var listAddress = new List<EntityAddress>();

            if (customer != null)
            {
                //busca os endereços
                listAddress = GetListAddress(customer);

                //se tem mais que 1 seleciona o primaryAddress
                if (listAddress.Count > 1)
                {
                    // With more than one address, the default shipment address wins over the
                    // primary one; the list is only those addresses that pass the address-type
                    // filter in GetListAddress.
                    DeliveryHelper.Get().CurrentAddress = listAddress.Exists(x => x.DefaultShipmentAddress) ? listAddress.First(x => x.DefaultShipmentAddress) : listAddress.FirstOrDefault(x => x.PrimaryAddress);
                }
                else // se nao seleciona o primeiro
                {
                    DeliveryHelper.Get().CurrentAddress = listAddress.FirstOrDefault();
                }
            }
            else
            {
                DeliveryHelper.Get().CurrentAddress = null;
            }

            win.gridT1Address.ModifyList(listAddress);
        }

        /// <summary>
        /// Busca os usuários com o mesmo telefone     
        /// </summary>
        /// <param name="phoneNumber"></param>
        /// <param name="fromIcBox">True se foi pesquisado através da chamada do IC-Box</param>
        public bool FindUsersByFone(string phoneNumber, uscDeliveryTabClient win, bool fromIcBox = false)
        {
            try
            {
                //procura na lista de clientes os que têm o mesmo telefone
                var customers = new List<Entity>();
                // With an empty number and fromIcBox false, nothing is searched and the result is
                // false. With fromIcBox true, an empty number still counts as handled and opens
                // the new-customer form.
                if (!string.IsNullOrEmpty(phoneNumber) || fromIcBox)
                {
                    if (!string.IsNullOrEmpty(phoneNumber))
                    {
                        // A customer matches if the text equals any of its seven phone fields
                        // exactly, with no trimming or formatting applied to the stored values.
                        // Results are sorted by name so the grid order is stable.
                        customers = GlobalVars.GlobalListEntity.FindAll(l => l.ContactPhone == phoneNumber || l.Phone1 == phoneNumber || l.Phone2 == phoneNumber || l.Phone3 == phoneNumber || l.Phone4 == phoneNumber || l.MobilePhone1 == phoneNumber || l.MobilePhone2 == phoneNumber);
                        customers = customers.OrderBy(x => x.Name).ToList();
                    }

                    // For an IC-Box call this method shows the result itself and returns true. For
                    // a typed search it only adds the matches to listCustomers, and the caller
                    // fills the grids.
                    if (customers.Count == 0 && fromIcBox)
                    {
                        //abre o cadastro de cliente e preenche com o telefone...
                        NewClientOrAddress(win, null, null);
                    }
                    else if (customers.Count > 0 && fromIcBox)
                    {
                        FillCustomerData(customers, win);
                    }
                    else
                    {
                        // Only a typed search with no match returns false, which lets the caller
                        // fall back to the new-customer form.
                        if (customers.Count == 0 && !fromIcBox)
                        {
                            return false;
                        }

                        // se encontrou os registros, adiciona na lista...
                        customers.ForEach(l =>
                        {
                            listCustomers.Add(l);
                        });

                    }

                    return true;
                }
                return false;
            }
            catch (System.Exception ex)
            {
                Log.Write("[DeliveryTabClientHelper - FindUsersByFone] " + ex.Message);
                return false;
            }
        }

        private void ChangeBlackListButtonColor(uscDeliveryTabClient win, string phoneNumber)
        {
            var provider = new DeliveryBlacklistProvider();

            var listBlackList = provider.GetAll(phoneNumber);

            // Green when the phone has no blacklist entries, red when it has at least one.
            if (listBlackList.Count == 0)
            {
                win.btnT1BlackList.LabelBackground = new Gdk.Color(62, 145, 0);
            }
            else
            {
                win.btnT1BlackList.LabelBackground = new Gdk.Color(206, 11, 0);
            }
        }

        /// <summary>
        /// Abre o cadastro rápido de cliente
        /// </summary>
        private void NewClientOrAddress(uscDeliveryTabClient win, Entity customer, List<EntityAddress> address)
        {
            try
            {
                var win2 = new DeliveryCustomerUI(win.parent, "", win.entryT1Phone.Text, customer, address);
                var response = win2.Run();
                // Ok means the form was saved; the returned customer then replaces the current
                // search result.
                if (response == (int)ResponseType.Ok)
                {
                    var customer2 = win2._customer;

                    //joga o telefone, mas tentando primeiro a propriedade telefone normal
                    win.entryT1Phone.Text = string.IsNullOrEmpty(customer2.Phone1) ? customer2.MobilePhone1 : customer2.Phone1;

                    FillCustomerData(new List<Entity> { customer2 }, win);
                    // The flow jumps straight to the next tab only when the saved customer has
                    // exactly one listed address, so no address choice is left to the user.
                    if (DeliveryHelper.Get().CurrentCustomer != null && DeliveryHelper.Get().CurrentAddress != null && win.gridT1Address.DocumentList.Count == 1)
                        win.deliveryUI.GoToTab2();
                }
            }
            catch (System.Exception ex)
            {
                Log.Write("[DeliveryTabClientHelper - NewClientOrAddress] " + ex.Message);
            }
        }

        /// <summary>
        /// Preenche os labels resumo No Painel de Cliente
        /// </summary>
        private void UpdateResumeLabels(uscDeliveryTabClient win)
        {
            try
            {
                var listEnderecos = win.gridT1Address.DocumentList;

                // Each label starts from its "not chosen" text and is then overwritten below with
                // the customer and address values that are set.
                win.labelT1Phone.Text = "  " + Language.Translate(4264) + ": " + win.entryT1Phone.Text;
                win.labelT1Name.Text = "  " + Language.Translate(4291) + ": (" + Language.Translate(20262) + ")";
                win.labelT1Observation.Text = "  " + Language.Translate(10154) + ": (" + Language.Translate(20262) + ")";
                win.labelT1Address.Text = "  " + Language.Translate(2504) + ": (" + Language.Translate(20262) + ")";

                if (DeliveryHelper.Get().CurrentCustomer != null)
                {
                    win.labelT1Name.Text = "  " + Language.Translate(4291) + ": " + DeliveryHelper.Get().CurrentCustomer.Name;
                    win.labelT1Observation.Text = "  " + Language.Translate(10154) + ": " + DeliveryHelper.Get().CurrentCustomer.Obs;
                    // The occurrence label is only written when a customer is current, so it keeps
                    // its earlier text when no customer is set.
                    win.labelT1Occurrence.Text = "  " + DeliveryHelper.Get().CurrentCustomer.DeliveryOccurrence;
                }

                if (DeliveryHelper.Get().CurrentAddress != null)
                {
                    win.labelT1Address.Text = "  " + Language.Translate(2504) + ": " + DeliveryHelper.Get().CurrentAddress.Address;
                }
                else if (listEnderecos != null)
                {
                    if (DeliveryHelper.Get().CurrentCustomer != null && listEnderecos.Count == 0)
                    {
                        win.labelT1Address.Text = "  " + Language.Translate(2504) + ": (" + Language.Translate(20264) + ")";
                    }
                    else if (DeliveryHelper.Get().CurrentCustomer != null && listEnderecos.Count > 1)
                    {
                        win.labelT1Address.Text = "  " + Language.Translate(2504) + ": (" + Language.Translate(20265) + ")";
                    }
                    else
                    {
                        win.labelT1Address.Text = "  " + Language.Translate(2504) + ": (" + Language.Translate(20262) + ")";
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Write("[DeliveryTabClientHelper - UpdateResumeLabels] " + ex.Message);
            }
        }

        /// <summary>
        /// Busca a lista de endereços
        /// </summary>
        /// <returns></returns>
        private List<EntityAddress> GetListAddress(List<Entity> listCustomer)
        {
            try
            {
                var listAddress = new List<EntityAddress>();
                if (listCustomer != null)
                {
                    var idAddressType = DeliveryHelper.Get().DeliveryConfiguration.IdAddressType;
                    // An address type of -1 takes every address of every customer; any other value
                    // keeps addresses of that type plus primary addresses, so a customer's primary
                    // address is always offered.
                    if (idAddressType == -1) //todos os endereços
                        listCustomer.Select(l => l.AllAddressList).ToList().ForEach(l => l.ForEach(a => listAddress.Add(a)));
                    else
                        listCustomer.Select(l => l.AllAddressList).ToList().ForEach(l => l.Where(x => x.AddressType == idAddressType || x.PrimaryAddress).ToList().ForEach(a => listAddress.Add(a)));
                }
                return listAddress;
            }
            catch (System.Exception ex)
            {
                Log.Write("[DeliveryTabClientHelper - GetListAddress] " + ex.Message);
                return new List<EntityAddress>();
            }
        }

        /// <summary>
        /// Busca a lista de endereços de um cliente só: param de entrada é um Entity
        /// </summary>
        private List<EntityAddress> GetListAddress(Entity customer) => GetListAddress(new List<Entity>{customer});
        #region eventos de click nos grids e nos botões
        /// <summary>
        /// Ao selecionar um cliente do grid cliente, este método atualiza o currentCustomer
        /// </summary>
        public void OnGridClienteCursorChanged(uscDeliveryTabClient win)
        {
            //coloca documento selecionado na variavel global
            DeliveryHelper.Get().CurrentCustomer = win.gridT1Client.GetSelectedDocument();
            FilterAddressFromCustomer(win);
        }

        /// <summary>
        /// Ao selecionar um cliente, preenche o grid de endereços desse cliente.
        /// </summary>
        private void FilterAddressFromCustomer(uscDeliveryTabClient win)
        {
            try
            {
                var customerSelected = win.gridT1Client.GetSelectedDocument();
                if (customerSelected != null)
                {
                    FillAddressData(customerSelected, win);
                    UpdateResumeLabels(win);
                }
            }
            catch (System.Exception ex)
            {
                Log.Write("[DeliveryTabClientHelper - FilterAddressFromCustomer] " + ex.Message);
            }
        }

        /// <summary>
        /// Ao selecionar um endereço do grid de Endereço, este método atualiza o CurrentAddress
        /// </summary>
        public void OnGridAddressCursorChanged(uscDeliveryTabClient win)
        {
            //coloca documento selecionado na variavel global
            DeliveryHelper.Get().CurrentAddress = win.gridT1Address.GetSelectedDocument();

            //atualiza o em tela do label na tela...
            UpdateResumeLabels(win);
        }

        /// <summary>
        /// Botão Atendimento Rápido (se clicado busca o cliente id 0) e atualiza o painel de cliente
        /// </summary>
        public void OnButtonDefaultCustumerClicked(uscDeliveryTabClient win)
        {
            // TakeAway is set before the dialog opens and stays set even if the dialog is
            // cancelled.
            DeliveryHelper.Get().TakeAway = true;

            //classe para puxar o cliente atendimento rápido e selecionar a rota
            var win2 = new DeliveryTakeAwayInfoUI(win.parent);

            var response = win2.Run();
            if (response == -3)
            {
                TakeAwayInfo = new TakeAwayInfoBE();
                // The object made on the line above is replaced right away by the dialog's own
                // TakeAwayInfo.
                TakeAwayInfo = win2.TakeAwayInfo;
                // The quick take-away customer is looked up with the key "0" through the normal
                // search, and then the flow moves on to the next tab.
                FindCustomer("0", win);
                win.deliveryUI.GoToTab2();
            }

        }

        /// <summary>
        /// Botão adicionar um novo cliente dispara essa ação
        /// </summary>
        public void OnButtonAddClientClicked(uscDeliveryTabClient win)
        {
            // When the grid already lists customers, their filtered addresses are passed to the
            // new-customer form.
            if (win.gridT1Client.DocumentList.Count > 0)
            {
                NewClientOrAddress(win, null, GetListAddress(win.gridT1Client.DocumentList));
            }
            else
            {
                NewClientOrAddress(win, null, null);
            }
        }

        /// <summary>
        /// Botão modificar o cliente dispara essa ação
        /// </summary>
        public void OnButtonModifyClientClicked(uscDeliveryTabClient win)
        {
            if (DeliveryHelper.Get().CurrentCustomer != null)
            {
                NewClientOrAddress(win, DeliveryHelper.Get().CurrentCustomer, GetListAddress(DeliveryHelper.Get().CurrentCustomer));
            }
        }

        /// <summary>
        /// Botão Ok, dispara essa ação
        /// </summary>
        public bool ValidateTabClient(uscDeliveryTabClient win)
        {
            try
            {
                var response = false;

                var config = DeliveryHelper.Get().DeliveryConfiguration;

                // With blacklist blocking on, a blacklisted phone stops validation before any
                // other check.
                if (config.IsBlockBlackList && new DeliveryBlacklistProvider().GetAll(win.entryT1Phone.Text).Count > 0)
                {
                    MessageDG.ShowExclamation(win.parent, Language.Translate(20263), Language.Translate(20266));
                    return response;
                }

                //se nao tem numero nem endereço, mostra msg de erro ao lado do telefone
                if (string.IsNullOrEmpty(win.entryT1Phone.Text) && DeliveryHelper.Get().CurrentCustomer == null)
                {
                    MessageDG.ShowExclamation(win.parent, Language.Translate(20272), Language.Translate(20267));
                }
                //se nao tem cliente, msg de erro no grid cliente
                else if (DeliveryHelper.Get().CurrentCustomer == null)
                {
                    MessageDG.ShowExclamation(win.parent, Language.Translate(20272), Language.Translate(20268));
                }
                //se nao tem endereço msg de erro no grid endereco
                else if (DeliveryHelper.Get().CurrentAddress == null)
                {
                    MessageDG.ShowExclamation(win.parent, Language.Translate(20272), Language.Translate(20269));
                }
                //se nao tem lista de regiao, ou estava vazia msg de erro no grid endereco
                else if (GlobalVars.GlobalListDeliveryRegion.Count == 0)
                {
                    MessageDG.ShowExclamation(win.parent, Language.Translate(20272), Language.Translate(20271));
                }
                //se nao tem bairro configurado msg de erro no grid endereco
                else if (config != null && config.ForceUseDeliveryRegion && config.DefaultDeliveryRegion == 0)
                {
                    //achou o bairro ? se nao trava
                    if (GlobalVars.GlobalListDeliveryRegion.Find(l => l.Id == DeliveryHelper.Get().CurrentAddress.DeliveryRegionId) == null)
                    {
                        MessageDG.ShowExclamation(win.parent, Language.Translate(65), Language.Translate(20270));
                    }
                    else
                    {
                        response = true;
                    }
                }
                else
                {
                    response = true;
                }

                return response;
            }
            catch (System.Exception ex)
            {
                Log.Write("[DeliveryTabClientHelper - GoToTab2] " + ex.Message);
                return false;
            }
        }


        /// <summary>
        /// Disparado no botão Black List
        /// </summary>
        public void BlackList(uscDeliveryTabClient win)
        {
            var win2 = new DeliveryBlackListUI(win.entryT1Phone.Text, win.parent, DialogFlags.DestroyWithParent);
            win2.Modal = true;
            win2.Show();
        }

        public void OnButtonFindByPhoneClicked(string keyId, uscDeliveryTabClient win)
        {
            // The ID and phone buttons clear the shared list themselves because they call the
            // lookups directly instead of going through FindCustomer.
            listCustomers.Clear();
            if (FindUsersByFone(keyId, win))
            {
                FillCustomerData(listCustomers, win);
            }
            else
            {
                NewClientOrAddress(win, null, null);
            }
        }

        public void OnButtonFindByIDClicked(string keyId, uscDeliveryTabClient win)
        {
            listCustomers.Clear();
            if (FindUserById(keyId, win))
            {
                FillCustomerData(listCustomers, win);
            }
            else
            {
                // When no ID matches, the customer chooser opens, while a failed phone search
                // opens the new-customer form.
                OpenCustomerChooser(win);
            }
        }

        #endregion
    }
}
