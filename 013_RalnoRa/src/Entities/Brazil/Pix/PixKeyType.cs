namespace RalnoRa.Entities.Brazil.Pix
{
    /// <summary>
    /// Kinds of Pix key, in the order PixKeyTypeHelper names them.
    /// </summary>
    public enum PixKeyType
    {
        Cpf = 0,
        Cnpj = 1,
        Email = 2,
        Phone = 3,
        Random = 4
    }
}
