/*
 * Runs the main window's closing, ribbon and focus behaviour, and opens its side windows. Closing
 * takes one of three paths: flags that skip confirmation, a dirty-data prompt built on
 * HasPendingUpdates over _loadedViews, or a plain Yes/No prompt. Each path that lets the close go
 * ahead disposes the global sync service, ignoring any error, and then calls Shutdown.Now(false).
 * The ribbon context menu gets favorites entries whose Tag holds the clicked item's Name, and the
 * add and remove handlers read that name back. The two keyboard focus handlers work as a pair: one
 * tints the newly focused control and the other clears the background of the control that lost
 * focus.
 */
namespace RalnoRa.GC
{
    using DevExpress.Xpf.Bars;
    using DevExpress.Xpf.Ribbon;
    using MahApps.Metro.Controls;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using RalnoRa.Framework;
    using RalnoRa.GC.Core;
    using RalnoRa.GC.Core.Utils;
    using RalnoRa.GC.Core.ViewModel;
    using RalnoRa.GC.Utils;
    using RalnoRa.GC.Views;
    using RalnoRa.UI;
    using RalnoRa.Utils;
    using RalnoRa.Utils.BackgroundProcess;
    using static RalnoRa.Utils.Localization;
    using System.Windows.Media.Imaging;
    using System.Windows.Media;
    using DevExpress.Xpf.Grid;
    using System.Windows.Media.Animation;
    using System.Diagnostics;
    using System.Windows.Threading;
    using System.Windows.Input.StylusPlugIns;
    using DevExpress.Xpf.Map;
    using DevExpress.Xpf.Charts;
    using DevExpress.XtraScheduler.Native;
    using AutoUpdateViewModel = RalnoRa.ViewModel.AutoUpdateViewModel;

    public partial class MainWindow : DXRibbonWindow, IViewManager
    {
        /// <summary>
        /// [Callback] Gallery init.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event Arguments.</param>
        protected virtual void OnThemeDropDownGalleryInit(object sender, DropDownGalleryEventArgs e)
        {
            // Sets up the theme drop-down gallery so that each item shows a 64x64 image above its
            // caption, with no hover image and no group captions.
            DevExpress.Xpf.Bars.Gallery gallery = e.DropDownGallery.Gallery;
            gallery.AllowHoverImages = false;
            gallery.IsItemCaptionVisible = true;
            gallery.ItemGlyphLocation = Dock.Top;
            gallery.IsGroupCaptionVisible = DevExpress.Utils.DefaultBoolean.False;
            gallery.ItemGlyphSize = new System.Windows.Size(64, 64);
        }

        /// <summary>
        /// Handles the Closing event of the MainWindow control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.CancelEventArgs" /> instance containing the event data.</param>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // If any of these flags is set, the window closes with no prompt at all, and the
            // dirty-data check below is skipped as well.
            if (GlobalVars.GlobalHideShutdownConfirmation || BackupManagerView.ClosingApp || AutoUpdateWindow.ClosingApp || _mustShutdown || DataBaseAccessView.ClosingApp)
            {
                e.Cancel = false;
                // A failure while disposing is swallowed so that Shutdown.Now is still reached.
                // The same pattern appears in the other two closing paths.
                try
                {
                    GlobalVars.GlobalSyncService.Dispose();
                }
                catch
                {

                }

                Shutdown.Now(false);

                return;
            }

