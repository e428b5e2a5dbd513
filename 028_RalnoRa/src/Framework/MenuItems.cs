/*
 * Describes menus and ribbons as plain objects. MenuGroups holds MenuGroup objects, a MenuGroup
 * holds buttons, separators and further groups, and a SplitMenuButton holds its own item list.
 * These classes carry captions, icons, command ids, parameters and bindings; AppendMenuButton is
 * the one member that registers a command. The Find methods walk the tree to a fixed depth with
 * nested loops rather than recursion, so an item deeper than the levels a method checks is not
 * found. CheckMenuButton does not derive from MenuButton, so none of them ever returns it.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using System.Xml.Serialization;

namespace RalnoRa.Framework
{    
    /// <summary>
    /// Base of all menu items. Each one gets a new random Guid unless Id is set later.
    /// </summary>
    /// <summary>The glyph size a ribbon button is shown with; Default leaves it to the ribbon.</summary>
    public enum RibbonIconSize
    {
        Default,
        Small,
        Large
    }

    /// <summary>
    /// Every item gets a fresh Guid in its constructor, so items built separately have different
    /// Ids unless one is assigned through the setter.
    /// </summary>
    public abstract class MenuItem 
    {
        private Guid _id;        

        public MenuItem()
        {
            _id = Guid.NewGuid();
        }

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }               

    }

    /// <summary>
    /// Carries no data beyond the inherited Id; only its type sets it apart from other items.
    /// </summary>
    public class MenuSeparator : MenuItem
    {

        public MenuSeparator()
        { }

    }

    public class MenuGroup : MenuItem
    {
        private string _caption;
        private List<MenuItem> _items;
        private string _key;
        /// <summary>
        /// Holds the last button added by AppendMenuButton; adding to Items directly does not
        /// change it.
        /// </summary>
        private MenuItem _lastItem;


        /// <summary>
        /// Groups start visible.
        /// </summary>
        private bool _visible = true;
               
        private BindingOperation _visibleBinding = null;
        
        public MenuGroup()
        {
            _items = new List<MenuItem>();
        }

        /// <summary>
        /// Runs the parameterless constructor first, so Items is never null for a new group.
        /// </summary>
        public MenuGroup(string key, string caption)
            : this()
        {
            _key = key;
            _caption = caption;
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        public int InsertOrder
        {
            get;
            set;
        }


        public List<MenuItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public MenuItem LastItem
        {
            get { return _lastItem; }
            set { _lastItem = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }
       
        public BindingOperation CaptionBinding
        {
            get;
            set;
        }

        public BindingOperation VisibleBinding
        {
            get { return _visibleBinding; }
            set { _visibleBinding = value; }
        }

        /// <summary>
        /// Adds a button that runs command with commandParameter (when canExecute allows it), its command registered for
        /// the view viewId as ViewModelBase.CreateMenuButton registers its own.
        /// </summary>
        public MenuButton AppendMenuButton(string viewId, string key, string caption, CommandParameter commandParameter, string smallIcon, string icon,
            Action<CommandParameter> command, Func<CommandParameter, bool> canExecute = null)
        {
            // Sets CommandId on the caller's CommandParameter before anything else, so the same
            // key names the registered command, the button's Key and its CommandID. A null
            // commandParameter throws here before any registration, and a parameter object shared
            // with another button has that button's CommandId changed too.
            commandParameter.CommandId = key;
            // A new DelegateCommand is built on every call; canExecute may be null and is passed
            // on as given.
            CommandBroker.RegisterViewCommand(viewId, new DelegateCommand<CommandParameter>(key, command, canExecute));
            // Key and commandId are both set to key, and the icon names are turned into URIs by
            // ResourceManager.GetImage.
            MenuButton button = new MenuButton(key, caption, key, commandParameter)
            {
                SmallIcon = Resources.ResourceManager.GetImage(smallIcon),
                Icon = Resources.ResourceManager.GetImage(icon),
            };
            // The button is appended at the end and also remembered as LastItem.
            _items.Add(button);
            _lastItem = button;
            return button;
        }

        /// <summary>
        /// Looks only at this group's direct children and returns the first MenuGroup whose Key
        /// equals groupId, compared case-sensitively. A null groupId or a group without a key never
        /// matches, and groups nested deeper are not searched.
        /// </summary>
        public MenuGroup FindGroup(string groupId)
        {
            MenuGroup result;

            for(int i=0;i<_items.Count;i++)
            {
                if ( _items[i] is MenuGroup)
                {
                    result = (MenuGroup)_items[i];
                    if (result != null && result.Key != null && result.Key.Equals(groupId))
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Searches direct children and one level into each split button, trying the split button's
        /// own Key first and then its MenuButton children in order. Nested MenuGroups are not
        /// entered. Keys are compared with ordinal string equality, so a null key matches a button
        /// whose Key is null.
        /// </summary>
        public MenuButton FindButtonByKey(string key)
        {

            for (int i = 0; i < _items.Count; i++)
            {
                // SplitMenuButton must be tested before MenuButton because it derives from it; in
                // the other order a split button would be handled as a plain button and its
                // children skipped.
                if (_items[i] is SplitMenuButton)
                {
                    SplitMenuButton result = (SplitMenuButton)_items[i];
                    if (result.Key == key)
                    {
                        return result;
                    }
                    else
                    {
                        for (int j = 0; j < result.Items.Count; j++)
                        {
                            if (result.Items[j] is MenuButton)
                            {
                                MenuButton mb = (MenuButton)result.Items[j];
                                if (mb.Key == key)
                                {
                                    return mb;
                                }
                            }
                        }
                    }
                }else if(_items[i] is MenuButton)
                {
                    MenuButton result = (MenuButton)_items[i];
                    if (result.Key == key)
                    {
                        return result;
                    }
                }
                
            }
            return null;
        }
    }

    public class MenuGroups : MenuItem
    {
        private string _caption;
        private List<MenuGroup> _items = new List<MenuGroup>();

        public MenuGroups()
        {}

        public List<MenuGroup> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }
                       
        public BindingOperation CaptionBinding
        {
            get;
            set;
        }

        /// <summary>
        /// Checks each top-level group and then its direct child groups, so depth two is the limit.
        /// For example, groups [Home → [Edit]] give "Home" at the first check and "Edit" in the
        /// inner loop, but a group inside Edit is not found.
        /// </summary>
        public MenuGroup FindGroup(string groupId)
        {
            MenuGroup result;

            for (int i = 0; i < _items.Count; i++)
            {
                result = _items[i];
                if (result != null && result.Key != null && result.Key.Equals(groupId))
                {
                    return result;
                }

                for (int j = 0; j < _items[i].Items.Count; j++)
                {
                    result = _items[i].Items[j] as MenuGroup;
                    if (result != null && result.Key != null && result.Key.Equals(groupId))
                    {
                        return result;
                    }
                }                
                
            }
            return null;
        }

        /// <summary>
        /// Matches on CommandID, not Key, and only among the items of groups nested inside
        /// top-level groups; buttons placed directly in a top-level group are not searched. A split
        /// button matches on its own CommandID only when HaveMainButton is true; otherwise, or on
        /// no match, its MenuButton children are checked.
        /// </summary>
        public MenuButton FindButton(string commandId)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                for (int j = 0; j < _items[i].Items.Count; j++)
                {
                    if (_items[i].Items[j] is MenuGroup)
                    {
                        MenuGroup g = (MenuGroup)_items[i].Items[j];
                        for (int k = 0; k < g.Items.Count; k++)
                        {
                            if (g.Items[k] is SplitMenuButton)
                            {
                                SplitMenuButton result = (SplitMenuButton)g.Items[k];
                                // Without HaveMainButton only the children count; the two-argument
                                // SplitMenuButton constructor leaves CommandID as the empty
                                // string.
                                if (result.HaveMainButton && result.CommandID == commandId)
                                {
                                    return result;
                                }
                                else
                                {
                                    for (int l = 0; l < result.Items.Count; l++)
                                    {
                                        if (result.Items[l] is MenuButton)
                                        {
                                            MenuButton mb = (MenuButton)result.Items[l];
                                            if (mb.CommandID == commandId)
                                            {
                                                return mb;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (g.Items[k] is MenuButton)
                            {
                                MenuButton result = (MenuButton)g.Items[k];
                                if (result.CommandID == commandId)
                                {
                                    return result;
                                }
                            }
                        }
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Unlike FindButton, searches both levels: items placed directly in each top-level group
        /// and items of the groups nested inside them, each time with one extra step into split
        /// buttons. A split button's own Key matches whether or not HaveMainButton is set.
        /// </summary>
        public MenuButton FindButtonByKey(string key)
        {

            for (int i = 0; i < _items.Count; i++)
            {
                for (int j = 0; j < _items[i].Items.Count; j++)
                {
                    // SplitMenuButton is tested before MenuButton here, as in the inner loop, so
                    // split buttons are entered rather than treated as plain buttons.
                    if (_items[i].Items[j] is MenuGroup)
                    {
                        MenuGroup g = (MenuGroup)_items[i].Items[j];
                        for (int k = 0; k < g.Items.Count; k++)
                        {
                            if (g.Items[k] is SplitMenuButton)
                            {
                                SplitMenuButton result = (SplitMenuButton)g.Items[k];
                                if (result.Key == key)
                                {
                                    return result;
                                }
                                else
                                {
                                    for (int l = 0; l < result.Items.Count; l++)
                                    {
                                        if (result.Items[l] is MenuButton)
                                        {
                                            MenuButton mb = (MenuButton)result.Items[l];
                                            if (mb.Key == key)
                                            {
                                                return mb;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (g.Items[k] is MenuButton)
                            {
                                MenuButton result = (MenuButton)g.Items[k];
                                if (result.Key == key)
                                {
                                    return result;
                                }
                            }
                        }
                    }
                    else if (_items[i].Items[j] is SplitMenuButton)
                    {
                        SplitMenuButton result = (SplitMenuButton)_items[i].Items[j];
                        if (result.Key == key)
                        {
                            return result;
                        }
                        else
                        {
                            for (int k = 0; k < result.Items.Count; k++)
                            {
                                if (result.Items[k] is MenuButton)
                                {
                                    MenuButton mb = (MenuButton)result.Items[k];
                                    if (mb.Key == key)
                                    {
                                        return mb;
                                    }
                                }
                            }
                        }
                    }
                    else if (_items[i].Items[j] is MenuButton)
                    {
                        MenuButton result = (MenuButton)_items[i].Items[j];
                        if (result.Key == key)
                        {
                            return result;
                        }
                    }

                }

            }
            return null;
        }


    }

    /// <summary>
    /// The general button: a key, caption, command id and optional parameter, with icons, a hint
    /// and bindings set afterwards. Enabled and Visible start true; IsDynamic and
    /// ShowEditViewDirectly start false.
    /// </summary>
    public class MenuButton : MenuItem
    {
        #region private fields

        private string _key;
        private string _caption;
        private Uri _icon;
        private Uri _smallIcon;
        private bool _enabled = true;
        private bool _visible = true;
        private bool _isDynamic ;
        private string _parameter;
        private string _commandId;
        private CommandParameter _commandParameter;
        private string _hint;

        private BindingOperation _visibleBinding = null;

        private bool _showEditViewDirectly;
        #endregion

        /// <summary>
        /// The shorter constructors pass the empty string for a missing caption or command id and
        /// null for the parameter.
        /// </summary>
        public MenuButton(string Key) : this(Key, "", "", null)
        { }
        public MenuButton(string Key,string caption, string commandID) : this(Key,caption, commandID, null)
        { }

        public MenuButton(string key, string caption, string commandId, CommandParameter commandParameter)
        {
            _key = key;
            _caption = caption;
            _commandId = commandId;            
            _commandParameter = commandParameter;
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        public Uri Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public Uri SmallIcon
        {
            get { return _smallIcon; }
            set { _smallIcon = value; }
        }      

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public string Parameter
        {
            get { return _parameter; }
            set { _parameter = value; }
        }

        public string CommandID
        {
            get { return _commandId; }
            set { _commandId = value; }
       }

        public CommandParameter CommandParameter
        {
            get { return _commandParameter; }
            set { _commandParameter = value; }
        }

        public string Hint
        {
            get { return _hint; }
            set { _hint = value; }
        }

        public BindingOperation CaptionBinding
        {
            get;
            set;
        }

        public BindingOperation VisibleBinding
        {
            get { return _visibleBinding; }
            set { _visibleBinding = value; }
        }

        /// <summary>The glyph size on the ribbon when the button has both icons.</summary>
        public RibbonIconSize IconSize { get; set; }

        public bool IsDynamic
        {
            get { return _isDynamic; }
            set { _isDynamic = value; }
        }

        public bool ShowEditViewDirectly
        {
            get { return _showEditViewDirectly; }
            set { _showEditViewDirectly = value; }
        }
        

    }

    /// <summary>
    /// A button that also holds a list of items; the Find methods look at its MenuButton children
    /// one level down only. HaveMainButton starts false.
    /// </summary>
    public class SplitMenuButton : MenuButton
    {
        private List<MenuItem> _items;

        /// <summary>
        /// The two-argument form leaves CommandID empty.
        /// </summary>
        public SplitMenuButton(string key, string caption) : this(key, caption, "", null)
        {}
        public SplitMenuButton(string key, string caption, string commandID) : this(key, caption, commandID, null)
        {}

        public SplitMenuButton(string key, string caption, string commandID, CommandParameter commandParameter) : base(key, caption, commandID, commandParameter)
        {
            _items = new List<MenuItem>();
        }

        public List<MenuItem> Items
        {
            get { return _items; }
            set { _items = value; }
        }

        public bool HaveMainButton { get; set; }
    }

    /// <summary>
    /// Repeats MenuButton's fields instead of deriving from it, so code that tests for MenuButton,
    /// the Find methods included, never returns it. Every constructor takes the IsChecked binding,
    /// and Enabled and Visible start true.
    /// </summary>
    public class CheckMenuButton : MenuItem
    {
        #region private fields

        private string _key;
        private string _caption;
        private Uri _icon;
        private Uri _smallIcon;
        private bool _enabled = true;
        private bool _visible = true;
        private string _parameter;
        private string _commandId;
        private CommandParameter _commandParameter;
        private string _hint;

        private BindingOperation _isChecked;
       
        #endregion

        public CheckMenuButton(string Key, BindingOperation IsChecked) : this(Key, "", "", null, IsChecked)
        {}
        public CheckMenuButton(string Key, string caption, string commandID, BindingOperation IsChecked) : this(Key, caption, commandID, null, IsChecked)
        {}

        public CheckMenuButton(string key, string caption, string commandId, CommandParameter commandParameter, BindingOperation IsChecked)
        {
            _key = key;
            _caption = caption;
            _commandId = commandId;
            _commandParameter = commandParameter;
            _isChecked = IsChecked;
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        public Uri Icon
        {
            get { return _icon; }
            set { _icon = value; }
        }

        public Uri SmallIcon
        {
            get { return _smallIcon; }
            set { _smallIcon = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; }
        }

        public string Parameter
        {
            get { return _parameter; }
            set { _parameter = value; }
        }

        public string CommandID
        {
            get { return _commandId; }
            set { _commandId = value; }
        }
     
        public CommandParameter CommandParameter
        {
            get { return _commandParameter; }
            set { _commandParameter = value; }
        }

        public string Hint
        {
            get { return _hint; }
            set { _hint = value; }
        }

        public BindingOperation IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; }
        }

        /// <summary>Binds the button's visibility, as MenuButton.VisibleBinding does.</summary>
        public BindingOperation VisibleBinding { get; set; }

    }

    /// <summary>
    /// A ribbon button that opens a popup holding a control of the type named by ContentType, bound
    /// to EditValue; EditValueValidate tells what is wrong with a value (null when it is right).
    /// </summary>
    public class CustomPopupMenuButton : MenuButton
    {
        /// <summary>
        /// Caption is always empty, and only Icon is set from the icon name, so SmallIcon stays
        /// null. The validation callback is stored as given and not called here.
        /// </summary>
        public CustomPopupMenuButton(string key, string contentType, string icon, string commandId, CommandParameter commandParameter, BindingOperation editValue, Func<object, string> editValueValidate)
            : base(key, string.Empty, commandId, commandParameter)
        {
            ContentType = contentType;
            EditValue = editValue;
            EditValueValidate = editValueValidate;
            Icon = Resources.ResourceManager.GetImage(icon);
        }

        public string ContentType { get; set; }
        public BindingOperation EditValue { get; set; }
        public Func<object, string> EditValueValidate { get; set; }
    }

    /// <summary>
    /// Adds an edit binding and a width to MenuButton.
    /// </summary>
    public class SearchMenuButton : MenuButton
    {
        private BindingOperation _editValue;
        /// <summary>
        /// The default width is 150 and is kept when the constructor gets zero or a negative width:
        /// editWidth 0 gives 150, while 200 gives 200. The EditWidth setter takes any value without
        /// this check.
        /// </summary>
        private double _editWidth=150;

        public SearchMenuButton(string key, string caption, string commandId, CommandParameter commandParameter, double editWidth, BindingOperation editValue, string hint = null)
            : base(key, caption, commandId, commandParameter)
        {
            _editValue = editValue;
            if (editWidth > 0)
            {
                _editWidth = editWidth;
            }

            // Hint stays null when not given.
            this.Hint = hint;
        }

        public BindingOperation EditValue
        {
            get { return _editValue; }
            set { _editValue = value; }
        }

        public double EditWidth
        {
            get { return _editWidth; }
            set { _editWidth = value; }
        }
    }


}
