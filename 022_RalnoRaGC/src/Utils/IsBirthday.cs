using System;
using DevExpress.Data.Filtering;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The "IsBirthday([date field])" function of the grids' date filters (CustomDatePopupTemplate,
    /// EntityListView): true when the date falls on today's day and month, whatever its year.
    /// </summary>
    public class IsBirthday : ICustomFunctionOperator
    {
        public string Name => "IsBirthday";

        public static void Register()
        {
            CriteriaOperator.RegisterCustomFunction(new IsBirthday());
        }

        public object Evaluate(params object[] operands)
        {
            if (operands.Length == 0 || !(operands[0] is DateTime date))
                return false;

            return date.Month == DateTime.Today.Month && date.Day == DateTime.Today.Day;
        }

        public Type ResultType(params Type[] operands) => typeof(bool);
    }
}
