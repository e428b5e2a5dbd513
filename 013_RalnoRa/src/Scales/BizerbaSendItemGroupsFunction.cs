/*
 * Sends to a Bizerba scale only the item groups that scale items actually use. Execute looks up
 * the scale's settings, then checks the service, and returns the merged error at the first
 * failure. Otherwise it builds the group list and passes it to a BizerbaManager bound to the item
 * group file under the installation path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Scales
{
    public class BizerbaSendItemGroupsFunction : IListableScaleFunction
    {
        public string Id => "BizerbaSendItemGroups";
        public string Name => Language.Translate(46849);
        public string Description => Language.Translate(46850);
        public string ExtraData { get; set; }

        public FunctionResponse<ScaleResponse> Execute(Guid scaleGuid)
        {
            var result = new FunctionResponse<ScaleResponse>(true);

            result.Merge(BizerbaUtils.GetBizerbaSettings(scaleGuid, out var scale));
            if (!result.Success)
            {
                return result;
            }

            result.Merge(BizerbaUtils.VerifyService(scale.InstallationPath));
            if (!result.Success)
            {
                return result;
            }

            var listItemGroups = GetListItemGroups();
            var bizerbaManager = new BizerbaManager<BizerbaItemGroup>(scale.InstallationPath, BizerbaScale.ItemGroupFileName);
            result.Merge(bizerbaManager.SendData(listItemGroups));

            return result;
        }

        /// <summary>
        /// Collects the group ids of items with a PLU above 0 into a set, so repeated ids count
        /// once, then keeps the global groups with those ids in their list order. Items in groups
        /// 3, 3 and 7, checked against groups 1, 3 and 7, give records for 3 and 7. Descriptions
        /// lose their diacritics, and every record has status CreateChange.
        /// </summary>
        private List<BizerbaItemGroup> GetListItemGroups()
        {
            var listItemGroups = new List<BizerbaItemGroup>();
            var itemGroups = new HashSet<int>();

            foreach (var item in GlobalVars.GlobalListItemBE.Where(item => item.PLU > 0))
            {
                itemGroups.Add(item.GroupId);
            }

            foreach (var itemGroup in GlobalVars.GlobalListItemGroups)
            {
                if (itemGroups.Contains(itemGroup.Id))
                {
                    var item = new BizerbaItemGroup
                    {
                        Status = BizerbaStatus.CreateChange,
                        Id = itemGroup.Id,
                        Description = Utils.Utils.RemoveDiacritics(itemGroup.Description),
                    };
                    listItemGroups.Add(item);
                }
            }

            return listItemGroups;
        }
    }
}
