using System;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The hidden casino screen (022 CasinoView, shown by CasinoViewFactory): no model, menu or
    /// commands of its own; the game keeps its own state.
    /// </summary>
    public class CasinoViewModel : ViewModelBase
    {
        public override Type ModelType => typeof(CasinoViewModel);

        public override string Title => "Casino";

        public override MenuGroups Menu => null;

        protected override bool CanExecute(CommandParameter param) => true;

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => null;
    }
}
