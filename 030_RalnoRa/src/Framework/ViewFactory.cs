namespace RalnoRa.Framework
{
    /// <summary>
    /// Encapsulates the process of retrieving/creating controls.
    /// </summary>
    public abstract class ViewFactory
    {
        /// <summary>
        /// The view manager is passed in but can be replaced later through the setter.
        /// </summary>
        private IViewManager _ViewManager;

        public ViewFactory(IViewManager ViewManager)
        {
            _ViewManager = ViewManager;
        }


        public IViewManager ViewManager
        {
            get { return _ViewManager; }
            set { _ViewManager = value; }
        }

        /// <summary>
        /// This function has to be overwritten to create or append a new View from a given ViewModel.
        /// </summary>
        /// <param name="ViewModel"></param>
        /// <returns></returns>
        public abstract IView CreateOrAppendView(ViewModelBase ViewModel);


        /// <summary>
        /// This function has to be overwritten to create or append a preloaded View from a given ViewModel.
        /// In most cases PreloadView will create or append a View just like CreateOrAppendView. 
        /// Than in the second Moment this View will be loaded and transfered to the ViewManager to be stored.
        /// </summary>
        /// <param name="ViewModel"></param>
        /// <returns></returns>
        public virtual IView PreloadView(ViewModelBase ViewModel)
        {
            // The base returns null, so factories that do not override this produce no preloaded
            // view.
            return null;
        }

        /// <summary>
        /// True for factories whose views are modal dialogs (ShowDialog returns once the dialog is
        /// closed). The base is not a dialog factory.
        /// </summary>
        public virtual bool IsDialog
        {
            get { return false; }
        }

        /// <summary>
        /// Shows the view of the view model as a dialog. The base creates (or appends) the view and
        /// shows it; dialog factories override this to wait for the dialog to close.
        /// </summary>
        public virtual void ShowDialog(ViewModelBase ViewModel)
        {
            IView view = CreateOrAppendView(ViewModel);
            if (view != null)
                view.Show(null);
        }

        /// <summary>
        /// Shows the view of the view model as a dialog on the entity selected in a list (an entity
        /// list's edit of a dialog factory's entity). The base shows the view with the entity.
        /// </summary>
        public virtual void ShowDialog(ViewModelBase ViewModel, object selectedEntity)
        {
            IView view = CreateOrAppendView(ViewModel);
            if (view != null)
                view.Show(selectedEntity);
        }
    }
}
