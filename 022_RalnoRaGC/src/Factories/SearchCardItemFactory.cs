/*
 * Supplies search result cards for several entity types. Each factory looks up its card's data
 * template by a fixed key in one shared resource dictionary, and most also return a named
 * DelegateCommand whose handler casts the card's ExtraData to the matching entity and opens it
 * through ViewHelper.ShowView. The template key, the command name and the cast type have to agree
 * with each other and with the XAML dictionary: a key absent from the dictionary yields a null
 * template, and ExtraData of another type makes the cast throw.
 */
using System;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Factories
{
    /// <summary>
    /// Holds the shared resource dictionary; as a static field it is created once, when the class
    /// is first used, and every card factory below reads from that same instance.
    /// </summary>
    internal static class SearchCardItemDataTemplates
    {
        /// <summary>
        /// Setting Source loads the dictionary from the SearchItemCardTemplates XAML compiled into
        /// the RalnoRa.GC assembly, so every key looked up below must be defined in that file.
        /// </summary>
        public static System.Windows.ResourceDictionary Templates = new System.Windows.ResourceDictionary()
        {
            Source = new Uri("/RalnoRa.GC;component/DataTemplates/SearchItemCardTemplates.xaml", UriKind.RelativeOrAbsolute)
        };
    }

    public class EntitySearchCardFactory : SearchItemCardFactory
    {
        /// <summary>
        /// Checks Contains before indexing, so a template key missing from the dictionary returns
        /// null instead of a template.
        /// </summary>
        public override object GetDataTemplate()
        {
            var dataTemplateName = "Entity_SearchItemCard";

            if (SearchCardItemDataTemplates.Templates.Contains(dataTemplateName))
            {
                return SearchCardItemDataTemplates.Templates[dataTemplateName];
            }

            return null;
        }

        /// <summary>
        /// A new command is built on each call, named by the string and bound to the private
        /// handler below.
        /// </summary>
        public override DelegateCommand<CommandParameter> GetDelegateCommand()
        {
            return new DelegateCommand<CommandParameter>("ShowEntityView_SearchItemCard", CreateOrAppendView);
        }

        /// <summary>
        /// Casts ExtraData to Entity and shows it with a new ViewHelper; a null parameter throws
        /// NullReferenceException and ExtraData of another type throws InvalidCastException.
        /// </summary>
        private void CreateOrAppendView(CommandParameter obj)
        {
            // ShowView is typed by its generic argument, so the cast and the type argument must
            // name the same entity type.
            new ViewHelper().ShowView<Entity>((Entity)obj.ExtraData);
        }
    }

    /// <summary>
    /// Same pattern as the entity card, keyed on EntityContactBE_SearchItemCard and opening the
    /// EntityContactsBE carried in ExtraData.
    /// </summary>
    public class EntityContactSearchCardFactory : SearchItemCardFactory
    {
        public override object GetDataTemplate()
        {
            var dataTemplateName = "EntityContactBE_SearchItemCard";

            if (SearchCardItemDataTemplates.Templates.Contains(dataTemplateName))
            {
                return SearchCardItemDataTemplates.Templates[dataTemplateName];
            }

            return null;
        }

        public override DelegateCommand<CommandParameter> GetDelegateCommand()
        {
            return new DelegateCommand<CommandParameter>("ShowEntityContactView_SearchItemCard", CreateOrAppendView);
        }

        private void CreateOrAppendView(CommandParameter obj)
        {
            new ViewHelper().ShowView<EntityContactsBE>((EntityContactsBE)obj.ExtraData);
        }
    }

    /// <summary>
    /// Same pattern for entity addresses, showing the EntityAddress carried in ExtraData.
    /// </summary>
    public class EntityAddressSearchCardFactory : SearchItemCardFactory
    {
        public override object GetDataTemplate()
        {
            var dataTemplateName = "EntityAddress_SearchItemCard";

            if (SearchCardItemDataTemplates.Templates.Contains(dataTemplateName))
            {
                return SearchCardItemDataTemplates.Templates[dataTemplateName];
            }

            return null;
        }

        public override DelegateCommand<CommandParameter> GetDelegateCommand()
        {
            return new DelegateCommand<CommandParameter>("ShowEntityAddressView_SearchItemCard", CreateOrAppendView);
        }

        private void CreateOrAppendView(CommandParameter obj)
        {
            new ViewHelper().ShowView<EntityAddress>((EntityAddress)obj.ExtraData);
        }
    }

    /// <summary>
    /// Same pattern for items, showing the ItemBE carried in ExtraData.
    /// </summary>
    public class ItemBESearchCardFactory : SearchItemCardFactory
    {
        public override object GetDataTemplate()
        {
            var dataTemplateName = "ItemBE_SearchItemCard";

            if (SearchCardItemDataTemplates.Templates.Contains(dataTemplateName))
            {
                return SearchCardItemDataTemplates.Templates[dataTemplateName];
            }

            return null;
        }

        public override DelegateCommand<CommandParameter> GetDelegateCommand()
        {
            return new DelegateCommand<CommandParameter>("ShowItemBEView_SearchItemCard", CreateOrAppendView);
        }

        private void CreateOrAppendView(CommandParameter obj)
        {
            new ViewHelper().ShowView<ItemBE>((ItemBE)obj.ExtraData);
        }
    }

    /// <summary>
    /// Same pattern for item groups, showing an ItemGroupBE.
    /// </summary>
    public class ItemGroupBESearchCardFactory : SearchItemCardFactory
    {
        public override object GetDataTemplate()
        {
            var dataTemplateName = "ItemGroupBE_SearchItemCard";

            if (SearchCardItemDataTemplates.Templates.Contains(dataTemplateName))
            {
                return SearchCardItemDataTemplates.Templates[dataTemplateName];
            }

            return null;
        }

        public override DelegateCommand<CommandParameter> GetDelegateCommand()
        {
            return new DelegateCommand<CommandParameter>("ShowItemGroupBEView_SearchItemCard", CreateOrAppendView);
        }

        private void CreateOrAppendView(CommandParameter obj)
        {
            new ViewHelper().ShowView<ItemGroupBE>((ItemGroupBE)obj.ExtraData);
        }
    }

    /// <summary>
    /// Same pattern for users, showing a UserBE.
    /// </summary>
    public class UserBESearchCardFactory : SearchItemCardFactory
    {
        public override object GetDataTemplate()
        {
            var dataTemplateName = "UserBE_SearchItemCard";

            if (SearchCardItemDataTemplates.Templates.Contains(dataTemplateName))
            {
                return SearchCardItemDataTemplates.Templates[dataTemplateName];
            }

            return null;
        }

        public override DelegateCommand<CommandParameter> GetDelegateCommand()
        {
            return new DelegateCommand<CommandParameter>("ShowUserBEView_SearchItemCard", CreateOrAppendView);
        }

        private void CreateOrAppendView(CommandParameter obj)
        {
            new ViewHelper().ShowView<UserBE>((UserBE)obj.ExtraData);
        }
    }

    /// <summary>
    /// Same pattern for layouts, showing a Layout.
    /// </summary>
    public class LayoutSearchCardFactory : SearchItemCardFactory
    {
        public override object GetDataTemplate()
        {
            var dataTemplateName = "Layout_SearchItemCard";

            if (SearchCardItemDataTemplates.Templates.Contains(dataTemplateName))
            {
                return SearchCardItemDataTemplates.Templates[dataTemplateName];
            }

            return null;
        }

        public override DelegateCommand<CommandParameter> GetDelegateCommand()
        {
            return new DelegateCommand<CommandParameter>("ShowLayoutView_SearchItemCard", CreateOrAppendView);
        }

        private void CreateOrAppendView(CommandParameter obj)
        {
            new ViewHelper().ShowView<Layout>((Layout)obj.ExtraData);
        }
    }

    /// <summary>
    /// Provides only a template; it does not override GetDelegateCommand, so command creation is
    /// left to the base class.
    /// </summary>
    public class CommandSearchCardFactory : SearchItemCardFactory
    {
        public override object GetDataTemplate()
        {
            var dataTemplateName = "Command_SearchItemCard";

            if (SearchCardItemDataTemplates.Templates.Contains(dataTemplateName))
            {
                return SearchCardItemDataTemplates.Templates[dataTemplateName];
            }

            return null;
        }
    }

    /// <summary>
    /// Same pattern for digital archive entries, showing a DigitalArchive.
    /// </summary>
    public class DigitalArchiveSearchCardFactory : SearchItemCardFactory
    {
        public override object GetDataTemplate()
        {
            var dataTemplateName = "DigitalArchive_SearchItemCard";

            if (SearchCardItemDataTemplates.Templates.Contains(dataTemplateName))
            {
                return SearchCardItemDataTemplates.Templates[dataTemplateName];
            }

            return null;
        }

        public override DelegateCommand<CommandParameter> GetDelegateCommand()
        {
            return new DelegateCommand<CommandParameter>("ShowDigitalArchiveView_SearchItemCard", CreateOrAppendView);
        }

        private void CreateOrAppendView(CommandParameter obj)
        {
            new ViewHelper().ShowView<DigitalArchive>((DigitalArchive)obj.ExtraData);
        }
    }
}
