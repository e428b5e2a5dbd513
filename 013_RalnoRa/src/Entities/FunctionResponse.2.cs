namespace RalnoRa.Entities
{
    public partial class FunctionResponse
    {
        public FunctionResponse(bool success)
        {
            Success = success;
        }

        /// <summary>
        /// Merges the response only while this one still succeeds, so a chain of checks keeps
        /// the errors of the first failing check alone.
        /// </summary>
        public FunctionResponse MergeOnSuccess(FunctionResponse response)
        {
            if (!Success || response == null)
                return this;

            return Merge(response);
        }
    }
}
