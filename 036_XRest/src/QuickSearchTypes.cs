namespace XRest
{
    /// <summary>
    /// What a QuickListSearchUI lists: each kind has its grid columns; the *MultiSelect kinds (and MultiSelection)
    /// let several rows be chosen.
    /// </summary>
    public enum QuickSearchTypes
    {
        Customers,
        Users,
        UsersMultiSelect,
        Receipt,
        DocumentsHeaders,
        Items,
        ItemsMultiSelect,
        AmEnterprises,
        LoadUnloadPlaces,
        ItemGroups,
        ItemGroupsMultiSelect,
        StockMovements,
        StockWarehouse,
        Voucher,
        ItemSerialNumber,
        ItemBatch,
        NcmBR,
        ItemCategories,
        Cfop,
        Selection,
        MultiSelection
    }
}
