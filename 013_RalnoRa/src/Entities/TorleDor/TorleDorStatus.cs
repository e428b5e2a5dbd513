namespace RalnoRa.Entities.TorleDor
{
    /// <summary>Asks TorleDor to put a business online or offline.</summary>
    public class TorleDorStatus
    {
        public string BusinessRowKey { get; set; }

        /// <summary>True: online.</summary>
        public bool Status { get; set; }
    }
}
