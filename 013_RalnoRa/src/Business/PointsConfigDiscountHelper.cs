using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public static class PointsConfigDiscountHelper{

        /// <summary>
        /// Tiers are keyed by Points, not Id. An update whose Points matches no tier is dropped
        /// silently, and new tiers are always appended at the end.
        /// </summary>
        public static void SaveToList(PointsConfigDiscount value, bool isNew)
        {//isnew, é na teoria sempre o ultimo 
            //Quando se insere no meio da lista, pode haver sitios onde não esta atualizado 
            if (isNew)
            {
                GlobalVars.GlobalPointSystemSettings.ConfigDiscountList.Add(value);
            }
            else {
                int i = GlobalVars.GlobalPointSystemSettings.ConfigDiscountList.FindIndex(x => x.Points == value.Points);
                if (i >= 0)
                {
                    GlobalVars.GlobalPointSystemSettings.ConfigDiscountList[i] = value;
                }
            }
        }

        public static void DeleteFromList(PointsConfigDiscount value) { 
            //Id vai vazio, por isso quando na mae se alterar um, não anda a funcionar o remove from list
            int i =GlobalVars.GlobalPointSystemSettings.ConfigDiscountList.FindIndex(x => x.Points == value.Points);
            // Only the first tier with equal Points is removed. A value with no match is a no-op.
            if(i >= 0)
            {
                GlobalVars.GlobalPointSystemSettings.ConfigDiscountList.RemoveAt(i); 
            }
        }
    }
}
