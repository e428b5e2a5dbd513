/*
 * Builds a SearchView from a SearchViewModel and its Cached value, and returns it without passing
 * it to the view manager.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class SearchViewFactory : ViewFactory
    {
        public SearchViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var vm = (SearchViewModel)ViewModel;

            return new SearchView(vm, vm.Cached);
        }

    }
}
