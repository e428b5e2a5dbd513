/*
 * Collects path-lookup responses for a batch of extract documents and turns the failed ones into
 * one text message. GetXmlResponses always forbids cancelled documents, and
 * GetErrorResponsesMessage lists failures using the Document each response carries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalnoRa.Entities.Brazil;

namespace RalnoRa.Business.Brazil
{
    public class BRResponseManager
    {
        private readonly BRExtractXMLPathFinder _pathFinder;

        public BRResponseManager()
        {
            _pathFinder = new BRExtractXMLPathFinder();
        }

        public string GetErrorResponsesMessage(List<FunctionResponseExtension<string>> responses)
        {
            var stringBuilder = new StringBuilder();

            // Only responses with Success false are grouped, keyed by the first entry of their
            // error list.
            var failedResponsesGroup = responses.Where(response => response.Success == false)
                .GroupBy(g => g.ErrorList?.First());

            var anyGroup = failedResponsesGroup.Any();

            if (!anyGroup || failedResponsesGroup == null)
            {
                return string.Empty;
            }

            foreach (var group in failedResponsesGroup)
            {
                var message = group.Key;
                var docs = group.Select(g => g.Document.DocumentId);

                // Writes one line per distinct error. For example, two failures with error "X" for
                // documents A and B give "X: A, B".
                stringBuilder.AppendLine($"{message}: {string.Join(", ", docs)}");
            }

            return stringBuilder.ToString();
        }

        public List<FunctionResponseExtension<string>> GetXmlResponses(List<BRExtractBE> selectedFiles, BRDocumentType documentType)
        {
            var responses = new List<FunctionResponseExtension<string>>();
            foreach (var file in selectedFiles)
            {
                var response = _pathFinder.GetXMLExtractPath(file, documentType, allowCancelledDocument: false);
                responses.Add(response);
            }

            return responses;
        }
    }
}
