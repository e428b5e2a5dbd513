using System;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace XRest
{

	/// <summary>
	/// Xml Button Matrix BO
	/// </summary>
	public class XmlButtonMatrixBO
	{
        #region Attributes

		/// <summary>
		/// Created on the first GetInstance call and shared after that.
		/// </summary>
		private static XmlButtonMatrixBO _instance;

        /// <summary>
        /// Get instance
        /// </summary>
		public static XmlButtonMatrixBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new XmlButtonMatrixBO();
            }
            return _instance;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Save list xml button matrix
        /// </summary>
        public void SaveXml(List<XmlButtonMatrixBE> listXml, String fileName)
        {
            // Uses the plain XML serializer pair, not the UTF-8 pair. Keep save and load on the
            // same pair so files read back. fileName is appended directly to Constant.PathXml.
            Serialize.SerializeToXML<List<XmlButtonMatrixBE>>(Constant.PathXml + fileName, listXml);
        }

        /// <summary>
        /// Load xml button matrix
        /// </summary>
        public List<XmlButtonMatrixBE> LoadXml(String fileName)
        {
            return Serialize.DeserializeFromXML<List<XmlButtonMatrixBE>>(Constant.PathXml + fileName);
        }

        #endregion
	}
}
