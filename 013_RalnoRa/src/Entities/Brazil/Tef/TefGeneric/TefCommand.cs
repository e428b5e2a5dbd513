namespace RalnoRa.Entities.Brazil.TEF.TefGeneric
{
    public class TefCommand
    {
    }
}
