using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>When a document type asks for batches, by the names the validation uses (values of ExtraInfoRequestType).</summary>
    public static class EntityBatchRequestType
    {
        public const ExtraInfoRequestType NoRequest = ExtraInfoRequestType.None;
        public const ExtraInfoRequestType OnDocument = ExtraInfoRequestType.Document;
        public const ExtraInfoRequestType OnDetail = ExtraInfoRequestType.Detail;
        public const ExtraInfoRequestType Mandatory = ExtraInfoRequestType.Mandatory;
    }
}
