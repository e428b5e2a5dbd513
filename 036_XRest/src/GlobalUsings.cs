// The table widgets 036 shares with 014 (DataGridList<T>, TableComponent, TableColumn, ListManager<T>, TreeViewXD)
// are built in 014's assembly, in its namespace DalnoTo.
global using DalnoTo;
