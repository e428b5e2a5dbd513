/*
 * Wraps a ConfigProvider bound to one database to list, load, save and delete robot
 * configurations, and validates a configuration before it is saved. ValidateAndCheckDuplicateKey
 * first requires five text fields to be non-blank and adds one error for each blank field. Only
 * when all five pass does it ask the provider whether the device id is already stored. Get builds
 * a configuration that holds just the device id and hands it to the provider.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RobotTranslateRentity = RalnoRa.Entities.RobotConfiguration;

namespace RalnoRa.Business.Robots
{
    public class RobotManager
    {
        private readonly DbUniversal _currentDb;
        private readonly ConfigProvider _configProvider;

        /// <summary>
        /// Db.CurrentDatabase is read when the manager is constructed, so the manager keeps using
        /// that database afterwards.
        /// </summary>
        public RobotManager() : this(Db.CurrentDatabase) { }

        public RobotManager(DbUniversal context)
        {
            _currentDb = context;
            _configProvider = new ConfigProvider(_currentDb);
        }

        public bool Delete(RobotTranslateRentity robotConfiguration)
        {
            return _configProvider.Delete(robotConfiguration);
        }

        public bool Exists(RobotConfiguration robotConfiguration) {
            return _configProvider.ConfigExists(robotConfiguration);
        }

        /// <summary>
        /// Returns null when the provider reports no match, and otherwise returns the same object
        /// that was passed to the provider.
        /// </summary>
        public RobotConfiguration Get(string deviceId) {
            RobotConfiguration robot = new RobotConfiguration() { DeviceId = deviceId};

            if(_configProvider.Get(robot)) {
                return robot;
            }

            return null;
        }

        public List<RobotTranslateRentity> GetAll()
        {
            return _configProvider.GetAll<RobotConfiguration>();
        }

        public bool Save(RobotTranslateRentity robotConfiguration, RobotTranslateRentity oldRobotConfiguration = null)
        {
            // IsNew on the new configuration decides the save mode, and the old configuration is
            // passed through unchanged.
            return _configProvider.Save(robotConfiguration, robotConfiguration.IsNew, oldRobotConfiguration);
        }

        public FunctionResponse ValidateAndCheckDuplicateKey(RobotTranslateRentity robotConfiguration, RobotConfiguration oldRobotConfiguration) {
            FunctionResponse response =  Validate(robotConfiguration);

            // The duplicate lookup is skipped when any field is blank, so the caller sees only the
            // field errors.
            if(!response.Success) {
                return response;
            }

            return ValidateForDuplicateKey(robotConfiguration, oldRobotConfiguration);
        }

        private FunctionResponse Validate(RobotConfiguration robotConfiguration) {
            // The response starts as successful, and each failed check appends an error to it.
            FunctionResponse response = new FunctionResponse(true);

            Validate(response, robotConfiguration.DeviceName, 46883);
            Validate(response, robotConfiguration.DeviceId, 46884);
            Validate(response, robotConfiguration.DeviceSecret, 46885);
            Validate(response, robotConfiguration.Region, 46886);
            Validate(response, robotConfiguration.ServerUrl, 46887);

            return response;
        }

        /// <summary>
        /// A value that is only whitespace counts as blank, so with DeviceId empty and Region "  "
        /// the response carries two messages.
        /// </summary>
        private void Validate(FunctionResponse response, string value, int translationId) {
            if(String.IsNullOrWhiteSpace(value)) {
                response.AppendError(Language.Translate(41984, new string[] { Language.Translate(translationId) }));
            }
        }

        private FunctionResponse ValidateForDuplicateKey(RobotConfiguration robotConfiguration, RobotConfiguration oldRobotConfiguration) {
            FunctionResponse response = new FunctionResponse(true);

            // A lookup is needed only for a new configuration or when the device id changed, so an
            // edited configuration that keeps its id is not reported as its own duplicate.
            // oldRobotConfiguration is read only when IsNew is false.
            if(robotConfiguration.IsNew || oldRobotConfiguration.DeviceId != robotConfiguration.DeviceId) {
                if (this.Exists(robotConfiguration)) {
                    response.AppendError(Language.Translate(46916));
                }
            }

            return response;
        }
    }
}
