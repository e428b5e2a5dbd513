/*
 * Declares an internal class with an empty parameterless constructor.
 */
namespace RalnoRa.Business
{
    class CustomerItemWeightProvider
    {
        public CustomerItemWeightProvider()
        {

        }
    }
}
