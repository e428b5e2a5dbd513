/*
 * A points criterion, given as an expression string and its parameter array.
 */
namespace RalnoRa.Entities
{
    public interface IPointsCriteria
    {
        string GetExpression();

        object[] GetParams();
    }
}
