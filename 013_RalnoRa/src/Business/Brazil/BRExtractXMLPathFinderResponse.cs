using RalnoRa.Framework;

namespace RalnoRa.Business.Brazil
{
    /// <summary>
    /// The answer about one extract document's file: whether it was found or written, its path (ResponseData) and
    /// the document.
    /// </summary>
    public class BRExtractXMLPathFinderResponse : FunctionResponseExtension<string>
    {
        public BRExtractXMLPathFinderResponse(string title, ViewMessageImage messageType, bool success) : base(title, messageType, success)
        {
        }

        public BRExtractXMLPathFinderResponse(bool success) : base(success)
        {
        }
    }
}
