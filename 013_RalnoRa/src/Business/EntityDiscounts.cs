/*
 * Compares the Discount of all given entities with the first one's, treating null entities as null
 * discounts; fewer than two entities count as equal.
 */
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class EntityDiscounts
    {
        public static bool AreTheSameFor(params Entity[] entities)
        {
            if (entities == null || entities.Length < 2)
            {
                return true;
            }

            var baseDiscount = entities[0]?.Discount;

            return entities.All(entity => (entity == null && baseDiscount == null) || (entity?.Discount == baseDiscount));
        }
    }
}
