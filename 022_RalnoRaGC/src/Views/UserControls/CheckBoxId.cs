namespace RalnoRa.GC.Views.UserControls
{
    /// <summary>The Uid of the check box last clicked in the data operation log tree.</summary>
    public static class CheckBoxId
    {
        public static string checkBoxId;
    }
}
