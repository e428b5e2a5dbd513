namespace RalnoRa.Entities.DataProtectionService
{
    /// <summary>
    /// A consent question of a batch, sent to the data protection service; QuestionBits is the question's bit in the answers.
    /// </summary>
    public class Question
    {
        public string DatabaseID { get; set; }

        public string BatchID { get; set; }

        public string Description { get; set; }

        public int QuestionBits { get; set; }
    }
}
