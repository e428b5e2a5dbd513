using System;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace XRest
{

	/// <summary>
	/// Button Business Object
	/// </summary>
	public class XmlButtonBO
	{
		/// <summary>
		/// Created on the first GetInstance call and shared after that.
		/// </summary>
		private static XmlButtonBO _instance;

        #region Methods

        /// <summary>
        /// Get instance
        /// </summary>
		public static XmlButtonBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new XmlButtonBO();
            }
            return _instance;
        }

        /// <summary>
        /// Save xml in File
        /// </summary>
        public void SaveXml(List<XmlButtonBE> listXml, String fileName)
        {
            // Uses the UTF-8 serializer pair. LoadXml must use the matching reader. fileName is
            // appended directly to Constant.PathXml.
            Serialize.SerializeToXmlUft8<List<XmlButtonBE>>(Constant.PathXml + fileName, listXml);
        }

        /// <summary>
        /// Load Xml from File
        /// </summary>
        public List<XmlButtonBE> LoadXml(String fileName)
        {
            return Serialize.DeserializeFromXmlUtf8<List<XmlButtonBE>>(Constant.PathXml + fileName);
        }

        #endregion
	}
}
