namespace RalnoRa.GC.HtmlEngine.EditorHTML
{
    /// <summary>
    /// How the layout editor's text was last saved: not at all, over the same layout, on closing, or as another layout.
    /// </summary>
    public enum SaveTypes
    {
        NotSaved,
        Save,
        SaveOnClose,
        SavedAs,
        SavedWithThisName,
        SaveAsDialogResultOK
    }
}
