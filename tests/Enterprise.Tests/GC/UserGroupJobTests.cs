using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The ribbon's user groups screen (UserGroupViewModel on UserGroupPresenter, on MariaDB): a new group is kept with the
    /// actions its permission tree (built from the ribbon) leaves unticked, and the screen's list steps to it.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class UserGroupJobTests
    {
        [Fact]
        public void ANewGroupIsKeptWithItsPermissionTree()
        {
            if (!SalesDatabase.MySqlConfigured()) return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var ribbon = new MenuGroups();
                    var tables = new MenuGroup("TablesMenu", "Tabelas");
                    tables.Items.Add(new MenuButton("Items", "Artigos", "Items", new CommandParameter(typeof(EntityListViewModel), typeof(ItemViewModel))));
                    tables.Items.Add(new MenuButton("Families", "Famílias", "Families", new CommandParameter("families")));
                    ribbon.Items.Add(tables);

                    var screen = new UserGroupViewModel(false);
                    screen.TreeBuilder.BuilderTree(ribbon);
                    screen.NewEntity(null);
                    screen.UserGroup.Description = "Caixas";
                    TreeBuilder.CheckNodes(TreeBuilder.Nodes);
                    TreeBuilder.Nodes[0].Children.Single(x => x.Key == "TablesMenu").Children.Single(x => x.Key == "Items").SetIsChecked(false);
                    screen.SaveEntity(null);

                    var groups = new UserGroupPresenter();
                    UserGroupBE saved = groups.GetEntityList().Single(x => x.Description == "Caixas");
                    Assert.Contains("Items", groups.GetUserGroup(saved.Id).Permissions.Keys);
                    Assert.DoesNotContain("Families", groups.GetUserGroup(saved.Id).Permissions.Keys);
                    Assert.Equal(groups.LastUserGroupIndex, groups.GetUserGroupIndex(saved));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
