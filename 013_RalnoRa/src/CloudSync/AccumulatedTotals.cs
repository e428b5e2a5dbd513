namespace RalnoRa.CloudSync
{
    // The accumulated sales totals the cloud synchronization sends (AccumulatedTotalsUpdateManager
    // fills their tables); the cloud console asks the service for the sync state of each.

    /// <summary>The totals per item and day (table itemaccumulatedtotal).</summary>
    public class ItemAccumulatedTotal
    {
    }

    /// <summary>The totals per item family and day (table itemgroupaccumulatedtotal).</summary>
    public class ItemGroupAccumulatedTotal
    {
    }

    /// <summary>The totals per terminal and day (table terminalaccumulatedtotal).</summary>
    public class TerminalAccumulatedTotal
    {
    }

    /// <summary>The totals per salesman and day (table salesmanaccumulatedtotal).</summary>
    public class SalesmanAccumulatedTotal
    {
    }

    /// <summary>The totals per item and hour (cloudaccsync entries itemhourlyaccumulatedtotal).</summary>
    public class ItemHourlyAccumulatedTotal
    {
    }
}
