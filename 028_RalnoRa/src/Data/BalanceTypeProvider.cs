/*
 * Supplies a fixed list of two balance types, with Id 1 short-coded "D" and Id 2 short-coded "C",
 * and descriptions looked up through Language.Translate.
 */
using System.Collections.Generic;
using System.Web;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public class BalanceTypeProvider
    {
        #region Constructor

        public BalanceTypeProvider()
        {
        }

        #endregion  

        #region Methods

        public List<BalanceType> GetAll()
        {
            return BalanceTypes;
        }

        #endregion

        #region Properties

        public List<BalanceType> BalanceTypes
        {
            get
            {
                List<BalanceType> list = new List<BalanceType>();

                // Each read of BalanceTypes builds new objects, so changes a caller makes to the
                // returned list or its items do not carry into later calls.
                list.Add(new BalanceType() { Id = 1, Description = Language.Translate(34369), SmallDescription = "D" });
                list.Add(new BalanceType() { Id = 2, Description = Language.Translate(34370), SmallDescription = "C" });

                return list;
            }
        }

        #endregion
    }
}
