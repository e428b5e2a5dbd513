
namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// The hidden category that holds the dummy products through which category images are uploaded.
    /// </summary>
    public class PediZapDummyCategory : PediZapCategory
    {
        public const string DummyKeyId = "__RALNORA_DUMMY__";

        public PediZapDummyCategory()
        {
            KeyId = DummyKeyId;
            Name = "Imagens";
        }

        /// <summary>
        /// The dummy category as PediZap stored it (with its id); null stays an empty dummy.
        /// </summary>
        public PediZapDummyCategory(PediZapCategory category) : this()
        {
            if (category != null)
            {
                Id = category.Id;
                KeyId = category.KeyId;
                Name = category.Name;
            }
        }
    }
}
