namespace RalnoRa.Utils
{
    /// <summary>
    /// The data of a payment-terminal message printed on a receipt printer: the text, read in the
    /// layout as [$Value].
    /// </summary>
    public class MessageLine
    {
        public string Value { get; set; }
    }
}
