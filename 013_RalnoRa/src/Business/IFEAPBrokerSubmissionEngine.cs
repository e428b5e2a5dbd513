/*
 * Submits a sales document, given whole or as header plus body lines, with or without a PDF file
 * path, returning a function response.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
	public interface IFEAPBrokerSubmissionEngine
	{
		FunctionResponse SubmitDocument(SalesDocument doc, string pdfFilePath);

		FunctionResponse SubmitDocument(SalesDocument doc);

		FunctionResponse SubmitDocument(DocumentHeaderBE doc, List<DocumentBodyBE> details);

		FunctionResponse SubmitDocument(DocumentHeaderBE doc, List<DocumentBodyBE> details, string pdfFilePath);
	}
}
