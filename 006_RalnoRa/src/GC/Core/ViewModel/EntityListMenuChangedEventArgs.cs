/*
 * Event data reporting that an entity list menu changed, with the group name and the MenuGroup
 * given to the constructor; both are read-only afterwards.
 */
using System;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    public class EntityListMenuChangedEventArgs : EventArgs
    {
        MenuGroup _menu;
        string _groupName;
        public EntityListMenuChangedEventArgs(string GroupName, MenuGroup menu)
        {
            this._menu = menu;
            this._groupName = GroupName;
        }

        public MenuGroup ChangedMenu { get { return _menu; } }
        public string GroupName { get { return _groupName; } }

    }
}
