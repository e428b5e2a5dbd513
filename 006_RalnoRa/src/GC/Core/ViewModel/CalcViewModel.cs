using System;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>The kind of calculator 022's Calculator control is built as.</summary>
    public enum CalcType
    {
        Standard
    }

    /// <summary>
    /// The calculator of the ribbon's tools (button "Calc", one window at a time): the view does the
    /// sums, the tax is added or taken off in its side panel; nothing is stored. Its ViewId is the
    /// type's name, which ShowSingleView looks for to bring the open one forward.
    /// </summary>
    public class CalcViewModel : ViewModelBase
    {
        public override Type ModelType => null;

        public override string Title => Language.Translate(32720);

        public override MenuGroups Menu => null;

        protected override bool CanExecute(CommandParameter param) => true;

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => null;
    }
}
