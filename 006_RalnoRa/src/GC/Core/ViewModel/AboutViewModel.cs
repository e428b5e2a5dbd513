using System;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The "About" screen's view model (the main window registers AboutViewFactory for it). It has
    /// no record, presenter or ribbon of its own.
    /// </summary>
    public class AboutViewModel : ViewModelBase
    {
        public override Type ModelType { get { return typeof(AboutViewModel); } }
        public override string Title { get { return Language.Translate(32732); } }
        public override MenuGroups Menu { get { return null; } }
        public override PresenterBase BasePresenter { get { return null; } }
        public override object BaseModel { get { return null; } }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
    }
}
