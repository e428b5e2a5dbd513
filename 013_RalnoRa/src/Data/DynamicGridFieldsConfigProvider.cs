using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The fields users add to a grid (DynamicGridFieldConfiguration), one Config row each; those
    /// given to groups are listed in assetsgrouppermissions under the field's guid.
    /// </summary>
    public class DynamicGridFieldsConfigProvider
    {
        /// <summary>Fills the grid's fields the current user may see (everyone's, their own, their group's).</summary>
        public bool Get(DynamicGridFieldsConfiguration config)
        {
            var fields = new ConfigProvider().GetAll<DynamicGridFieldConfiguration>(SystemSettings.CurrentUser, config.Id);
            if (fields == null)
                return false;
            config.DynamicFields = fields;
            return true;
        }

        public bool Save(DynamicGridFieldConfiguration field)
        {
            bool saved = new ConfigProvider().Save(field);
            AssetsGroupsPermissionsProvider.Delete(field.SecondaryId);
            if (field.PermissionType == PermissionTypes.UserGroups)
                field.GroupsId.ForEach(groupId => AssetsGroupsPermissionsProvider.Save(field.SecondaryId, groupId));
            return saved;
        }

        public bool Delete(DynamicGridFieldConfiguration field)
        {
            AssetsGroupsPermissionsProvider.Delete(field.SecondaryId);
            return new ConfigProvider().Delete(field);
        }
    }
}
