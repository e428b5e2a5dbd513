namespace RalnoRa.Entities
{
    /// <summary>
    /// A function response that also carries the data the function produced.
    /// </summary>
    public class FunctionResponse<T> : FunctionResponse
    {
        public FunctionResponse()
        {
        }

        public FunctionResponse(bool success)
        {
            Success = success;
        }

        public T ResponseData { get; set; }
    }
}
