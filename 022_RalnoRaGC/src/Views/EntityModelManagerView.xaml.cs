/*
 * A DevExpress dialog for managing entity models, driven by an EntityModelManagerViewModel. The
 * parameterless constructor sets the tool-window style, builds the UI and runs the same
 * configuration-gated right-click hook as the other views. The two-argument constructor chains to
 * it, then creates the view model for the given entity and action and binds it. Save closes the
 * window only on success, the cancel-new button undoes the new model before closing, and delete
 * leaves the window open.
 */
using DevExpress.Xpf.Core;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for EntityModelManagerView.xaml
    /// </summary>
    public partial class EntityModelManagerView : DXWindow
    {
        private EntityModelManagerViewModel _viewModel;

        public EntityModelManagerView() {
            DXToolWindow dxToolWindow = new DXToolWindow( this, new DXToolWindowStyle {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/form-save2.png",
                IconPathType = UriKind.Absolute
            } );
            InitializeComponent();
            VerifySpyPlugin();
        }

        /// <summary>
        /// Chaining to this() means the UI and the plugin check are in place before the view model
        /// is created.
        /// </summary>
        public EntityModelManagerView( Object entity, EntityModelAction action ) : this() {
            _viewModel = new EntityModelManagerViewModel( entity, action );
            _viewModel.EntityModelDataChanged += _viewModel_EntityModelDataChanged;
            // Calling the handler once here means it also runs for the data loaded by the view
            // model's constructor, not only on later changes.
            _viewModel_EntityModelDataChanged( _viewModel, EventArgs.Empty );
            this.DataContext = _viewModel;
        }

        private void _viewModel_EntityModelDataChanged( object sender, EventArgs e ) {

        }

        private void VerifySpyPlugin() {
            System.Configuration.Configuration currentConfiguration = ConfigurationManager.OpenExeConfiguration( Assembly.GetExecutingAssembly().Location );
            Boolean spyEnable = false;
            try {
                if ( currentConfiguration.AppSettings.Settings.AllKeys.Contains( "Spy Enable" ) ) {
                    spyEnable = Convert.ToBoolean( currentConfiguration.AppSettings.Settings[ "Spy Enable" ].Value );
                }
            }
            catch {
                spyEnable = false;
            }
            if ( spyEnable ) {
                if ( File.Exists( "plugins" + Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll" ) ) {
                    this.MouseRightButtonDown += delegate {
                        ( ( MainWindowViewModel )Application.Current.MainWindow.DataContext ).SpyEvent.MouseDown();
                    };
                }
            }
        }

        private void uiCancelBt_Click( Object sender, RoutedEventArgs e ) {
            this.DialogResult = false;
        }

        private void uiSaveModelBt_Click( Object sender, RoutedEventArgs e ) {
            // If SaveModel returns false, DialogResult is left unset and the dialog stays open.
            if ( _viewModel.SaveModel() ) {
                this.DialogResult = true;
            }
        }

        private void uiCancelNewModelBt_Click( Object sender, RoutedEventArgs e ) {
            _viewModel.CancelNewModel();
            this.DialogResult = false;
        }

        private void uiDeleteSelectedModel_Click( Object sender, RoutedEventArgs e ) {
            var img = ( ImageButton )sender;
            // for some reason it's really hard to get the real object. This should do.
            _viewModel.SelectedEntityModel = _viewModel.EntityModelData.FirstOrDefault( x => x.Guid.Equals( img.Tag ) );
            _viewModel.DeleteSelectedModel();
        }


    }
}
