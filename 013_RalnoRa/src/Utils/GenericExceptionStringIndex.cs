namespace RalnoRa.Utils
{
    /// <summary>
    /// Text ids of the generic error messages, for Language.Translate. The shipped text tables hold
    /// no phrases under these ids yet, so Translate shows the id until a phrase is added.
    /// </summary>
    public enum GenericExceptionStringIndex
    {
        IMPOSSIBLEOPERATION = 90201
    }
}
