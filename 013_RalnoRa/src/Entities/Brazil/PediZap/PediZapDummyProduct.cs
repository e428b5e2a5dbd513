
namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// A product of the dummy category that carries a category's image (PediZap takes images only on products).
    /// </summary>
    public class PediZapDummyProduct : PediZapProduct
    {
        public PediZapDummyProduct(PediZapDummyCategory dummyCategory, PediZapCategory category)
        {
            CategoryId = dummyCategory.Id;
            KeyId = PediZapDummyCategory.DummyKeyId + category.KeyId;
            Name = category.Name;
            Image = category.Image;
        }
    }
}
