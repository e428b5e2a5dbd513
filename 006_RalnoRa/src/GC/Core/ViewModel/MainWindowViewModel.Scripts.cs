using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>The scripts group of the System tab: the users' scripts the ribbon offers, each run from its button.</summary>
    public partial class MainWindowViewModel
    {
        /// <summary>
        /// A button opening the scripts' list, and one for each script the user may see that was marked to be
        /// on the ribbon, running it; from the sixth on they go in a split button.
        /// </summary>
        public void BuildScriptMenus()
        {
            if (_scriptGroup == null)
                _scriptGroup = new MenuGroup("ScriptsGroup", Localization.Language.Translate(45097));
            ClearGroup(_scriptGroup);
            _scriptGroup.Items.Add(CreateMenuButton("Scripts", Localization.Language.Translate(45097), new CommandParameter(typeof(EntityListViewModel), typeof(ScriptViewModel)),
                "16x16/script.png", "32x32/script.png", ShowView));
            var buttons = new ScriptPresenter().GetEntityList().Where(x => x.AddToRibbon)
                .Select(x => CreateMenuButton("script_" + x.Id, x.Name, new CommandParameter(x.Id.ToString()) { ExtraData = x }, "16x16/script.png", "32x32/script.png", RunScript)).ToList();
            AddWithMore(_scriptGroup, buttons, "scriptsButton");
        }

        /// <summary>The user changed: the group gets the scripts of the new user.</summary>
        public void RefreshScriptsMenu()
        {
            BuildScriptMenus();
        }

        /// <summary>Runs the script of the button (ExtraData).</summary>
        private void RunScript(CommandParameter param)
        {
            if (param.ExtraData is Script script)
                new ScriptPresenter().ExecuteScript(script);
        }
    }
}
