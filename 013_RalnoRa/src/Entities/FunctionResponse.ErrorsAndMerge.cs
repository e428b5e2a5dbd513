namespace RalnoRa.Entities
{
    public partial class FunctionResponse
    {
        public FunctionResponse(bool success)
        {
            Success = success;
        }

        /// <summary>
        /// A failure reported by an exception keeps its message.
        /// </summary>
        public void AppendError(System.Exception ex)
        {
            AppendError(ex.Message);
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
