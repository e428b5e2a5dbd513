namespace RalnoRa.Utils
{
    /// <summary>
    /// A yes or no choice as the menu lines give it.
    /// </summary>
    public enum YesOrNoEnum
    {
        NO = 0,
        YES = 1
    }
}
