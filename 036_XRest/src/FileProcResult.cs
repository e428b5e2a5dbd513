/*
 * The XML root of a processing result: repeated DocumentInfo and Error elements, with each list
 * item as a sibling element and no wrapper element.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace XRest
{
	[XmlRoot]
	public class FileProcResult
	{
		[XmlElement("DocumentInfo")]
		public List<AtDocumentInfo> DocumentInfo { get; set; }

		[XmlElement("Error")]
		public List<ATErrorBE> Error { get; set; }
	}
}
