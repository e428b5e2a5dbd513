using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's ribbon as the program builds it (MainWindowViewModel with the scheduler's and the user
    /// tasks' view models, on a new database, for an administrator): every button that opens a screen names a
    /// view model the screen can be made of as the view helper makes it (the entity lists' entity view model with
    /// its list constructor or none, the others with the button's ExtraData, or the second type it names, as their arguments), and every report
    /// or other class a button names is a class that can be made.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class RibbonScreensJobTests
    {
        [Fact]
        public void EveryRibbonScreenCanBeMadeFromItsButton()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true, ShowEntityViewDirectly = true } };
                try
                {
                    var main = new MainWindowViewModel(null, new RalnoRa.ViewModel.SchedulerViewModel(), new RalnoRa.ViewModel.UserTasksViewModel());
                    List<CommandParameter> parameters = Buttons(main.Menu.Items).Select(x => x.CommandParameter).Where(x => x?.Parameter1 != null).ToList();
                    Assert.Contains(parameters, x => x.Parameter1 == typeof(EntityListViewModel));

                    var faults = new List<string>();
                    foreach (CommandParameter parameter in parameters)
                    {
                        Type screen = parameter.Parameter1;
                        if (screen == typeof(EntityListViewModel))
                        {
                            Type entity = parameter.Parameter2;
                            if (entity == null || entity.IsAbstract || !typeof(ViewModelBase).IsAssignableFrom(entity)
                                || (entity.GetConstructor(new[] { typeof(bool) }) == null && entity.GetConstructor(Type.EmptyTypes) == null))
                                faults.Add(parameter.CommandId + ": no entity view model for its list (" + entity + ")");
                        }
                        else if (typeof(ViewModelBase).IsAssignableFrom(screen) && screen != typeof(SalesDocumentViewModel))
                        {
                            object[] arguments = parameter.ExtraData == null ? new object[0] : parameter.ExtraData as object[] ?? new[] { parameter.ExtraData };
                            if (screen.IsAbstract || !screen.GetConstructors().Any(c => Fits(c.GetParameters(), arguments) || (parameter.Parameter2 != null && Fits(c.GetParameters(), new object[] { parameter.Parameter2 }))))
                                faults.Add(parameter.CommandId + ": " + screen.FullName + " has no constructor for " + string.Join(", ", arguments.Select(x => x?.GetType().Name ?? "null")));
                        }
                        else if (!screen.IsClass || screen.IsAbstract)
                            faults.Add(parameter.CommandId + ": " + screen.FullName + " is no class that can be made");
                    }
                    Assert.Empty(faults);
                }
                finally
                {
                    MainWindowViewModel.GetMainMenuDelegate = null;
                }
            }
        }

        /// <summary>Whether the arguments fit the parameters (a trailing params array may be left empty).</summary>
        private static bool Fits(System.Reflection.ParameterInfo[] parameters, object[] arguments)
        {
            if (parameters.Length == arguments.Length + 1 && parameters[parameters.Length - 1].IsDefined(typeof(ParamArrayAttribute), false))
                parameters = parameters.Take(arguments.Length).ToArray();
            return parameters.Length == arguments.Length && parameters.Zip(arguments, (p, a) => a == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(a)).All(x => x);
        }

        private static IEnumerable<MenuButton> Buttons(IEnumerable<MenuItem> items)
        {
            foreach (MenuItem item in items)
            {
                if (item is MenuButton button)
                    yield return button;
                IEnumerable<MenuItem> children = item is MenuGroup group ? group.Items : item is SplitMenuButton split ? split.Items : null;
                if (children != null)
                    foreach (MenuButton child in Buttons(children))
                        yield return child;
            }
        }
    }
}
