namespace RalnoRa.Utils
{
    /// <summary>
    /// The control a request entry is drawn with, when its value type allows more than one.
    /// </summary>
    public enum ItemTemplate
    {
        Default,
        Entry,
        Numeric,
        Currency,
        Password,
        PasswordEntry,
        Label,
        TextBlock,
        Message,
        HyperLink,
        File,
        FileSave,
        OpenFile,
        SaveFile,
        Path,
        Path2,
        DirectoryBrowser,
        DirectoryChooserCombo,
        CustomUIFullWidth,
        UIEditorWithAction,
        ButtonEditTextAction,
        OptionActionButton,
        ActionButton,
        ActionImageButton,
        Button,
        ButtonClosesWindow,
        FindName,
        EntityAccount,
        TextBoxDate
    }
}
