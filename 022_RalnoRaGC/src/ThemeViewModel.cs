/*
 * Wraps one theme as a selectable entry. Selecting it applies the theme to the whole application,
 * writes its name to the executable's appSettings and, when it differs, to the current user's
 * preferences. Deselection, and selection while MainWindow.isLoading is set, do nothing, so
 * marking the current theme during load does not rewrite settings. Failures in applying or saving
 * the config are logged. A failed preference save is swallowed.
 */
using System;
using System.Configuration;
using System.Reflection;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC
{
    public class ThemeViewModel : BindableBase
    {
        private bool isSelected;

        public ThemeViewModel(Theme _theme)
        {
            // A null theme is rejected.
            Theme = _theme ?? throw new ArgumentNullException();
        }

        public Theme Theme { get; private set; }

        public bool IsSelected
        {
            get { return isSelected; }
            // SetProperty calls OnIsSelectedChanged only when the value actually changes.
            set { SetProperty(ref isSelected, value, nameof(IsSelected), OnIsSelectedChanged); }
        }

        private void OnIsSelectedChanged()
        {
            if (!IsSelected || MainWindow.isLoading)
                return;

            try
            {
                ApplicationThemeHelper.ApplicationThemeName = Theme.Name;

                var config = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
                // Removing the key first makes Add store just the new name rather than combining
                // it with an existing entry.
                config.AppSettings.Settings.Remove("ApplicationThemeName");
                config.AppSettings.Settings.Add("ApplicationThemeName", Theme.Name);
                // Minimal mode writes only modified settings.
                config.Save(ConfigurationSaveMode.Minimal);

                // Skips the preference save when the user's stored theme already matches.
                if (Theme.Name != SystemSettings.CurrentUser.Preferences.UserTheme)
                {
                    try
                    {
                        SystemSettings.CurrentUser.Preferences.UserTheme = Theme.Name;
                        ConfigHelper.Save<RalnoRa.Entities.Preferences>(SystemSettings.CurrentUser.Preferences, SecondaryIdMode.User);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                // Preference-save errors are caught inside and never reach this log.
                Log.Write(ex);
            }
        }
    }
}
