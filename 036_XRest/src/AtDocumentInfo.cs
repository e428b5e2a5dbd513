/*
 * XML-serializable pair of a document number and its ATDocCodeID code.
 */
using System.Xml.Serialization;

namespace XRest
{
	public class AtDocumentInfo
	{
		[XmlElement("DocumentNumber")]
        public string DocumentNumber { get; set; }

		[XmlElement("ATDocCodeID")]
		public string ATDocCodeID { get; set; }
	}
}
