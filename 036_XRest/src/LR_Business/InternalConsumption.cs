/*
 * Checks and runs an internal-consumption close of a board's document. A caller supplies the
 * document view and the callbacks through the Setup methods and the inputs through SetData. It
 * then calls CanExecute, which throws on the first rule that fails, and Execute, which applies the
 * customer, sends the board, refreshes the view and closes the account through the callbacks.
 * Execute uses each delegate and the view without a null check, so every Setup call must come
 * first.
 */
using System;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Business;

namespace XRest.LR_Business
{
    public class InternalConsumption
    {
        private IDocumentVisualization _visualization;
        private Action _documentInfoUpdater;
        private Action _gridUpdater;
        private Action<Entity> _setCustomerCallback;
        private Action<int, int, bool, bool> _enviaCallback;
        private Action<int, int, PaymentTypeBE, bool, int, Entity> _fcontaCallback;

        /// <summary>
        /// Being a struct, SetData stores its own copy of the inputs, but User, Customer and the
        /// other reference members still point at the caller's objects.
        /// </summary>
        private InternalConsumptionData _data;

        public void SetupDocumentVisualization(IDocumentVisualization visualization)
        {
            _visualization = visualization;
        }

        public void SetupDocumentInfoCallback(Action updateDocumentInformationSummary)
        {
            _documentInfoUpdater = updateDocumentInformationSummary;
        }

        public void SetupUpdateGridCallback(Action updateGrid)
        {
            _gridUpdater = updateGrid;
        }

        public void SetupSetCustomerCallback(Action<Entity> setCustomerCallback)
        {
            _setCustomerCallback = setCustomerCallback;
        }

        public void SetupEnviaCallback(Action<int, int, bool, bool> enviaCallback)
        {
            _enviaCallback = enviaCallback;
        }

        public void SetupFcontaCallback(Action<int, int, PaymentTypeBE, bool, int, Entity> fcontaCallback)
        {
            _fcontaCallback = fcontaCallback;
        }

        public void SetData(InternalConsumptionData data)
        {
            _data = data;
        }

        /// <summary>
        /// Never returns false: it returns true or throws an Exception whose message is the
        /// translated reason. User is checked for null before its InternalConsumption flag is read,
        /// and DocumentType before its limit is used.
        /// </summary>
        public bool CanExecute()
        {
            if (SolroMex.XDProduct == XDProducts.XDEmpty || SolroMex.XDProduct == XDProducts.XDPortal || SolroMex.XDProduct == XDProducts.XDMobile)
            {
                throw new Exception(Language.Translate(14124));
            }

            if(!FunctionValidation.ValidateFunctionActiveProtection())
            {
                throw new Exception(SolroMex.GetActiveProtectionRestrictionMessage());
            }

            if (_data.BoardNumber <= 0)
            {
                throw new Exception(Language.Translate(14437));
            }

            if (_data.User == null)
            {
                throw new Exception(Language.Translate(14436));
            }

            if (!_data.User.InternalConsumption)
            {
                throw new Exception(Language.Translate(14438));
            }

            if (_data.Customer == null)
            {
                throw new Exception(Language.Translate(14440));
            }

            if (_data.PaymentType == null)
            {
                throw new Exception(Language.Translate(14439));
            }

            if (_data.DocumentType == null)
            {
                throw new Exception(Language.Translate(5014));
            }

            // Full fiscal data is required only when the total exceeds the limit rounded to two
            // decimals. With a limit of 100.004, which rounds to 100.00, a total of 100.01 needs
            // the data and a total of 100.00 does not.
            if (Math.Round(_data.DocumentType.FullInfoLimit, 2) < _visualization.VirtualTotal)
            {
                if (!EntityValidator.CustomerMeetsFullFiscalDataRequirements(_data.Customer))
                {
                    throw new Exception(Language.Translate(14441));
                }
            }

            return true;
        }

        public void Execute()
        {
            var systemCustomer = GlobalVars.GlobalCustomer ?? new EntityProvider().Get("0");
            // Computed before the price line is touched and handed to ReloadAndRecalculateAll
            // further down.
            var haveSameDiscounts = EntityDiscounts.AreTheSameFor(systemCustomer, _data.Customer);
            // Customer is a reference type, so setting PriceLine changes the object the callbacks
            // receive. The original value is kept here and written back at the end. With PriceLine
            // 0 and ICPriceLine 3, the callbacks see 3 and the customer holds 0 again afterwards.
            var priceLine = _data.Customer.PriceLine;
            if (_data.Customer.PriceLine <= 0)
            {
                _data.Customer.PriceLine = GlobalVars.GlobalXConfigBE.ICPriceLine;
            }
            _setCustomerCallback(_data.Customer);

            if (SolroMex.XDProgram != XDProg.XDServer)
            {
                _enviaCallback(_data.BoardNumber, _data.User.Id, true, _data.IsExternalDevice);
            }

            // For an external device the local view, summary and grid are left untouched.
            if(!_data.IsExternalDevice)
            {
                _visualization.ReloadAndRecalculateAll(true, haveSameDiscounts);
                _documentInfoUpdater();
                _gridUpdater();
            }

            _fcontaCallback(_data.BoardNumber, GlobalVars.GlobalEmployeeNumber, _data.PaymentType, _data.IsExternalDevice, 1, _data.Customer);

            _data.Customer.PriceLine = priceLine;
        }

        /// <summary>
        /// MemberwiseClone copies the delegates and the _data struct, so the clone shares the view,
        /// the callbacks and the customer and user objects with this instance.
        /// </summary>
        public InternalConsumption Clone()
        {
            return (InternalConsumption)MemberwiseClone();
        }
    }

    public struct InternalConsumptionData
    {
        public int BoardNumber { get; set; }
        public UserBE User { get; set; }
        public Entity Customer { get; set; }
        public XConfigDocumentsTypesBE DocumentType { get; set; }
        public PaymentTypeBE PaymentType { get; set; }
        public bool IsExternalDevice { get; set; }
    }
}
