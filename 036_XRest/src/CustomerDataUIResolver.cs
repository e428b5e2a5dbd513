/*
 * Builds and returns the customer-data dialog, parented to the given window or else to the active
 * one.
 */
using Gtk;
using RalnoRa.Utils;
using XRest.DFeIssueHub;

namespace XRest
{
  public static class CustomerDataUIResolver
  {
    public static Dialog Create(Window parent = null)
    {
      if (parent == null)
      {
        parent = WidgetUtil.GetActiveWindow();
      }
      // Only code 55 selects the DFeIssueHubUI; any other value falls through to CustomerDataUI.
      if (SolroMex.ClientCountryCode == 55)
      {
        return new DFeIssueHubUI(parent, DFeIssueHubUIMode.Standard);
      }
      return new CustomerDataUI(parent);
    }
  }
}
