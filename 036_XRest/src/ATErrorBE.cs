/*
 * XML-serializable error entry pairing a message with a line number.
 */
using System.Xml.Serialization;

namespace XRest
{
	public  class ATErrorBE
	{
		[XmlElement("ErrorMessage")]
		public string ErrorMessage { get; set; }

		[XmlElement("LineNumber")]
		public int LineNumber { get; set; }
	}
}