            // This check runs only when the user's preference asks for it and at least one loaded
            // view is dirty. The prompt then puts the extra text from Translate(39503) in front of
            // the usual question.
            if (SystemSettings.CurrentUser.Preferences.AskConfirmationWhenIsDirty && HasPendingUpdates())
            {
                if (MessageDispatcher.Show(Language.Translate(39503) + Language.Translate(32852) + " " + Title + "?", Title, MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
                {
                    // Any answer other than Yes cancels the close and leaves the application
                    // running.
                    e.Cancel = true;

                    return;
                }
                else
                {
                    try
                    {
                        GlobalVars.GlobalSyncService.Dispose();
                    }
                    catch
                    {

                    }

                    Shutdown.Now(false);

                    // Returning here keeps the plain confirmation below from being shown a second
                    // time after the user already answered Yes.
                    return;
                }
            }


            // This is reached when the preference is off or no view is dirty. Any answer other
            // than Yes cancels the close.
            if (MessageDispatcher.Show(Language.Translate(32852) + " " + Title + "?", Title, MessageButton.YesNo, MessageImage.Question) != MessageResult.Yes)
            {
                e.Cancel = true;

                return;
            }

            try
            {
                GlobalVars.GlobalSyncService.Dispose();
            }
            catch
            {

            }

            Shutdown.Now(false);
        }

        /// <summary>
        /// Returns true as soon as the first loaded view reports IsDirty. Views whose ViewModel is
        /// null are skipped, and an empty _loadedViews gives false.
        /// </summary>
        private bool HasPendingUpdates()
        {
            bool hasDirtyView = false;

            foreach (IView view in _loadedViews.Values)
            {
                if (view.ViewModel != null && view.ViewModel.IsDirty())
                {
                    hasDirtyView = true;
                    break;
                }
            }


            if (hasDirtyView)
                return true;

            return false;
        }

        /// <summary>
        /// Handles the Click event of the XDIcon control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ItemClickEventArgs"/> instance containing the event data.</param>
        private void XDIcon_ItemClick(object sender, ItemClickEventArgs e)
        {
            ShowAboutView();
        }

        /// <summary>
        /// Handles the click event of a menu item requesting to show the About window.
        /// </summary>
        private void viewModel_RequestShowAbout(object sender, System.EventArgs e)
        {
            ShowAboutView();
        }

        /// <summary>
        /// Shows the About View.
        /// </summary>
        private void ShowAboutView()
        {
            try
            {
                // At most one LicenseView is opened by this method. If one is already open,
                // nothing happens, and the existing window is not activated here.
                if (!RalnoRa.GC.Utils.Utils.IsWindowOpen<Window>(typeof(LicenseView)))
                {
                    LicenseView licenseView = new LicenseView(new LicenseViewModel());
                    licenseView.Show();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and also shown to the user, so a failure to open the About
                // view does not propagate to the caller.
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32284), Language.Translate(32853) + ":\n" + ex.Message);
            }
        }

        /// <summary>
        /// Handles the click event of a menu item requesting for the view "External Connections".
        /// </summary>
        private void viewModel_ShowExternConnViewRequest(object sender, System.EventArgs e)
        {
            // ShowDialog is modal, so this handler does not return until the External Connections
            // window is closed.
            new ExternalConnectionManagerView().ShowDialog();
        }

        private void updatesAvailable_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // When a debugger is attached, the update is not started and only a message box is
            // shown.
            if (!Debugger.IsAttached)
            {
                // The update is refused while any background process is registered with
                // BackgroundProcessManager.
                if (BackgroundProcessManager.Processes.Count > 0)
                {
                    MessageDispatcher.ViewMessage(Language.Translate(41022), Language.Translate(41023));
                    return;
                }

                AutoUpdateWindow win = new AutoUpdateWindow(AutoUpdateViewModel.UpdateMode.DownloadStart, null);
                win.ShowDialog();
                // The flag is cleared once the dialog closes, whatever the dialog's outcome was.
                ViewModel.UpdatesAvailable = false;

            }
            else
            {
                System.Windows.MessageBox.Show(Language.Translate(41024));
            }
        }

