/*
 * A modal window that hosts a view with its ribbon hidden, saves through the view model's
 * SaveEntity method, and closes with a true or false dialog result. Its owner is the nearest
 * Window above the given element, or the application's context window when there is none.
 */
using DevExpress.Xpf.Core;
using System.Windows;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Lógica interna para ViewShowDialog.xaml
    /// </summary>
    public partial class ViewShowDialog : DXWindow
    {
        private IView _view;

        public ViewShowDialog(IView view, FrameworkElement owner = null)
        {
            // Walks up the Parent chain until a Window is found; if none is found, owner ends as
            // null and the fallback owner is used.
            if (owner != null && !(owner is Window))
            {
                do
                {
                    owner = (FrameworkElement)owner.Parent;
                }
                while (owner != null && !(owner is Window));
            }
            if (owner != null)
                this.Owner = owner as Window;
            else
                this.Owner = App.ContextWindow();

            if (view.Ribbon != null && view.Ribbon is FrameworkElement)
                (view.Ribbon as FrameworkElement).Visibility = Visibility.Collapsed;

            _view = view;
            InitializeComponent();

            if (_view is UIElement)
                this.Main.Children.Insert(0, (UIElement)_view);
        }

        private void Button_Save(object sender, RoutedEventArgs e)
        {
            try
            {
                // SaveEntity is looked up by name through reflection and called with a single null
                // argument; the dialog reports true and closes only if that call returns without
                // throwing.
                _view.ViewModel.GetType().GetMethod("SaveEntity").Invoke(_view.ViewModel, new object[] { null });
                this.DialogResult = true;
                this.Close();
            }
            catch (System.Exception ex)
            {
                // Reflection wraps the method's own exception in a TargetInvocationException, so
                // the inner exception is unwrapped to show its real message.
                System.Exception cause = (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
                MessageBox.Show(this, cause.Message);
            }
        }

        private void Button_Cancel(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
