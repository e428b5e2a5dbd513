using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest
{
	/// <summary>
	/// Xml Combo Box BO
	/// </summary>
	public class XmlComboBoxBO
	{
        #region Attributes

		/// <summary>
		/// Created on the first GetInstance call and shared after that.
		/// </summary>
		private static XmlComboBoxBO _instance;

        /// <summary>
        /// Get instance
        /// </summary>
		public static XmlComboBoxBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new XmlComboBoxBO();
            }
            return _instance;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Save combo box xml
        /// </summary>
		public void SaveXml(List<XmlComboBoxBE> listXml, String fileName)
        {
            // Uses the plain XML serializer pair. LoadXml reads with the matching deserializer.
            // fileName is appended directly to Constant.PathXml, with no separator added.
            Serialize.SerializeToXML<List<XmlComboBoxBE>>(Constant.PathXml + fileName, listXml);
        }

        /// <summary>
        /// Load combo box xml
        /// </summary>
		public List<XmlComboBoxBE> LoadXml(String fileName)
        {
            return Serialize.DeserializeFromXML<List<XmlComboBoxBE>>(Constant.PathXml + fileName);
        }

        #endregion
	}
}
