/*
 * Sends every employee to a Bizerba scale's operator file as an operator record. Execute checks
 * the scale settings and then the service, like the other send functions, and returns at the first
 * failure. Otherwise GetListOperators builds the list, and a BizerbaManager bound to the operator
 * file sends it.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales
{
    public class BizerbaSendOperatorsFunction : IListableScaleFunction
    {
        public string Id => "BizerbaSendOperators";
        public string Name => Language.Translate(46851);
        public string Description => Language.Translate(46852);
        public string ExtraData { get; set; }

        public FunctionResponse<ScaleResponse> Execute(Guid scaleGuid)
        {
            var result = new FunctionResponse<ScaleResponse>(true);

            result.Merge(BizerbaUtils.GetBizerbaSettings(scaleGuid, out var scale));
            if (!result.Success)
            {
                return result;
            }

            result.Merge(BizerbaUtils.VerifyService(scale.InstallationPath));
            if (!result.Success)
            {
                return result;
            }

            var listOperators = GetListOperators();
            var bizerbaManager = new BizerbaManager<BizerbaOperator>(scale.InstallationPath, BizerbaScale.OperatorFileName);
            result.Merge(bizerbaManager.SendData(listOperators));

            return result;
        }

        /// <summary>
        /// Operator ids count up from 1 in the order of the global employee list instead of coming
        /// from employee data. Three employees get 1, 2 and 3, and a change in list order renumbers
        /// them. Names lose their diacritics, and every flag is No except PriceOverwrite.
        /// </summary>
        private List<BizerbaOperator> GetListOperators()
        {
            var listOperators = new List<BizerbaOperator>();

            var id = 1;
            foreach (var user in GlobalVars.GlobalListEmployee)
            {
                var op = new BizerbaOperator
                {
                    Status = BizerbaStatus.CreateChange,
                    Id = id,
                    Name = Utils.Utils.RemoveDiacritics(user.Name),
                    DiscountFlag = BizerbaYesNo.No,
                    CancellationFlag = BizerbaYesNo.No,
                    State = BizerbaYesNo.No,
                    PersonalDiscount = BizerbaYesNo.No,
                    Drawer = BizerbaYesNo.No,
                    Password = BizerbaYesNo.No,
                    PrioritOverwrite = BizerbaYesNo.No,
                    PriceOverwrite = BizerbaYesNo.Yes,
                    TrainingMode = BizerbaYesNo.No,
                    Title = "Sr/Sra"
                };
                listOperators.Add(op);
                id++;
            }

            return listOperators;
        }
    }
}
