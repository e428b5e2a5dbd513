/*
 * A modal preferences window owned by the application's main window. The constructor loads
 * CrmPreferences from user-scoped configuration into the view model. It falls back to a fresh
 * CrmPreferences when nothing is stored or loading throws. OK saves the preferences and returns
 * true; the other button returns false without saving.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Framework;
using System.Windows.Controls;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    public partial class CrmPreferencesView : DXWindow
    {
        /// <summary>
        /// Created by the field initializer, so it exists before the constructor sets DataContext
        /// and loads settings.
        /// </summary>
        private CrmPreferencesViewModel _viewModel = new CrmPreferencesViewModel();

        public CrmPreferencesView()
        {
            InitializeComponent();
            // With the main window as Owner, this dialog stays above it and is minimized with it.
            Owner = System.Windows.Application.Current.MainWindow;

            DataContext = _viewModel;
            LoadSettings();

        }

        #region Save settings

        public void SaveSettings()
        {
            try
            {
				// Saved at user scope, the same scope LoadSettings reads from.
				ConfigHelper.Save<CrmPreferences>(_viewModel.Preferences,
					SecondaryIdMode.User);
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Load settings

        public void LoadSettings()
        {
            try
            {
                CrmPreferences pref = ConfigHelper.Load<CrmPreferences>(SecondaryIdMode.User);
                if (pref != null)
                {
                    _viewModel.Preferences = pref;
                }
                else
                {
                    // No stored preferences yields a new CrmPreferences, so the view model never
                    // holds null after loading.
                    _viewModel.Preferences = new CrmPreferences();
                }
            }
            catch
            {
                _viewModel.Preferences = new CrmPreferences(); ;
            }



        }

        #endregion
        #region EventHandlers

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            SaveSettings();
            // DialogResult is set whether or not the save succeeded, since SaveSettings catches
            // its own exceptions. Setting it also closes a window opened with ShowDialog.
            DialogResult = true;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion
    }
}
