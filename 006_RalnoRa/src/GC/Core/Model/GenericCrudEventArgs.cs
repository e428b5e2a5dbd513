using System;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Core.Model
{
    /// <summary>
    /// MainWindowViewModel.ShowGenericCrudViewModel: the list editor the main window shows.
    /// </summary>
    public class GenericCrudEventArgs : EventArgs
    {
        public GenericCrudEventArgs(GenericCrudViewModel viewModel)
        {
            ViewModel = viewModel;
        }

        public GenericCrudViewModel ViewModel { get; }
    }
}