        private void apiUpdatesAvailable_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (!Debugger.IsAttached)
            {
                // As with the application update, the API update starts only when no debugger is
                // attached.
                ViewModel.LaunchAPIUpdate();
            }
            else
            {
                System.Windows.MessageBox.Show(Language.Translate(41024));
            }
        }

        private void RibbonPopupMenuShowing(object sender, RibbonPopupMenuShowingEventArgs e)
        {
            // The cast assumes the menu is a PopupMenu. The "viewButtonsCommandId" link is added
            // to every ribbon popup, even when no bar item was clicked, and it refers to an
            // existing item by BarItemName.
            var menuLinks = ((PopupMenu)e.Menu).ItemLinks;
            BarCheckItemLink viewButtonsCommandIdAdd = new BarCheckItemLink
            {
                BarItemName = "viewButtonsCommandId"
            };
            menuLinks.Add(viewButtonsCommandIdAdd);

            if (e.BarItem != null)
            {
                RibbonControl ribbonControl = (RibbonControl)sender;
                BarButtonItem bbi = null;
                ImageSource image = null;
                Type barType = e.BarItem.GetType();

                // Favorites entries start as allowed only when the selected ribbon page's name
                // matches a group in the view model's menu.
                bool isButton = this.viewModel.Menu.FindGroup(ribbonControl.SelectedPage.Name) != null; // Validate if the selected menu isn't a main menu option.

                // The type checks use exact type equality, so only plain BarButtonItem and
                // BarSplitButtonItem can qualify. A split button is excluded when it acts as a
                // drop-down or is named "optionsUser".
                if (barType.Equals(typeof(BarSplitButtonItem)))
                {
                    BarSplitButtonItem bsbi = (BarSplitButtonItem)e.BarItem;

                    if (bsbi.ActAsDropDown || bsbi.Name == "optionsUser")
                        isButton = false;
                }
                else if (!barType.Equals(typeof(BarButtonItem)))
                {
                    isButton = false;
                }

                if (isButton)
                {
                    image = new System.Windows.Media.Imaging.BitmapImage(RalnoRa.Resources.ResourceManager.GetImage("16x16/gear.png"));
                    // The Tag carries the clicked item's Name so that the item behind the menu
                    // entry stays known. The click handler itself opens FavoritesConfigView and
                    // does not read the Tag.
                    BarButtonItem favoritesConfig = new BarButtonItem
                    {
                        Name = "ShowFavoritesConfig",
                        Tag = e.BarItem.Name,
                        Content = Language.Translate(38071),
                        Glyph = image,
                    };
                    favoritesConfig.ItemClick += favoritesConfig_ItemClick;
                    ((PopupMenu)e.Menu).ItemLinks.Add(favoritesConfig);

                    // The entry offered depends on whether the item's name is already a key in the
                    // favorites buttons. If it is, "remove" is shown; otherwise "add" is shown. In
                    // both cases the name goes into Tag for the handler to read.
                    if (GlobalVars.MenuFavoritesConfig.Buttons.ContainsKey(e.BarItem.Name))
                    {
                        image = new System.Windows.Media.Imaging.BitmapImage(RalnoRa.Resources.ResourceManager.GetImage("16x16/favorite_remove.png"));

                        bbi = new BarButtonItem
                        {
                            Name = "removeFromFavoritesCommandId",
                            Tag = e.BarItem.Name,
                            Content = Language.Translate(38065),
                            Glyph = image,
                        };
                        bbi.ItemClick += removeFromFavoritesCommandId_ItemClick;
                    }
                    else
                    {
                        image = new System.Windows.Media.Imaging.BitmapImage(RalnoRa.Resources.ResourceManager.GetImage("16x16/favorite.png"));

                        bbi = new BarButtonItem
                        {
                            Name = "addToFavoritesCommandId",
                            Tag = e.BarItem.Name,
                            Content = Language.Translate(38064),
                            Glyph = image,
                        };
                        bbi.ItemClick += addToFavoritesCommandId_ItemClick;
                    }

                    if (bbi != null)
                    {
                        ((PopupMenu)e.Menu).ItemLinks.Add(bbi);
                    }
                }
            }
        }

        private void favoritesConfig_ItemClick(object sender, ItemClickEventArgs e)
        {
            new FavoritesConfigView().ShowDialog();
        }

        private void viewButtonsCommandId_ItemClick(object sender, ItemClickEventArgs e)
        {
            new RibbonButtonsCommandIdView(this.viewModel.Menu).ShowDialog();
        }

        private void ConfigDashboard_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The event is raised only when it has subscribers, which avoids a null reference on
            // an event with no handlers.
            if (ShowConfigDashboardRequest != null)
                ShowConfigDashboardRequest(this, EventArgs.Empty);
        }

        /// <summary>
        /// Exceptions are logged and not rethrown, so callers continue even if the ribbon could not
        /// be unmerged.
        /// </summary>
        public void UnMergeRibbon(RibbonControl childRibbon)
        {
            try
            {
                MainMenu.UnMerge(childRibbon);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// As with unmerging, a failed merge is only logged and the caller is not told.
        /// </summary>
        public void MergeRibbon(RibbonControl childRibbon)
        {
            try
            {
                MainMenu.Merge(childRibbon);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Uses the user's EditModeColorBackground when preferences exist and the value is
        /// non-empty, and a fixed default colour otherwise. A new brush is created for each focus
        /// change and set to 0.4 opacity.
        /// </summary>
        private void KeyboardGotKeyboardFocusEventHandler(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            string sColor;

            if (SystemSettings.CurrentUser.Preferences != null && !string.IsNullOrEmpty(SystemSettings.CurrentUser.Preferences.EditModeColorBackground))
            {
                sColor = SystemSettings.CurrentUser.Preferences.EditModeColorBackground;
            }
            else
            {
                sColor = "#FFD1BC36";
            }

            // Only TextBox, TextBlock, ComboBox and PasswordBox get the tint. Any other control
            // that receives focus is left unchanged.
            if (e.NewFocus is System.Windows.Controls.TextBox)
            {
                (e.NewFocus as System.Windows.Controls.TextBox).Background = (Brush)new System.Windows.Media.BrushConverter().ConvertFromString(sColor);
                (e.NewFocus as System.Windows.Controls.TextBox).Background.Opacity = 0.4;
            }
            else if (e.NewFocus is System.Windows.Controls.TextBlock)
            {
                (e.NewFocus as System.Windows.Controls.TextBlock).Background = (Brush)new System.Windows.Media.BrushConverter().ConvertFromString(sColor);
                (e.NewFocus as System.Windows.Controls.TextBlock).Background.Opacity = 0.4;
            }
            else if (e.NewFocus is System.Windows.Controls.ComboBox)
            {
                (e.NewFocus as System.Windows.Controls.ComboBox).Background = (Brush)new System.Windows.Media.BrushConverter().ConvertFromString(sColor);
                (e.NewFocus as System.Windows.Controls.ComboBox).Background.Opacity = 0.4;
            }
            else if (e.NewFocus is System.Windows.Controls.PasswordBox)
            {
                (e.NewFocus as System.Windows.Controls.PasswordBox).Background = (Brush)new System.Windows.Media.BrushConverter().ConvertFromString(sColor);
                (e.NewFocus as System.Windows.Controls.PasswordBox).Background.Opacity = 0.4;
            }
        }

        /// <summary>
        /// For the same four control types, the background is set to null rather than restored to
        /// an earlier value. This undoes the tint applied when the control got focus.
        /// </summary>
        private void KeyboardLostKeyboardFocusEventHandler(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            if (e.OldFocus is System.Windows.Controls.TextBox)
            {
                (e.OldFocus as System.Windows.Controls.TextBox).Background = null;
            }
            else if (e.OldFocus is System.Windows.Controls.TextBlock)
            {
                (e.OldFocus as System.Windows.Controls.TextBlock).Background = null;
            }
            else if (e.OldFocus is System.Windows.Controls.ComboBox)
            {
                (e.OldFocus as System.Windows.Controls.ComboBox).Background = null;
            }
            else if (e.OldFocus is System.Windows.Controls.PasswordBox)
            {
                (e.OldFocus as System.Windows.Controls.PasswordBox).Background = null;
            }
        }

        /// <summary>
        /// Returns the loaded view registered under viewId, or null when no view with that id is
        /// loaded.
        /// </summary>
        public IView GetIView(string viewId)
        {
            if (_loadedViews.ContainsKey(viewId))
            {
                return _loadedViews[viewId];
            }
            return null;
        }

        /// <summary>
        /// If Tag is not a string, the view model receives null. The Tag is set to the ribbon
        /// item's Name when the context menu is built.
        /// </summary>
        private void addToFavoritesCommandId_ItemClick(object sender, ItemClickEventArgs e)
        {
            this.viewModel.AddToFavorites(e.Item.Tag as string);
        }

        private void removeFromFavoritesCommandId_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Reads back the same Name stored in Tag and asks the view model to remove that item
            // from the favorites.
            this.viewModel.RemoveFromFavorites(e.Item.Tag as string);
        }

        private void showBackgroundProcess_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Opens the progress window for the registered background processes.
            BackgroundProcessManager.ShowProgressWindow();
        }

        private void version_click(object sender, ItemClickEventArgs e)
        {
            ShowCasinoView();
        }

        /// <summary>
        /// Shows the Casino View
        /// </summary>
        private void ShowCasinoView()
        {
            try
            {
                // If no view factory is registered for CasinoViewModel, the method does nothing.
                ViewFactory viewFactory = Services.ViewFactoryService.GetService<CasinoViewModel>();
                if (viewFactory != null)
                {
                    // A fresh view model is created so that its AllowMultipleInstances and ViewId
                    // can be read before deciding what to do.
                    CasinoViewModel casinoViewModel = new CasinoViewModel();

                    // A new view is created when multiple instances are allowed or no view with
                    // this id exists yet. Otherwise the existing view is shown by its id, and the
                    // new view model is not used further.
                    if (casinoViewModel.AllowMultipleInstances || !viewFactory.ViewManager.ViewExists(casinoViewModel.ViewId))
                    {
                        viewFactory.CreateOrAppendView(casinoViewModel).Show();
                    }
                    else
                    {
                        viewFactory.ViewManager.ShowView(casinoViewModel.ViewId, null);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and shown to the user, so a failure here does not escape the
                // version click handler.
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33101), Language.Translate(33129) + ex.Message);
            }
        }
    }
}
