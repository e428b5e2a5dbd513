/*
 * Callbacks returning bool, one taking an item issue id.
 */
namespace RalnoRa.ViewModel
{
    public delegate bool FindItemIssueDelegate(string itemIssueId);
    public delegate bool CheckIssueQuantityDelegate();
}
