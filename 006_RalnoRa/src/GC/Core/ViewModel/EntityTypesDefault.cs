namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>The entity types the program starts with, which cannot be edited or deleted.</summary>
    public enum EntityTypesDefault
    {
        Unknow = -1,
        Common = RalnoRa.Entities.EntityTypes.CUSTOMER
    }
}
