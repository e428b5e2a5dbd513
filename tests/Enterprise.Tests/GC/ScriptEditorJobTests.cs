using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The live script editor (ScriptEditorViewModel, as an entity list opens it): a new script of
    /// IEntityScript compiles as written, is saved with its read-only blocks and opens again by its id.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ScriptEditorJobTests
    {
        [Fact]
        public void ANewEntityScriptCompilesAndOpensAgainById()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    var editor = new ScriptEditorViewModel(null, typeof(IEntityScript), typeof(ItemBE));
                    editor.ClassName = "ItemRules";
                    string text = editor.CurrentScript.ScriptData;
                    Assert.Equal("    }\n}\n", text.Substring(editor.CurrentScript.BaseBlocks[1].StartOffset));

                    editor.Test(text);
                    Assert.Contains(dispatcher.Messages, x => x.EndsWith(": 36522:TRANSLATE"));
                    editor.Save();

                    var opened = new ScriptEditorViewModel(editor.CurrentScript.Id.ToString(), typeof(IEntityScript), typeof(ItemBE));
                    Assert.Equal("ItemRules", opened.ClassName);
                    Assert.Equal(text, opened.CurrentScript.ScriptData);
                    Assert.Equal(2, opened.CurrentScript.BaseBlocks.Count);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
