/*
 * Fills a given Vehicle's information and returns a bool.
 */
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    public interface IVehicleLocator
    {
        bool FillVehicleInfo(Vehicle vehicle);
    }
}
