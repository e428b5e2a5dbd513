using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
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
    /// or other class a button names is a class that can be made; and every screen a button opens has the view
    /// factory the program's main window registers for its view model (or for a base of it, as ViewFactoryService
    /// looks them up), read from the metadata of the back office's own assembly (022, RalnoRa.GC:
    /// ViewFactoryService.Register&lt;T&gt;), which Mono cannot load.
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

        [Fact]
        public void EveryRibbonScreenHasTheViewFactoryOfItsViewModel()
        {
            HashSet<string> registered = RegisteredViewModels(BackOfficeAssembly());
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true, ShowEntityViewDirectly = true } };
                try
                {
                    var main = new MainWindowViewModel(null, new RalnoRa.ViewModel.SchedulerViewModel(), new RalnoRa.ViewModel.UserTasksViewModel());
                    List<MenuButton> buttons = Buttons(main.Menu.Items).ToList();
                    Assert.Contains(buttons, x => x.CommandParameter?.Parameter1 == typeof(EntityListViewModel));

                    var faults = new List<string>();
                    foreach (MenuButton button in buttons.Where(x => x.CommandParameter?.Parameter1 != null))
                    {
                        foreach (Type type in new[] { button.CommandParameter.Parameter1, button.CommandParameter.Parameter2 }.Where(x => x != null))
                        {
                            if (!type.IsClass || type.IsAbstract)
                                faults.Add(button.Key + ": " + type.FullName + " is no class a screen can make");
                            else if (typeof(ViewModelBase).IsAssignableFrom(type) && !new[] { type }.Concat(type.GetParentTypes()).Any(x => registered.Contains(Name(x))))
                                faults.Add(button.Key + ": no view factory for " + type.FullName);
                        }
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

        /// <summary>The back office's assembly as the solution's build left it beside this one's.</summary>
        internal static string BackOfficeAssembly()
        {
            string configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name;
            string bin = Path.Combine(SalesDatabase.PartFolder("022_RalnoRaGC"), "bin", configuration);
            string path = new[] { "RalnoRa.GC.exe", "RalnoRa.GC.dll" }.Select(x => Path.Combine(bin, x)).FirstOrDefault(File.Exists);
            Assert.True(path != null, "RalnoRa.GC is not built in " + bin);
            return path;
        }

        /// <summary>The view models the assembly registers a view factory for (ServiceManager&lt;ViewFactory, ViewModelBase&gt;.Register&lt;T&gt;).</summary>
        private static HashSet<string> RegisteredViewModels(string path)
        {
            var result = new HashSet<string>();
            using (var stream = File.OpenRead(path))
            using (var pe = new PEReader(stream))
            {
                MetadataReader metadata = pe.GetMetadataReader();
                var names = new TypeNames(metadata);
                for (int row = 1; row <= metadata.GetTableRowCount(TableIndex.MethodSpec); row++)
                {
                    MethodSpecification spec = metadata.GetMethodSpecification(MetadataTokens.MethodSpecificationHandle(row));
                    if (spec.Method.Kind != HandleKind.MemberReference)
                        continue;
                    MemberReference method = metadata.GetMemberReference((MemberReferenceHandle)spec.Method);
                    if (metadata.GetString(method.Name) != "Register" || method.Parent.Kind != HandleKind.TypeSpecification)
                        continue;
                    string owner = metadata.GetTypeSpecification((TypeSpecificationHandle)method.Parent).DecodeSignature(names, null);
                    if (owner == Name(typeof(ServiceManager<ViewFactory, ViewModelBase>)))
                        result.Add(spec.DecodeSignature(names, null).Single());
                }
            }
            return result;
        }

        /// <summary>A type's name as TypeNames writes it: Namespace.Name, Outer+Inner, Generic`1&lt;Argument&gt;.</summary>
        private static string Name(Type type)
        {
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
                return Name(type.GetGenericTypeDefinition()) + "<" + string.Join(",", type.GetGenericArguments().Select(Name)) + ">";
            return type.IsNested ? Name(type.DeclaringType) + "+" + type.Name : type.Namespace + "." + type.Name;
        }

        private sealed class TypeNames : ISignatureTypeProvider<string, object>
        {
            private readonly MetadataReader _metadata;

            public TypeNames(MetadataReader metadata)
            {
                _metadata = metadata;
            }

            public string GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind)
            {
                TypeDefinition definition = reader.GetTypeDefinition(handle);
                string name = reader.GetString(definition.Name);
                TypeDefinitionHandle declaring = definition.GetDeclaringType();
                return declaring.IsNil ? reader.GetString(definition.Namespace) + "." + name : GetTypeFromDefinition(reader, declaring, 0) + "+" + name;
            }

            public string GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind)
            {
                TypeReference reference = reader.GetTypeReference(handle);
                string name = reader.GetString(reference.Name);
                return reference.ResolutionScope.Kind == HandleKind.TypeReference
                    ? GetTypeFromReference(reader, (TypeReferenceHandle)reference.ResolutionScope, 0) + "+" + name
                    : reader.GetString(reference.Namespace) + "." + name;
            }

            public string GetTypeFromSpecification(MetadataReader reader, object genericContext, TypeSpecificationHandle handle, byte rawTypeKind)
            {
                return reader.GetTypeSpecification(handle).DecodeSignature(this, genericContext);
            }

            public string GetGenericInstantiation(string genericType, ImmutableArray<string> typeArguments) => genericType + "<" + string.Join(",", typeArguments) + ">";
            public string GetPrimitiveType(PrimitiveTypeCode typeCode) => "System." + typeCode;
            public string GetSZArrayType(string elementType) => elementType + "[]";
            public string GetArrayType(string elementType, ArrayShape shape) => elementType + "[" + new string(',', shape.Rank - 1) + "]";
            public string GetByReferenceType(string elementType) => elementType + "&";
            public string GetPointerType(string elementType) => elementType + "*";
            public string GetPinnedType(string elementType) => elementType;
            public string GetModifiedType(string modifier, string unmodifiedType, bool isRequired) => unmodifiedType;
            public string GetFunctionPointerType(MethodSignature<string> signature) => "method*";
            public string GetGenericTypeParameter(object genericContext, int index) => "!" + index;
            public string GetGenericMethodParameter(object genericContext, int index) => "!!" + index;
        }
    }
}
