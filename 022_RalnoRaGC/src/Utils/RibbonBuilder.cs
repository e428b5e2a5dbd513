/*
 * Turns a tree of framework menu objects (MenuGroups, MenuGroup and the various menu item kinds)
 * into DevExpress ribbon categories, pages, page groups and bar items, and later rebuilds or
 * re-checks parts of that ribbon. A BuildRibbon overload or AppendToRibbon walks the groups,
 * AppendRibbonPage makes one page per group, CreateGroup fills page groups, and the Create*
 * factories turn each leaf item into a bar item bound to a CommandWrapper. Two static fields are
 * shared by every call: _viewId, which each entry point sets first so that the commands created
 * afterwards carry the view's identifiers, and _logo, a template put at the front of every
 * non-empty page. Page and group enabling comes from
 * SystemSettings.CurrentUser.CheckActionPermission keyed by the menu Key, and Refresh recomputes
 * it and then raises RibbonRefreshed.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Bars;
using System.Windows.Data;
using RalnoRa.UI;
using System.Windows.Controls;
using DevExpress.Xpf.Utils.Themes;
using System.Windows.Threading;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;

namespace RalnoRa.GC.Utils
{
    public static partial class RibbonBuilder
    {
        /// <summary>
        /// Raised at the end of every Refresh overload, with the ribbon as sender, after all
        /// permissions and rebuilds have been applied.
        /// </summary>
        public static event EventHandler RibbonRefreshed;
        /// <summary>
        /// Pair of view identifiers passed to every CommandWrapper created while it is set; null
        /// means commands are built from the command ID alone. Being static, its value is shared by
        /// every ribbon built through this class.
        /// </summary>
        private static Tuple<string,string> _viewId;
        /// <summary>
        /// Changing this only affects items created afterwards; commands already on the ribbon keep
        /// the identifiers they were built with.
        /// </summary>
        public static Tuple<string, string> ViewId
        {
            get { return _viewId; }
            set { _viewId = value; }
        }

        /// <summary>
        /// Logo template shared by every page built after it is set; it stays set across later
        /// builds until a BuildRibbon call passes a new logo.
        /// </summary>
        public static DataTemplate _logo;
        /// <summary>
        /// Fills the first category of an existing ribbon with one page per menu group, without
        /// removing the pages that are already there. _viewId is reset to null, so the commands
        /// built here carry no view identifiers.
        /// </summary>
        public static void BuildRibbon(RibbonControl ribbon, MenuGroups Menu, Uri logo = null)
        {
            // With no logo argument the previous _logo is kept, so an earlier logo still appears
            // on the pages built now.
            if (logo != null)
            {
                _logo = CreateLogo(logo);
            }
            _viewId = null;
            ribbon.ToolbarShowMode = RibbonQuickAccessToolbarShowMode.ShowBelow;
            ribbon.ShowApplicationButton = false;
            ribbon.AllowCustomization = false;
            ribbon.RibbonStyle = RibbonStyle.Office2019;
            ribbon.AllowKeyTips = false;
            ribbon.ToolbarShowMode = RibbonQuickAccessToolbarShowMode.ShowBelow;
            RibbonDefaultPageCategory category;
            // A ribbon with no categories gets a default page category so the index lookup below
            // has something to read; the first category must be a RibbonDefaultPageCategory for
            // the rest to work.
            if (ribbon.ActualCategories.Count == 0)
            {
                RibbonDefaultPageCategory categ = new RibbonDefaultPageCategory();
                ribbon.Categories.Add(categ);
            }
            category = ribbon.ActualCategories[0] as RibbonDefaultPageCategory;
            category.AllowRemoveFromParentDuringCustomization = false;
            category.Caption = Menu.Caption;
            foreach (MenuGroup m in Menu.Items)
            {
                // The group keyed "SystemMenu" is merged into the category's last existing page
                // rather than getting a new page; Enumerable.Last throws on an empty sequence, so
                // the category must already hold a page. That page's Name and Caption are then
                // overwritten with the group's.
                if (m.Key == "SystemMenu")
                {
                    RibbonPage page = category.Pages.Last();
                    AppendRibbonPage(category, m, page);
                }
                else
                {
                    AppendRibbonPage(category, m);
                }
            }
        }

        /// <summary>
        /// Replaces every category on the ribbon with a single new one holding one page per menu
        /// group, and stores viewId so all commands built here carry it.
        /// </summary>
        public static void BuildRibbon(this RibbonControl ribbon, MenuGroups Menu, string CategoryName, Tuple<string,string> viewId,bool PosMode = false)
        {
            _viewId = viewId;
            ribbon.ToolbarShowMode = RibbonQuickAccessToolbarShowMode.ShowBelow;
            ribbon.ShowApplicationButton = false;
            ribbon.AllowCustomization = false;
            ribbon.RibbonStyle = RibbonStyle.Office2019;
            ribbon.AllowKeyTips = false;
            ribbon.ToolbarShowMode = RibbonQuickAccessToolbarShowMode.ShowBelow;
            RibbonPageCategoryBase category;
            // PosMode picks a default page category, otherwise a contextual RibbonPageCategory is
            // used.
            if (PosMode)
            {
                category = new RibbonDefaultPageCategory();
            }
            else
            {
                category = new RibbonPageCategory();
            }
            category.AllowRemoveFromParentDuringCustomization = false;
            category.Caption = CategoryName;
            // A caption binding, when given, takes over the static CategoryName set just above.
            if (Menu.CaptionBinding != null)
            {
                category.SetBinding(RibbonPageCategory.CaptionProperty, GetBinding(Menu.CaptionBinding));
            }
            // Clearing first means any pages from an earlier build are dropped together with their
            // categories.
            ribbon.Categories.Clear();
            ribbon.Categories.Add(category);
            foreach (MenuGroup m in Menu.Items)
            {
                AppendRibbonPage(category, m);
            }
        }

        /// <summary>
        /// Adds one more category beside the existing ones without clearing or restyling the
        /// ribbon. _viewId is overwritten and stays set after this returns, so later builds that
        /// don't set it reuse these identifiers.
        /// </summary>
        public static void AppendToRibbon(RibbonControl ribbon, MenuGroups Menu, string CategoryName, Tuple<string, string> viewId)
        {
            _viewId = viewId;
            ribbon.ToolbarShowMode = RibbonQuickAccessToolbarShowMode.ShowBelow;
            RibbonPageCategory category = new RibbonPageCategory();
            category.Caption = CategoryName;
            ribbon.Categories.Add(category);
            foreach (MenuGroup m in Menu.Items)
            {
                AppendRibbonPage(category, m);
            }
        }

        /// <summary>
        /// Passes a null view id, so this also clears _viewId for any items created afterwards.
        /// </summary>
        public static void Refresh(this RibbonControl ribbon)
        {
            Refresh(ribbon, null, null);
        }

        public static void Refresh(this RibbonControl ribbon, MenuGroup MenuToRebuild)
        {
            Refresh(ribbon, MenuToRebuild, null);
        }

        /// <summary>
        /// Walks every page and page group of every category: the page or group whose Name equals
        /// MenuToRebuild.Key is rebuilt in place, and every page and every other group has its
        /// enabled state recomputed. With MenuToRebuild null nothing is rebuilt and only
        /// permissions are refreshed.
        /// </summary>
        public static void Refresh(this RibbonControl ribbon, MenuGroup MenuToRebuild,Tuple<string, string> viewId)
        {
            // Set before any rebuild so the recreated commands use the new view identifiers.
            _viewId = viewId;
            foreach (RibbonPageCategoryBase category in ribbon.ActualCategories)
            {
                foreach (RibbonPage page in category.Pages)
                {
                    // The existing page object is reused and its groups dropped; because a page is
                    // passed in, AppendRibbonPage won't insert it into the category a second time.
                    if (MenuToRebuild != null && page.Name == MenuToRebuild.Key)
                    {
                        page.Groups.Clear();
                        AppendRibbonPage(category, MenuToRebuild, page);
                    }
                    // Applied after any rebuild because AppendRibbonPage also assigns IsEnabled;
                    // the result is the same permission check for the page's name.
                    page.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission(page.Name);
                    foreach (RibbonPageGroup pageGroup in page.Groups)
                    {
                        // A matched group is emptied and refilled by CreateGroup, which recomputes
                        // its own enabled and visible state, so the else branch is skipped for it.
                        if (MenuToRebuild != null && pageGroup.Name == MenuToRebuild.Key)
                        {
                            ClearGroupButtons(ribbon, pageGroup);
                            CreateGroup(MenuToRebuild, pageGroup);
                        }
                        else
                        {
                            // A group is enabled only when the user holds the permission for its
                            // name and it contains at least one item; an empty group stays
                            // disabled even with permission.
                            pageGroup.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission(pageGroup.Name) && pageGroup.Items.Count > 0;
                        }
                    }
                }
            }
            if (RibbonRefreshed != null)
            {
                RibbonRefreshed(ribbon, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Removes every bar item from the group so CreateGroup can refill the same group object.
        /// </summary>
        private static void ClearGroupButtons(RibbonControl ribbon,RibbonPageGroup group)
        {
            group.Items.Clear();
        }

        /// <summary>
        /// Builds one ribbon page for a menu group, or refills CurrentPage when one is given. Leaf
        /// items are appended to the page's last group, so their order in the menu decides which
        /// group they land in; nested MenuGroup items each become a group of their own.
        /// </summary>
        private static void AppendRibbonPage(RibbonPageCategoryBase ribbon, MenuGroup group, RibbonPage CurrentPage = null)
        {
            // A supplied page keeps its position in the category; only a newly created page is
            // inserted at the end of this method.
            RibbonPage pag = CurrentPage ?? new RibbonPage();
            pag.AllowRemoveFromParentDuringCustomization = false;
                    pag.Caption = group.Caption;
            if (group.CaptionBinding != null)
            {
                pag.SetBinding(RibbonPage.CaptionProperty, GetBinding(group.CaptionBinding));
            }
            pag.Name = group.Key;
            pag.IsVisible = group.Visible;
            pag.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission(group.Key);
            // The logo goes into its own group at index 0 so it sits left of every other group;
            // pages whose menu group has no items get no logo.
            if (_logo != null && group.Items.Count > 0)
            {
                RibbonPageGroup _group = new RibbonPageGroup()
                {
                    Name = "logo_" + group.Key,
                    Caption = null,
                    AllowRemoveFromParentDuringCustomization = false,
                    AllowCollapse = false,
                    ShowCaptionButton = false,
                    IsCaptionButtonEnabled = false,
                    Focusable = false
                };
                var logo = new BarStaticItem
                {
                    Name = "logo_" + group.Key + "_item",
                    ContentTemplate = _logo,
                    Focusable = false
                };
                _group.Items.Add(logo);
                pag.Groups.Insert(0, _group);
            }
            // The type checks run in order and the first match wins, so a more specific menu type
            // has to be tested before any type it derives from. Items of a type not listed here
            // are skipped.
            foreach (RalnoRa.Framework.MenuItem m in group.Items)
            {
                // A nested menu group becomes a whole new page group; leaf items that follow it
                // are added to that group through GetLast.
                if (m is MenuGroup)
                {
                    pag.Groups.Add(CreateGroup((MenuGroup)m));
                    continue;
                }
                // GetLast creates an empty group when the page has none, so a leaf item at the
                // start of a page still gets a home.
                if (m is CustomPopupMenuButton)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateCustomPopupButton((CustomPopupMenuButton)m));
                    continue;
                }
                if (m is SearchMenuButton)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateSearchButton((SearchMenuButton)m));
                    continue;
                }
                if (m is SearchEntityMenuButton)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateSearchEntityButton((SearchEntityMenuButton)m));
                    continue;
                }
                if (m is SplitMenuButton)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateSplitButton((SplitMenuButton)m));
                    continue;
                }
                if (m is MenuButton)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateButton((MenuButton)m));
                    continue;
                }
                // At page level a separator starts a new group instead of drawing a line. A
                // separator before any group is ignored, so it can't leave an empty leading group;
                // for example, items [Separator, A, Separator, B] give two groups, [A] and [B].
                if (m is MenuSeparator)
                {
                    if (pag.Groups.Count > 0)
                    {
                        pag.Groups.Add(new RibbonPageGroup());
                    }
                    continue;
                }
                if (m is CheckMenuButton)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateCheckButton((CheckMenuButton)m));
                    continue;
                }
                if (m is ImageMenu)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateImage((ImageMenu)m));
                    continue;
                }
                if (m is CustomMenuItem)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateCustomMenuItem((CustomMenuItem)m));
                    continue;
                }
                if (m is MenuItemSeparator)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateSeparator());
                    continue;
                }
            }
            // The menu group's LastItem is handled after all Items so it always lands at the end
            // of the page. Its dispatch is the same as the loop's, with one extra case: a
            // MenuGroups entry adds one page group for each of its groups.
            if (group.LastItem != null)
            {
                RalnoRa.Framework.MenuItem m = group.LastItem;
                if (m is MenuGroup)
                {
                    pag.Groups.Add(CreateGroup((MenuGroup)m));
                }
                else if (m is CustomPopupMenuButton)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateCustomPopupButton((CustomPopupMenuButton)m));
                }
                else if (m is SearchMenuButton)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateSearchButton((SearchMenuButton)m));
                }
                else if (m is SearchEntityMenuButton)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateSearchEntityButton((SearchEntityMenuButton)m));
                }
                else if (m is SplitMenuButton)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateSplitButton((SplitMenuButton)m));
                }
                else if (m is MenuButton)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateButton((MenuButton)m));
                }
                else if (m is MenuSeparator)
                {
                    // As in the loop, a separator only opens a new group when the page already has
                    // one.
                    if (pag.Groups.Count > 0)
                    {
                        pag.Groups.Add(new RibbonPageGroup());
                    }
                }
                else if (m is MenuGroups)
                {
                    // Each group of the collection becomes a separate page group, in collection
                    // order.
                    foreach (RalnoRa.Framework.MenuGroup mg in ((MenuGroups)m).Items)
                    {
                        pag.Groups.Add(CreateGroup(mg));
                    }
                }
                else if (m is CheckMenuButton)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateCheckButton((CheckMenuButton)m));
                }
                else if (m is ImageMenu)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateImage((ImageMenu)m));
                }
                else if (m is CustomMenuItem)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateCustomMenuItem((CustomMenuItem)m));
                }
                else if (m is MenuItemSeparator)
                {
                    ((RibbonPageGroup)pag.Groups.GetLast()).Items.Add(CreateSeparator());
                }
            }
            // New pages go in just before the category's last page, so whatever page is last stays
            // last. For example, with pages [A, System], a new page B is inserted at index 1,
            // giving [A, B, System]; an empty category just receives the page.
            if (CurrentPage == null)
            {
                if (ribbon.Pages.Count == 0)
                {
                    ribbon.Pages.Add(pag);
                }
                else
                {
                    ribbon.Pages.Insert(ribbon.Pages.Count - 1, pag);
                }
            }
            // A page that ended up with no groups (no items and no logo) is hidden, overriding the
            // group's Visible flag set earlier.
            if (pag.Groups.Count == 0)
            {
                pag.IsVisible = false;
            }
        }

        /// <summary>
        /// Returns the last group of the collection, first adding a new empty group when there is
        /// none, so callers can always add items without checking the count.
        /// </summary>
        private static RibbonPageGroup GetLast(this RibbonPageGroupCollection Groups)
        {
            RibbonPageGroup group;
            if (Groups.Count > 0)
            {
                group = Groups[Groups.Count - 1];
            }
            else
            {
                group = new RibbonPageGroup();
                Groups.Add(group);
            }
            return group;
        }

        /// <summary>
        /// Fills a ribbon page group from a menu group, creating a new group or refilling
        /// CurrentGroup as Refresh does. Separators here become separator items inside the group
        /// instead of starting a new group, and nested menu groups that match none of the branches
        /// are not added.
        /// </summary>
        private static RibbonPageGroup CreateGroup(MenuGroup group, RibbonPageGroup CurrentGroup = null)
        {
            RibbonPageGroup gr = CurrentGroup ?? new RibbonPageGroup();
            gr.AllowRemoveFromParentDuringCustomization = false;
            gr.Name = group.Key;
                    gr.Caption = group.Caption;
            foreach (RalnoRa.Framework.MenuItem m in group.Items)
            {
                // Checks run in order and the first match wins, so derived menu types must come
                // before their base types.
                if (m is CustomPopupMenuButton)
                {
                    gr.Items.Add(CreateCustomPopupButton((CustomPopupMenuButton)m));
                    continue;
                }
                if (m is SearchMenuButton)
                {
                    gr.Items.Add(CreateSearchButton((SearchMenuButton)m));
                }
                else if (m is SearchEntityMenuButton)
                {
                    gr.Items.Add(CreateSearchEntityButton((SearchEntityMenuButton)m));
                }
                else if (m is SplitMenuButton)
                {
                    gr.Items.Add(CreateSplitButton((SplitMenuButton)m));
                }
                else if (m is MenuButton)
                {
                    gr.Items.Add(CreateButton((MenuButton)m));
                }
                else if (m is MenuSeparator)
                {
                    gr.Items.Add(new BarItemSeparator());
                }
                else if (m is CheckMenuButton)
                {
                    gr.Items.Add(CreateCheckButton((CheckMenuButton)m));
                }
                else if (m is ImageMenu)
                {
                    gr.Items.Add(CreateImage((ImageMenu)m));
                }
                else if (m is GalleryMenuGroup)
                {
                    gr.Items.Add(CreateGalleryItem((GalleryMenuGroup)m));
                }
                else if (m is CustomMenuItem)
                {
                    gr.Items.Add(CreateCustomMenuItem((CustomMenuItem)m));
                }
                else if (m is MenuItemSeparator)
                {
                    gr.Items.Add(CreateSeparator());
                }
            }
            // The test is on the menu's Items, not on the bar items created, so a menu holding
            // only unhandled item types still shows as an empty, visible group. Visibility is set
            // explicitly in both branches so that a refilled group doesn't keep its old state.
            if (group.Items.Count > 0)
            {
                gr.IsEnabled = SystemSettings.CurrentUser.CheckActionPermission(group.Key);
                gr.IsVisible = true;
                if (group.VisibleBinding != null)
                {
                    // The visible binding takes over from the IsVisible value assigned just above.
                    gr.SetBinding(RibbonPageGroup.IsVisibleProperty, GetBinding(group.VisibleBinding));
                }
            }
            else
            {
                gr.IsVisible = false;
            }
            return gr;
        }

        /// <summary>
        /// Builds a gallery whose item groups come from the menu group's children, each of which
        /// must be a MenuGroup because it is cast and read without a null check. Only MenuButton
        /// children become gallery items; other kinds are skipped.
        /// </summary>
        private static RibbonGalleryBarItem CreateGalleryItem(GalleryMenuGroup group)
        {
            RibbonGalleryBarItem gr = new RibbonGalleryBarItem();
            gr.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
            gr.Gallery = new Gallery();
            gr.Gallery.IsItemCaptionVisible = group.IsItemCaptionVisible;
            gr.Gallery.IsItemDescriptionVisible = group.IsItemDescriptionVisible;
            gr.Gallery.ItemGlyphLocation = Dock.Top;
            gr.Gallery.ItemCaptionHorizontalAlignment = HorizontalAlignment.Center;
            gr.Gallery.ItemContentHorizontalAlignment = HorizontalAlignment.Center;
            gr.Gallery.ColCount = group.ColCount;
            gr.Gallery.ItemAutoHeight = true;
            gr.Gallery.ItemAutoWidth = false;
            gr.Gallery.ItemCheckMode = GalleryItemCheckMode.Single;
            for (int i = 0; i < group.Items.Count; i++)
            {
                GalleryItemGroup itemgroup = new GalleryItemGroup();
                MenuGroup galleryMenu = group.Items[i] as MenuGroup;
                itemgroup.Caption = galleryMenu.Caption;
                foreach (RalnoRa.Framework.MenuItem m in galleryMenu.Items)
                {
                    if (m is MenuButton)
                    {
                        GalleryItem gitem = new GalleryItem();
                        MenuButton item = (MenuButton)m;
                        gitem.Name = item.CommandID;
                        gitem.CommandParameter = item.CommandParameter;
                        gitem.Caption = item.Caption;
                        // Unlike CreateButton, only a null _viewId is tested here, so a view id
                        // with an empty first identifier still goes into the command.
                        if (_viewId == null)
                        {
                            gitem.Command = new CommandWrapper(item.CommandID);
                        }
                        else
                        {
                            gitem.Command = new CommandWrapper(item.CommandID, _viewId.Item1,_viewId.Item2);
                        }
                        // When selection isn't allowed, any click that checks an item unchecks it
                        // at once, so gallery items act as plain command buttons and no selection
                        // stays visible.
                        if (!group.AllowItemSelection)
                        {
                            gitem.Checked += (object s, EventArgs e) =>
                            {
                                if (((GalleryItem)s).IsChecked) ((GalleryItem)s).IsChecked = false;
                            };
                        }
                        // A failed image load is printed to the console and the item is still
                        // added, just without a glyph; the large Icon is preferred over SmallIcon.
                        try
                        {
                            if (item.Icon != null)
                            {
                                gitem.Glyph = GetImage(item.Icon);
                            }
                            else if (item.SmallIcon != null)
                            {
                                gitem.Glyph = GetImage(item.SmallIcon);
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }
                        // The preselected item is the one whose CommandParameter.Action equals
                        // SelectedItem; items with a null CommandParameter never match.
                        if (!string.IsNullOrEmpty(group.SelectedItem) && group.AllowItemSelection && item.CommandParameter != null && item.CommandParameter.Action == group.SelectedItem)
                        {
                            gitem.IsChecked = true;
                        }
                        if (!string.IsNullOrEmpty(item.Hint))
                        {
                            gitem.Hint = item.Hint;
                        }
                        itemgroup.Items.Add(gitem);
                    }
                }
                // With selection allowed and no SelectedItem given, the first item of each item
                // group is checked, so every non-empty group starts with a selection.
                if (group.AllowItemSelection && itemgroup.Items.Count > 0 && string.IsNullOrEmpty(group.SelectedItem))
                {
                    itemgroup.Items[0].IsChecked = true;
                }
                gr.Gallery.Groups.Add(itemgroup);
            }
            return gr;
        }

        /// <summary>
        /// Builds a split button whose drop-down holds the menu's child items, built by the same
        /// factories; nested split buttons are built by recursion.
        /// </summary>
        private static BarSplitButtonItem CreateSplitButton(SplitMenuButton menu)
        {
            BarSplitButtonItem bi = new BarSplitButtonItem();
            bi.Name = menu.CommandID;
            // Without a main button the whole item only opens the drop-down instead of running its
            // own command.
            bi.ActAsDropDown = !menu.HaveMainButton;
            bi.ArrowAlignment = Dock.Right;
            bi.BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph;
            if (_viewId == null)
            {
                bi.Command = new CommandWrapper(menu.CommandID);
            }
            else
            {
                bi.Command = new CommandWrapper(menu.CommandID, _viewId.Item1, _viewId.Item2);
            }
            bi.CommandParameter = menu.CommandParameter;
            try
            {
                if (menu.SmallIcon != null)
                {
                    bi.Glyph = GetImage(menu.SmallIcon);
                }
                else
                {
                    // Set here when there is no small icon, but the glyph-size chain below always
                    // reassigns GlyphSize, so that chain decides the final size.
                    bi.GlyphSize = GlyphSize.Large;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            try
            {
                if (menu.Icon != null)
                {
                    bi.LargeGlyph = GetImage(menu.Icon);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // Size is chosen from which icons exist: only a large icon gives Large, only a small
            // one gives Small, and with both or neither IconSize decides. For example, Icon set,
            // SmallIcon null and IconSize Small still gives Large, because the first test matches
            // before IconSize is read.
            if (menu.Icon != null && menu.SmallIcon == null)
            {
                bi.GlyphSize = GlyphSize.Large;
            }
            else if (menu.Icon == null && menu.SmallIcon != null)
            {
                bi.GlyphSize = GlyphSize.Small;
            }
            else if (menu.IconSize == RibbonIconSize.Large)
            {
                bi.GlyphSize = GlyphSize.Large;
            }
            else if (menu.IconSize == RibbonIconSize.Small)
            {
                bi.RibbonStyle = DevExpress.Xpf.Bars.RibbonItemStyles.SmallWithText;
                bi.GlyphSize = GlyphSize.Small;
            }
            else
            {
                bi.GlyphSize = GlyphSize.Default;
            }
            bi.Content = menu.Caption;
            bi.ToolTip = menu.Caption;
            if (!string.IsNullOrEmpty(menu.Hint))
            {
                bi.Hint = menu.Hint;
            }
            PopupMenu pm = new PopupMenu();
            // Menu separators aren't handled in the drop-down; only MenuItemSeparator adds a line
            // there.
            foreach (RalnoRa.Framework.MenuItem m in menu.Items)
            {
                if (m is CustomPopupMenuButton)
                {
                    pm.Items.Add(CreateCustomPopupButton((CustomPopupMenuButton)m));
                    continue;
                }
                if (m is SearchMenuButton)
                {
                    pm.Items.Add(CreateSearchButton((SearchMenuButton)m));
                }
                else if (m is SearchEntityMenuButton)
                {
                    pm.Items.Add(CreateSearchEntityButton((SearchEntityMenuButton)m));
                }
                else if (m is CheckMenuButton)
                {
                    pm.Items.Add(CreateCheckButton((CheckMenuButton)m));
                }
                else if (m is SplitMenuButton)
                {
                    pm.Items.Add(CreateSplitButton((SplitMenuButton)m));
                }
                else if (m is MenuButton)
                {
                    pm.Items.Add(CreateButton((MenuButton)m));
                }
                else if (m is ImageMenu)
                {
                    pm.Items.Add(CreateImage((ImageMenu)m));
                }
                else if (m is MenuItemSeparator)
                {
                    pm.Items.Add(CreateSeparator());
                }
            }
            bi.PopupControl = pm;
            if (menu.VisibleBinding != null)
            {
                bi.SetBinding(BarItem.IsVisibleProperty, GetBinding(menu.VisibleBinding));
            }
            return bi;
        }

        /// <summary>
        /// Builds a plain command button; it is the only public factory here and, like the others,
        /// reads _viewId at call time.
        /// </summary>
        public static BarButtonItem CreateButton(MenuButton menu)
        {
            BarButtonItem bi = new BarButtonItem();
            bi.Name = menu.CommandID;
            bi.CommandParameter = menu.CommandParameter;
            // A view id whose first identifier is null or empty is treated as no view id, and the
            // command is built from the command ID alone.
            if (_viewId == null || string.IsNullOrEmpty(_viewId.Item1))
            {
                bi.Command = new CommandWrapper(menu.CommandID);
            }
            else
            {
                bi.Command = new CommandWrapper(menu.CommandID, _viewId.Item1,_viewId.Item2);
            }
            // Each icon loads in its own try, so a bad small icon doesn't stop the large one from
            // loading; errors go to the console.
            try
            {
                if (menu.SmallIcon != null)
                {
                    bi.Glyph = GetImage(menu.SmallIcon);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            try
            {
                if (menu.Icon != null)
                {
                    bi.LargeGlyph = GetImage(menu.Icon);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // Same size rules as the split button: the icon that exists wins, and IconSize only
            // decides when both or neither are set; the Small case also switches to the
            // small-with-text ribbon style.
            if (menu.Icon != null && menu.SmallIcon == null)
            {
                bi.GlyphSize = GlyphSize.Large;
            }
            else if (menu.Icon == null && menu.SmallIcon != null)
            {
                bi.GlyphSize = GlyphSize.Small;
            }
            else if (menu.IconSize == RibbonIconSize.Large)
            {
                bi.GlyphSize = GlyphSize.Large;
            }
            else if (menu.IconSize == RibbonIconSize.Small)
            {
                bi.RibbonStyle = DevExpress.Xpf.Bars.RibbonItemStyles.SmallWithText;
                bi.GlyphSize = GlyphSize.Small;
            }
            else
            {
                bi.GlyphSize = GlyphSize.Default;
            }
            bi.Content = menu.Caption;
            bi.ToolTip = menu.Caption;
            // The bound caption takes over Content only; ToolTip keeps the static caption set
            // above.
            if (menu.CaptionBinding != null)
            {
                bi.SetBinding(BarButtonItem.ContentProperty, GetBinding(menu.CaptionBinding));
            }
            if (!string.IsNullOrEmpty(menu.Hint))
            {
                bi.Hint = menu.Hint;
            }
            bi.IsVisible = menu.Visible;
            // The binding, when present, takes over the static Visible value set just before.
            if (menu.VisibleBinding != null)
            {
                bi.SetBinding(BarButtonItem.IsVisibleProperty, GetBinding(menu.VisibleBinding));
            }
            return bi;
        }

        /// <summary>
        /// Builds a toggle button; unlike the other buttons it sets no glyph size or ribbon style,
        /// and its checked state comes only from the optional binding.
        /// </summary>
        private static BarCheckItem CreateCheckButton(CheckMenuButton menu)
        {
            BarCheckItem bi = new BarCheckItem();
            bi.Name = menu.CommandID;
            if (_viewId == null || string.IsNullOrEmpty(_viewId.Item1))
            {
                bi.Command = new CommandWrapper(menu.CommandID);
            }
            else
            {
                bi.Command = new CommandWrapper(menu.CommandID, _viewId.Item1,_viewId.Item2);
            }
            bi.CommandParameter = menu.CommandParameter;
            try
            {
                if (menu.SmallIcon != null)
                {
                    bi.Glyph = GetImage(menu.SmallIcon);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            try
            {
                if (menu.Icon != null)
                {
                    bi.LargeGlyph = GetImage(menu.Icon);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            bi.Content = menu.Caption;
            bi.ToolTip = menu.Caption;
            // IsChecked is a binding description, not a boolean; without it the item's checked
            // state is not bound to anything.
            if (menu.IsChecked != null)
            {
                bi.SetBinding(BarCheckItem.IsCheckedProperty, GetBinding(menu.IsChecked));
            }
            if (menu.VisibleBinding != null)
            {
                bi.SetBinding(BarButtonItem.IsVisibleProperty, GetBinding(menu.VisibleBinding));
            }
            if (!string.IsNullOrEmpty(menu.Hint))
            {
                bi.Hint = menu.Hint;
            }
            return bi;
        }

        /// <summary>
        /// Builds a search box item from a template for TextButtonBoxSearch, copying plain settings
        /// from SearchBoxParameters and binding the rest by property path.
        /// </summary>
        private static BarCustomItem CreateSearchEntityButton(SearchEntityMenuButton menu)
        {
            FrameworkElementFactory searchControl = new FrameworkElementFactory(typeof(TextButtonBoxSearch));
            searchControl.SetValue(TextButtonBoxSearch.WidthProperty,menu.EditWidth);
            searchControl.SetValue(TextButtonBoxSearch.NullTextProperty, menu.Hint);
            searchControl.SetValue(TextButtonBoxSearch.EntityFieldProperty, menu.SearchBoxParameters.EntityField);
            searchControl.SetValue(TextButtonBoxSearch.EntityDescriptionFieldProperty, menu.SearchBoxParameters.EntityDescriptionField);
            searchControl.SetValue(TextButtonBoxSearch.NewEntityButtonVisibleProperty, menu.SearchBoxParameters.NewEntityButtonVisible);
            searchControl.SetValue(TextButtonBoxSearch.AllowFilteredSearchProperty, menu.SearchBoxParameters.AllowFilteredSearch);
            searchControl.SetValue(TextButtonBoxSearch.SearchWhenZeroProperty, menu.SearchBoxParameters.SearchWhenZero);
            searchControl.SetValue(TextButtonBoxSearch.SearchExtraTableProperty, menu.SearchBoxParameters.SearchExtraTable);
            searchControl.SetValue(TextButtonBoxSearch.SearchDynamicReportProperty, menu.SearchBoxParameters.SearchDynamicReport);
            // Each holder string is a property path on SearchBoxParameters.Source; an empty holder
            // leaves that control property unbound, so these bindings can be enabled one by one.
            if (!string.IsNullOrEmpty(menu.SearchBoxParameters.EntityDescriptionHolder))
            {
                searchControl.SetBinding(TextButtonBoxSearch.EntityDescriptionProperty, new Binding(menu.SearchBoxParameters.EntityDescriptionHolder) { Source = menu.SearchBoxParameters.Source });
            }
            if (!string.IsNullOrEmpty(menu.SearchBoxParameters.CurrentEntityHolder))
            {
                searchControl.SetBinding(TextButtonBoxSearch.CurrentEntityProperty, new Binding(menu.SearchBoxParameters.CurrentEntityHolder) { Source = menu.SearchBoxParameters.Source });
            }
            if (!string.IsNullOrEmpty(menu.SearchBoxParameters.GlobalListHolder))
            {
                searchControl.SetBinding(TextButtonBoxSearch.GlobalListProperty, new Binding(menu.SearchBoxParameters.GlobalListHolder) { Source = menu.SearchBoxParameters.Source });
            }
            if (!string.IsNullOrEmpty(menu.SearchBoxParameters.PresenterHolder))
            {
                searchControl.SetBinding(TextButtonBoxSearch.PresenterProperty, new Binding(menu.SearchBoxParameters.PresenterHolder) { Source = menu.SearchBoxParameters.Source });
            }
            if (!string.IsNullOrEmpty(menu.SearchBoxParameters.ReturnEntityHolder))
            {
                searchControl.SetBinding(TextButtonBoxSearch.ReturnEntityProperty, new Binding(menu.SearchBoxParameters.ReturnEntityHolder) { Source = menu.SearchBoxParameters.Source });
            }
            if (!string.IsNullOrEmpty(menu.SearchBoxParameters.DynamicReportGuidHolder))
            {
                searchControl.SetBinding(TextButtonBoxSearch.DynamicReportGuidProperty, new Binding(menu.SearchBoxParameters.DynamicReportGuidHolder) { Source = menu.SearchBoxParameters.Source });
            }
            return new BarCustomItem(menu,searchControl);
        }

        /// <summary>
        /// Shows a menu image at a fixed height of 60. Unlike the buttons, the image load is not
        /// wrapped in a try, so a null Icon or a failing load throws out of the ribbon build.
        /// </summary>
        private static BarStaticItem CreateImage(ImageMenu menu)
        {
            FrameworkElementFactory searchControl = new FrameworkElementFactory(typeof(Image));
            searchControl.SetValue(Image.HeightProperty, 60d);
            searchControl.SetValue(Image.SourceProperty, GetImage(menu.Icon));
            return new BarStaticItem()
            {
                ContentTemplate = new DataTemplate() { VisualTree = searchControl }
            };
        }

        /// <summary>
        /// Freezing makes the bitmap read-only, so the same instance can be shared by templates and
        /// used off the UI thread.
        /// </summary>
        private static BitmapImage GetImage(Uri image)
        {
            BitmapImage bi = new BitmapImage(image);
            bi.Freeze();
            return bi;
        }

        /// <summary>
        /// Turns a binding description into a WPF binding that updates its source on every property
        /// change.
        /// </summary>
        private static Binding GetBinding(BindingOperation bo)
        {
            // BindingMode is cast numerically, so the values of the description's mode must line
            // up with WPF's BindingMode members.
            Binding b = new Binding(bo.PropertyName)
            {
                Source = bo.Source,
                Mode = (BindingMode)bo.BindingMode,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };
            // The converter is named by an assembly-qualified type name; a type that can't be
            // found, or an instance that isn't an IValueConverter, leaves the binding with no
            // converter and no error. Activator needs a public parameterless constructor, and each
            // binding gets its own new converter instance.
            if (!string.IsNullOrEmpty(bo.ConverterNameWithAssemblyName))
            {
                Type objectType = Type.GetType(bo.ConverterNameWithAssemblyName);
                if (objectType != null)
                {
                    IValueConverter cv = Activator.CreateInstance(objectType) as IValueConverter;
                    if (cv != null)
                    {
                        b.Converter = cv;
                        if (bo.ConverterParameter != null)
                        {
                            b.ConverterParameter = bo.ConverterParameter;
                        }
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Builds the logo template stored in _logo: an image 50 high with 10 units of margin on
        /// the left and right.
        /// </summary>
        private static DataTemplate CreateLogo(Uri logo)
        {
            FrameworkElementFactory searchControl = new FrameworkElementFactory(typeof(Image));
            searchControl.SetValue(Image.HeightProperty, 50d);
            searchControl.SetValue(Image.SourceProperty, GetImage(logo));
            searchControl.SetValue(Image.MarginProperty, new Thickness(10, 0, 10, 0));
            return new DataTemplate() { VisualTree = searchControl };
        }

        /// <summary>
        /// Looks up a view factory by the item's Identifier and uses what it creates, for the
        /// item's DataContext, as the content template. The result is cast to DataTemplate at run
        /// time and throws if it is anything else.
        /// </summary>
        private static BarStaticItem CreateCustomMenuItem(CustomMenuItem item)
        {
            CustomMenuItemViewFactory converter = CustomMenuItemService.GetService(item.Identifier);
            return new BarStaticItem()
            {
                ContentTemplate = (DataTemplate)(object)converter.Create(item.DataContext)
            };
        }

        /// <summary>
        /// Used for the MenuItemSeparator kind, which draws a line among items instead of starting
        /// a new group.
        /// </summary>
        private static BarItemSeparator CreateSeparator()
        {
            return new BarItemSeparator();
        }
    }
}
