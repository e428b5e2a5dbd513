namespace RalnoRa.GC.HtmlEngine
{
    /// <summary>
    /// The layout editor's phrases by name, as Language.Translate takes them: "XD" and a phrase id where the phrase table
    /// has one, the text itself otherwise ({0} is filled by the arguments).
    /// </summary>
    public static class LNGConst
    {
        public const string NEW = "XD30426";
        public const string SAVE = "XD30427";
        public const string DELETE = "XD30428";
        public const string CANCEL = "Cancel";
        public const string NAME = "Name";
        public const string ERROR = "Error";
        public const string SAVE_TEMPLATE = "Save template";
        public const string EMPTY_LAYOUT = "New template";
        public const string EMPTY_NAME_ERROR = "The name cannot be empty";
        public const string LOAD_CLASSIFICATION = "Templates";
        public const string EMAIL_HTML_EDITOR_TEMPLATE_NO_SUBJECT = "The e-mail has no subject";
        public const string EMAIL_HTML_EDITOR_TEMPLATE_NO_TEXT = "The e-mail has no text";
        public const string HTML_EDITOR_CLOSE_QUESTION = "Save the changes before closing?";
        public const string HTML_EDITOR_READ_NO_EDIT_TITLE = "{0} editor";
        public const string VARIABLES = "Variables";
        public const string TABLE = "Table";
    }
}
