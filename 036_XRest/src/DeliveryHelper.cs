/*
 * Keeps the state of one delivery sale in a single shared object, so screens in different
 * containers can read the same customer, address, delivery status record, configuration and
 * counters. Get builds that object on its first call, and the constructor runs ClearVariables.
 * ClearVariables sets references to null, counters to -1 and flags to false, and copies the
 * employee number and delivery configuration from GlobalVars as they stand at that moment. Calling
 * ClearVariables again resets the same object for the next sale. VariablesViewer writes a snapshot
 * of these values to Log, along with values from the DeliveryTabClientHelper and
 * DeliveryTabPaymentHelper singletons and from GlobalVars, each formatted by getLog.
 */
using System;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
    //******************************************************
    //Esta classe é responsavel por centralizar todas as variaveis que podem ser carregadas durante a execução de uma venda
    //com objetivo de que as telas que usem estas variaveis possam resgatar os dados mesmo que estejam em container diferentes
    //******************************************************
    public class DeliveryHelper
    {
        /// <summary>
        /// Set only by Get. Because the constructor is public, code that calls new DeliveryHelper()
        /// directly gets a separate object, and its values are not seen by callers of Get.
        /// </summary>
        private static DeliveryHelper _instance;

        //****************************************************
        //Metodo responsavel por exibir/gerar Log das variaveis da classe
        //****************************************************
        public void VariablesViewer()
        {
            // The whole dump runs in one try block, so an exception from any read or Log.Write
            // ends the dump at that point and the later sections are not written.
            try
            {
                Log.Write("================== LOG ==================");
                // Reading a member of a null object would throw and stop the dump, so each object
                // section checks for null first and writes a single NULL line instead.
                if (CurrentCustomer != null)
                {
                    // getLog(null) returns "NULL", so this line reads "CurrentCustomer != NULL"
                    // and marks that a customer is loaded before its fields are listed.
                    Log.Write("[LOG-Delivery] CurrentCustomer != " + getLog(null));
                    Log.Write("[LOG-Delivery] CurrentCustomer.KeyId = " + getLog(CurrentCustomer.KeyId));
                    Log.Write("[LOG-Delivery] CurrentCustomer.Name = " + getLog(CurrentCustomer.Name));
                    Log.Write("[LOG-Delivery] CurrentCustomer.Phone1 = " + getLog(CurrentCustomer.Phone1));
                    Log.Write("[LOG-Delivery] CurrentCustomer.MobilePhone1 = " + getLog(CurrentCustomer.MobilePhone1));
                }
                else
                {
                    Log.Write("[LOG-Delivery] CurrentCustomer = " + getLog(null));
                }

                Log.Write("================== LOG ==================");
                if (CurrentAddress != null)
                {
                    Log.Write("[LOG-Delivery] CurrentAddress != " + getLog(null));
                    Log.Write("[LOG-Delivery] CurrentAddress.Id = " + getLog(CurrentAddress.Id));
                    Log.Write("[LOG-Delivery] CurrentAddress.DeliveryRegionId = " + getLog(CurrentAddress.DeliveryRegionId));
                    Log.Write("[LOG-Delivery] CurrentAddress.Address = " + getLog(CurrentAddress.Address));
                    Log.Write("[LOG-Delivery] CurrentAddress.Number = " + getLog(CurrentAddress.PortNumber));
                }
                else
                {
                    Log.Write("[LOG-Delivery] CurrentAddress = " + getLog(null));
                }

                Log.Write("================== LOG ==================");
                // TakeAwayInfo lives on DeliveryTabClientHelper, not on this class, and it is
                // fetched through Get() again for each line.
                if (DeliveryTabClientHelper.Get().TakeAwayInfo != null)
                {
                    Log.Write("[LOG-Delivery] DeliveryTabClientHelper.Get().TakeAwayInfo != " + getLog(null));
                    Log.Write("[LOG-Delivery] DeliveryTabClientHelper.Get().TakeAwayInfo.Name = " + getLog(DeliveryTabClientHelper.Get().TakeAwayInfo.Name));
                    Log.Write("[LOG-Delivery] DeliveryTabClientHelper.Get().TakeAwayInfo.Phone = " + getLog(DeliveryTabClientHelper.Get().TakeAwayInfo.Phone));
                    Log.Write("[LOG-Delivery] DeliveryTabClientHelper.Get().TakeAwayInfo.Obs = " + getLog(DeliveryTabClientHelper.Get().TakeAwayInfo.Observation));
                }
                else
                {
                    Log.Write("[LOG-Delivery] DeliveryTabClientHelper.Get().TakeAwayInfo = " + getLog(null));
                }

                Log.Write("================== LOG ==================");
                // These payment values are logged without a null check, and any field that is null
                // shows as NULL through getLog.
                Log.Write("[LOG-Delivery] DeliveryTabPaymentHelper.Get().Subtotal = " + getLog(DeliveryTabPaymentHelper.Get().Subtotal));
                Log.Write("[LOG-Delivery] DeliveryTabPaymentHelper.Get().DeliveryTax = " + getLog(DeliveryTabPaymentHelper.Get().DeliveryTax));
                Log.Write("[LOG-Delivery] DeliveryTabPaymentHelper.Get().Discount = " + getLog(DeliveryTabPaymentHelper.Get().Discount));
                Log.Write("[LOG-Delivery] DeliveryTabPaymentHelper.Get().Total = " + getLog(DeliveryTabPaymentHelper.Get().Total));
                Log.Write("[LOG-Delivery] DeliveryTabPaymentHelper.Get().Exchange = " + getLog(DeliveryTabPaymentHelper.Get().Exchange));
                Log.Write("[LOG-Delivery] DeliveryTabPaymentHelper.Get().Canceled = " + getLog(DeliveryTabPaymentHelper.Get().Canceled));
                Log.Write("[LOG-Delivery] DeliveryTabPaymentHelper.Get().Cpf = " + getLog(DeliveryTabPaymentHelper.Get().Cpf));
                Log.Write("[LOG-Delivery] DeliveryTabPaymentHelper.Get().Observation = " + getLog(DeliveryTabPaymentHelper.Get().Observation));
                Log.Write("[LOG-Delivery] DeliveryTabPaymentHelper.Get().Address = " + getLog(DeliveryTabPaymentHelper.Get().Address));

                Log.Write("================== LOG ==================");
                if (CurrentDeliveryStatusBE != null)
                {
                    Log.Write("[LOG-Delivery] CurrentDeliveryStatusBE != " + getLog(null));
                    Log.Write("[LOG-Delivery] CurrentDeliveryStatusBE.Id = " + getLog(CurrentDeliveryStatusBE.Id));
                    Log.Write("[LOG-Delivery] CurrentDeliveryStatusBE.BoardNumber = " + getLog(CurrentDeliveryStatusBE.BoardNumber));
                    Log.Write("[LOG-Delivery] CurrentDeliveryStatusBE.CustomerAddressId = " + getLog(CurrentDeliveryStatusBE.CustomerAddressId));
                    Log.Write("[LOG-Delivery] CurrentDeliveryStatusBE.CustomerId = " + getLog(CurrentDeliveryStatusBE.CustomerKeyId));
                    Log.Write("[LOG-Delivery] CurrentDeliveryStatusBE.DeliveryEmployeeId = " + getLog(CurrentDeliveryStatusBE.DeliveryEmployeeId));
                    Log.Write("[LOG-Delivery] CurrentDeliveryStatusBE.DeliveryStatus = " + getLog(CurrentDeliveryStatusBE.DeliveryStatus));
                    Log.Write("[LOG-Delivery] CurrentDeliveryStatusBE.DeliveryTaxId = " + getLog(CurrentDeliveryStatusBE.DeliveryTaxId));
                }
                else
                {
                    Log.Write("[LOG-Delivery] CurrentDeliveryStatusBE = " + getLog(null));
                }

                Log.Write("================== LOG ==================");
                // NumberEmployeeUser is the GlobalVars employee number captured at the last reset.
                // -1 in the three counters below is the value ClearVariables gives them, so a
                // logged -1 means they were not set after that reset.
                Log.Write("[LOG-Delivery] NumberEmployeeUser = " + getLog(NumberEmployeeUser));
                Log.Write("[LOG-Delivery] CurrentDeliveryStatusId = " + getLog(CurrentDeliveryStatusId));
                Log.Write("[LOG-Delivery] CurrentDeliveryNumber = " + getLog(CurrentDeliveryNumber));
                Log.Write("[LOG-Delivery] CurrentDeliveryBoard = " + getLog(CurrentDeliveryBoard));
                Log.Write("[LOG-Delivery] EditOrder = " + getLog(EditOrder));

                Log.Write("================== LOG ==================");
                // This can be null if GlobalVars.GlobalDeliveryConfig was null when ClearVariables
                // last ran.
                if (DeliveryConfiguration != null)
                {
                    Log.Write("[LOG-Delivery] DeliveryConfiguration != " + getLog(null));
                    Log.Write("[LOG-Delivery] DeliveryConfiguration.Id = " + getLog(DeliveryConfiguration.Id));
                    Log.Write("[LOG-Delivery] DeliveryConfiguration.PromotionText = " + getLog(DeliveryConfiguration.PromotionText));
                    Log.Write("[LOG-Delivery] DeliveryConfiguration.IsShowPrice = " + getLog(DeliveryConfiguration.IsShowPrice));
                    Log.Write("[LOG-Delivery] DeliveryConfiguration.IsBlockBlackList = " + getLog(DeliveryConfiguration.IsBlockBlackList));
                    Log.Write("[LOG-Delivery] DeliveryConfiguration.IsDefaultPizzaMode = " + getLog(DeliveryConfiguration.IsDefaultPizzaMode));
                    Log.Write("[LOG-Delivery] DeliveryConfiguration.IsFindByCep = " + getLog(DeliveryConfiguration.IsFindByCep));
                    Log.Write("[LOG-Delivery] DeliveryConfiguration.IsShowDeliveryMan = " + getLog(DeliveryConfiguration.IsShowDeliveryMan));
                    Log.Write("[LOG-Delivery] DeliveryConfiguration.IsShowSubitemsMenu = " + getLog(DeliveryConfiguration.IsShowSubitemsMenu));
                    // PriceRules goes through Convert.ToString, so if its type does not override
                    // ToString, the line shows the type name rather than the rules.
                    Log.Write("[LOG-Delivery] DeliveryConfiguration.PriceRules = " + getLog(DeliveryConfiguration.PriceRules));
                }
                else
                {
                    Log.Write("[LOG-Delivery] DeliveryConfiguration = " + getLog(null));
                }


                Log.Write("================== LOG ==================");
                // Only the size of each global list is logged, not its entries.
                if (GlobalVars.GlobalListEntity != null)
                {
                    Log.Write("[LOG-Delivery] GlobalVars.GlobalListEntity.Count = " + getLog(GlobalVars.GlobalListEntity.Count));
                }
                else
                {
                    Log.Write("[LOG-Delivery] GlobalVars.GlobalListEntity = " + getLog(null));
                }

                Log.Write("================== LOG ==================");
                if (GlobalVars.GlobalListDeliveryRegion != null)
                {
                    Log.Write("[LOG-Delivery] GlobalVars.GlobalListDeliveryRegion.Count = " + getLog(GlobalVars.GlobalListDeliveryRegion.Count));
                }
                else
                {
                    Log.Write("[LOG-Delivery] GlobalVars.GlobalListDeliveryRegion = " + getLog(null));
                }

                Log.Write("================== LOG ==================");
                // GlobalVars.GlobalCustomer is kept apart from CurrentCustomer, and both are
                // logged so the two can be compared in one snapshot.
                if (GlobalVars.GlobalCustomer != null)
                {
                    Log.Write("[LOG-Delivery] GlobalVars.GlobalCustomer != " + getLog(null));
                    Log.Write("[LOG-Delivery] GlobalVars.GlobalCustomer.KeyId = " + getLog(GlobalVars.GlobalCustomer.KeyId));
                    Log.Write("[LOG-Delivery] GlobalVars.GlobalCustomer.Name = " + getLog(GlobalVars.GlobalCustomer.Name));
                    Log.Write("[LOG-Delivery] GlobalVars.GlobalCustomer.Vat = " + getLog(GlobalVars.GlobalCustomer.Vat));
                    Log.Write("[LOG-Delivery] GlobalVars.Phone1.Vat = " + getLog(GlobalVars.GlobalCustomer.Phone1));
                    Log.Write("[LOG-Delivery] GlobalVars.MobilePhone1.Vat = " + getLog(GlobalVars.GlobalCustomer.MobilePhone1));
                }
                else
                {
                    Log.Write("[LOG-Delivery] GlobalVars.GlobalCustomer = " + getLog(null));
                }
            }
            catch (Exception ex)
            {
                // The catch logs only the exception message and does not rethrow, so the caller
                // continues even when the dump is cut short.
                Log.Write("[DeliveryControllerUI - VariablesViewer] " + ex.Message);
            }
        }

        //**************************
        //Retorna o texto formatado para impressão de Log
        //**************************
        private string getLog(object obj)
        {
            // Turns any value into log text. Null becomes "NULL" and everything else goes through
            // Convert.ToString. For example, getLog(-1) gives "-1" and getLog(true) gives "True",
            // while numbers with decimals follow the current culture, so 12.5 can print as "12,5".
            if(obj == null)
            {
                return "NULL";
            }
            else
            {
                return Convert.ToString(obj);
            }
        }

        //Armazena o cliente atualmente selecionado em uma venda
        public Entity CurrentCustomer { get; set; }

        //Guarda o endereço atual do cliente
        public EntityAddress CurrentAddress { get; set; }

        //Armazena as informações do cliente atuais de uma venda delivery
        public DeliveryStatusBE CurrentDeliveryStatusBE { get; set; }

        //Armazena a configuração de delivery que o PDV está usando na sessão
        public DeliveryConfigBE DeliveryConfiguration { get; set; }

        //Guarda o número do colaborador responsável por fazer as vendas
        public int NumberEmployeeUser { get; set; }

        //Informa se a venda atual apra edição no caixa próximo do pagamento
        public bool EditOrder { get; set; }
        //Informa se a venda atualmente em edição é uma venda para viagem
        public bool TakeAway { get; set; }

        //Armazena o id do delivery quando já carregado de uma venda Delivery
        public int CurrentDeliveryStatusId { get; set; }

        //Armazena o número do delivery que está sendo exibido
        public int CurrentDeliveryNumber { get; set; }

        //Armazena o número de mesa do delivery atual
        public int CurrentDeliveryBoard { get; set; }

        //Armazena a data de uma venda delivery
        public string CurrentDate { get; set; }

        //------------------------------------
        //Construtor da classe
        //------------------------------------
        public DeliveryHelper()
        {
            // The constructor starts from the same defaults as a reset, so a new object and a
            // cleared one hold the same values.
            ClearVariables();
        }

        //--------------------------------
        //Metodo responsável por limpar todas as variaveis desta classe
        //--------------------------------
        public void ClearVariables()
        {
            // Every property is overwritten here, so nothing from the previous sale survives a
            // reset.
            EditOrder = false;
            // TakeAway is reset here, but VariablesViewer does not log it. That method's take-away
            // section reads TakeAwayInfo from DeliveryTabClientHelper instead.
            TakeAway = false;
            CurrentCustomer = null;
            CurrentAddress = null;
            CurrentDeliveryStatusBE = null;
            // Both values are read from GlobalVars at the moment of the reset. Assigning new
            // values to GlobalVars later does not change these two properties until ClearVariables
            // runs again.
            NumberEmployeeUser = GlobalVars.GlobalEmployeeNumber;
            DeliveryConfiguration = GlobalVars.GlobalDeliveryConfig;
            // -1 is the cleared state for the delivery id, number and board, which keeps it apart
            // from 0.
            CurrentDeliveryStatusId = -1;
            CurrentDeliveryNumber = -1;
            CurrentDeliveryBoard = -1;
            // CurrentDate is cleared to an empty string, not null, and VariablesViewer does not
            // log it.
            CurrentDate = "";            
        }

        //------------------------------
        //Metodo estatico para acesso ao objeto da sessão
        //------------------------------
        public static DeliveryHelper Get()
        {
            // The first call creates the object, and its constructor copies the employee number
            // and delivery configuration from GlobalVars. Whatever GlobalVars holds at that first
            // call is what the instance starts with.
            if (_instance == null)
            {
                _instance = new DeliveryHelper();
            }
            // Every later call returns this same object. Nothing here replaces it, so a new sale
            // is started by calling ClearVariables on it.
            return _instance;
        }
    }
}
