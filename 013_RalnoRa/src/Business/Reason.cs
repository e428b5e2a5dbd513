namespace RalnoRa.Business
{
    /// <summary>
    /// A reason chosen for cancelling a delivery order: the platform's code, its text and what the
    /// user wrote.
    /// </summary>
    public class Reason
    {
        public string Id { get; set; }

        public string Motive { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// The platform wants a description with this reason.
        /// </summary>
        public bool MandatoryDescription { get; set; }

        private bool _canHaveDescription;

        /// <summary>
        /// A description may be written with this reason (always so when the platform wants one).
        /// </summary>
        public bool CanHaveDescription
        {
            get { return _canHaveDescription || MandatoryDescription; }
            set { _canHaveDescription = value; }
        }

        public override string ToString()
        {
            return Motive;
        }
    }
}
