/*
 * Resolves a driver id to a cached driver instance, one per driver type, from the MEF exports that
 * Program assigns to AvailableDrivers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.PosDevices;
using RalnoRa.PosDevices.GenericCashMachines;

namespace RalnoRa.GenericCashMachines
{
    internal class GenericCashMachinesManager
    {
        private readonly Dictionary<Type, ICashMachineOperations> _loadedMachines = new Dictionary<Type, ICashMachineOperations>();

        public IEnumerable<Lazy<ICashMachineOperations, Dictionary<string, object>>> AvailableDrivers { get; set; }

        public ICashMachineOperations GetCashMachine(string driverId)
        {
            if (AvailableDrivers == null)
            {
                return null;
            }

            // Matches exactly on the DriverId metadata and takes the first hit; each export must
            // carry that key or the indexer throws.
            var driver = AvailableDrivers.FirstOrDefault(drv => drv.Metadata["DriverId"].ToString() == driverId);
            if (driver == null)
            {
                return null;
            }

            // Reading Value makes MEF create its instance only to learn the type. The cached
            // instance is a separate one made by Activator, which needs a public parameterless
            // constructor.
            var driverInstanceType = driver.Value.GetType();
            if (_loadedMachines.TryGetValue(driverInstanceType, out var driverInstance))
            {
                return driverInstance;
            }

            driverInstance = (ICashMachineOperations) Activator.CreateInstance(driverInstanceType);
            _loadedMachines[driverInstanceType] = driverInstance;

            return driverInstance;


        }
    }
}
