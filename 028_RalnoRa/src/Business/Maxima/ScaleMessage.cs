/*
 * Carries the request sent to the scales executable, made up of the function to run and the scale
 * configuration. Both are plain get/set properties, so JSON serialization of the message includes
 * them.
 */
namespace RalnoRa.Business.Maxima
{
    using RalnoRa.Entities;

    public class ScaleMessage
    {
        #region Members

        private ScaleFunction _scaleFunction;
        private ScaleConfiguration _scalesConfiguration;

        #endregion

        #region Constructors

        public ScaleMessage()
        {

        }

        /// <summary>
        /// Sets only the configuration, so ScaleFunction stays null until it is assigned.
        /// </summary>
        public ScaleMessage(ScaleConfiguration scalesConfiguration)
        {
            _scalesConfiguration = scalesConfiguration;
        }

        #endregion

        #region Properties

        public ScaleFunction ScaleFunction
        {
            get
            {
                return _scaleFunction;
            }
            set
            {
                _scaleFunction = value;
            }
        }

        public ScaleConfiguration ScalesConfiguration
        {
            get
            {
                return _scalesConfiguration;
            }
            set
            {
                _scalesConfiguration = value;
            }
        }

        #endregion
    }
}
