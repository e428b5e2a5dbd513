/*
 * Extends FunctionResponse<T> with a dialog title, a message image and the extract document the
 * response is about.
 */
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Framework;

namespace RalnoRa.Business.Brazil
{
    public class FunctionResponseExtension<T> : FunctionResponse<T>
    {
        public string Title { get; set; }
        public ViewMessageImage MessageType { get; set; }

        public BRExtractBE Document { get; set; }
        /// <summary>
        /// Only this constructor sets Title and MessageType. Neither constructor sets Document, so
        /// the caller assigns it.
        /// </summary>
        public FunctionResponseExtension(string title, ViewMessageImage messageType, bool sucess)
        {
            Title = title;
            MessageType = messageType;
            Success = sucess;
        }

        public FunctionResponseExtension(bool succes)
        {
            Success = succes;
        }
    }
}
