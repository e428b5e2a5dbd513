/*
 * A menu item that stands for a separator and carries no data of its own.
 */
namespace RalnoRa.Framework;

public class MenuItemSeparator : MenuItem
{
    public MenuItemSeparator()
    {
    }
}
