namespace GardeRel.Entities
{
    /// <summary>
    /// The parameters of the product's database an import is made for (SageConfig's DatabaseParams);
    /// the import itself writes to the current database.
    /// </summary>
    public class DatabaseParams
    {
    }
}
