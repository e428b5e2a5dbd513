/*
 * Manages item groups, which form a tree through each group's IdParent. Persistence calls pass
 * straight to Db, while the tree methods work on GlobalVars.GlobalListItemGroups and link its
 * objects through ParentGroup and ChildGroups. ExchangeFullTreeList moves a group between two
 * trees: AddToTree copies it into the destination, rebuilding missing ancestors as empty clones,
 * then RemoveFromTree takes it out of the origin and prunes ancestors left empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class ItemGroupBO
    {
        /// <summary>
        /// Created on the first GetInstance call and reused afterwards.
        /// </summary>
        static ItemGroupBO _instance;
        ItemGroupBE _itemGroup;

        public ItemGroupBO()
        {
        }

        public ItemGroupBO(ItemGroupBE itemGroup)
        {
            _itemGroup = itemGroup;
        }

        public static ItemGroupBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ItemGroupBO();
            }

            return _instance;
        }

        public ItemGroupBE ItemGroup {
            get {
                return _itemGroup;
            }
            set {
                _itemGroup = value;
            }
        }

        public int DbInsert(ItemGroupBE itemGroup)
        {
            return Db.ItemGroupInsert(itemGroup);
        }

        public int DbUpdate(ItemGroupBE itemGroup)
        {
            return Db.ItemGroupUpdate(itemGroup);
        }

        public int DbDelete(ItemGroupBE itemGroup)
        {
            return Db.ItemGroupDelete(itemGroup);
        }

        public ItemGroupBE DbSelect(int itemGroupId)
        {
            return Db.ItemGroupSelect(itemGroupId);
        }

        public List<ItemGroupBE> GetAllItemsGroup()
        {
            return Db.CurrentDatabase.GetAllItemsGroup();
        }

        public ArrayList GetArrayList()
        {
            return Db.CurrentDatabase.GetItemsGroupsArrayList();
        }

        /// <summary>
        /// Loads groupId through control, then each ancestor through this instance, attaching it as
        /// ParentGroup; the walk stops at the first group whose IdParent is 0 or less.
        /// </summary>
        public ItemGroupBE LoadParentGroups(int groupId, ItemGroupBO control)
        {
            ItemGroupBE itemGroup = control.DbSelect(groupId);
            if (itemGroup.IdParent > 0)
            {
                itemGroup.ParentGroup = LoadParentGroups(itemGroup.IdParent, this);
            }

            return itemGroup;
        }

        /// <summary>
        /// A negative parentGroup is treated as 0, so -1 returns the groups whose IdParent is 0,
        /// not those with a negative one.
        /// </summary>
        public List<ItemGroupBE> GetTreeList(int parentGroup)
        {
            if (parentGroup < 0)
            {
                parentGroup = 0;
            }

            List<ItemGroupBE> list = new List<ItemGroupBE>();
            for (int i = 0; i < GlobalVars.GlobalListItemGroups.Count; i++)
            {
                if (GlobalVars.GlobalListItemGroups[i].IdParent == parentGroup)
                {
                    list.Add(GlobalVars.GlobalListItemGroups[i]);
                }
            }

            return list;
        }

        public int GetNextSugestedId()
        {
            return Db.CurrentDatabase.GetItemsGroupsNextSugestedId();
        }

        public bool CheckIfGroupIsPossible(int originalGroup, int destinationGroup)
        {
            return Db.CurrentDatabase.CheckIfItemGroupIsPossible(
                originalGroup,
                destinationGroup
            );
        }

        public bool CanDelete(int groupId)
        {
            return Db.CurrentDatabase.CanDeleteItemGroup(groupId);
        }

        public DataTable GetDataTableOfAllGroupsWithProducts()
        {
            return Db.CurrentDatabase.GetDataTableOfAllGroupsWithProducts();
        }

        /// <summary>
        /// Roots are groups with IdParent 0 or less, ordered by Id. The links are written onto the
        /// very objects in GlobalListItemGroups, replacing their previous ChildGroups and
        /// ParentGroup.
        /// </summary>
        public List<ItemGroupBE> GetFullItemGroupTree()
        {
            List<ItemGroupBE> list;

            list = GlobalVars.GlobalListItemGroups.OrderBy(o => o.Id).Where(o => o.IdParent <= 0).ToList();

            if (list != null && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    list[i].ParentGroup = null;
                    LoadChildren(list[i]);
                }
            }

            return list;
        }

        /// <summary>
        /// Recursion depth equals tree depth; each child is pointed back at this group before its
        /// own children are loaded.
        /// </summary>
        void LoadChildren(ItemGroupBE itemGroup)
        {
            itemGroup.ChildGroups = GlobalVars.GlobalListItemGroups.OrderBy(o => o.Id).Where(o => o.IdParent == itemGroup.Id).ToList();
            if (itemGroup.ChildGroups != null && itemGroup.ChildGroups.Count > 0)
            {
                for (int i = 0; i < itemGroup.ChildGroups.Count; i++)
                {
                    itemGroup.ChildGroups[i].ParentGroup = itemGroup;
                    LoadChildren(itemGroup.ChildGroups[i]);
                }
            }
        }

        public void ExchangeFullTreeList(int id, List<ItemGroupBE> OriginList, List<ItemGroupBE> DestinationList)
        {
            ItemGroupBE itemGroup = GetTreeItemGroup(id, OriginList);
            if (itemGroup == null)
            {
                throw new Exception("Não foi possível encontrar a família correspondente!");
            }

            ExchangeFullTreeList(itemGroup, OriginList, DestinationList);
        }

        public void ExchangeFullTreeList(ItemGroupBE itemGroup, List<ItemGroupBE> originList,
            List<ItemGroupBE> destinationList)
        {
            // Adding must come first: AddToTree copies ancestors from the origin tree, and
            // RemoveFromTree only prunes an emptied ancestor already present in the destination.
            AddToTree(itemGroup, originList, destinationList);
            RemoveFromTree(itemGroup.Id, originList, destinationList);
        }

        /// <summary>
        /// Only leaves are placed directly; a group with children is reached through its leaves and
        /// rebuilt in the destination as a clone when the first leaf needs it. A leaf with no
        /// parent, or a parent Id of 0 or less, joins the root list, re-sorted by Id.
        /// </summary>
        void AddToTree(ItemGroupBE itemGroup, List<ItemGroupBE> originList, List<ItemGroupBE> destinationList)
        {
            if (itemGroup.ChildGroups.Count > 0)
            {
                for (int i = 0; i < itemGroup.ChildGroups.Count; i++)
                {
                    AddToTree(itemGroup.ChildGroups[i], originList, destinationList);
                }
            }
            else if (itemGroup.ParentGroup == null || itemGroup.ParentGroup.Id <= 0)
            {
                destinationList.Add(itemGroup);
                destinationList.Sort(delegate(ItemGroupBE X, ItemGroupBE Y)
                {
                    return X.Id.CompareTo(Y.Id);
                });
            }
            else
            {
                ItemGroupBE toAdd = GetTreeItemGroup(itemGroup.ParentGroup.Id, destinationList);
                if (toAdd != null)
                {
                    toAdd.ChildGroups.Add(itemGroup);
                    toAdd.ChildGroups.Sort(delegate(ItemGroupBE X, ItemGroupBE Y)
                    {
                        return X.Id.CompareTo(Y.Id);
                    });
                }
                else
                {
                    // Parent missing from the destination: an emptied clone of it is placed first,
                    // recursing upward the same way, and the leaf goes under it. Example: leaf 5
                    // under 2 under root 1, moved into an empty destination, yields clones 1
                    // holding 2 holding 5, when Clone keeps ParentGroup.
                    toAdd = GetTreeItemGroup(itemGroup.ParentGroup.Id, originList).Clone();
                    toAdd.ChildGroups.Clear();
                    AddToTree(toAdd, originList, destinationList);
                    toAdd.ChildGroups.Add(itemGroup);
                }

                toAdd.ChildGroups.Sort(delegate(ItemGroupBE X, ItemGroupBE Y) { return X.Id.CompareTo(Y.Id); });
            }
        }

        /// <summary>
        /// Removes one node with this Id, searching depth-first. After a removal inside a node's
        /// subtree, the node is found again and, if now childless and also present in the third
        /// list's tree, removed too. Example: origin 1 holding 2 holding 5 with 1 and 2 in the
        /// destination: removing 5 empties 2, which goes, which empties 1, which goes. Null list or
        /// absent Id returns false.
        /// </summary>
        bool RemoveFromTree(int id, List<ItemGroupBE> toRemoveList, List<ItemGroupBE> originList)
        {

            if (toRemoveList == null)
            {
                return false;
            }

            ItemGroupBE toCheck = null;
            ItemGroupBE fromOriginList = null;

            for (int i = 0; i < toRemoveList.Count; i++)
            {
                // Only the Id of this copy is used, to find the node again after the recursion.
                toCheck = toRemoveList[i].Clone();
                if (RemoveFromTree(id, toRemoveList[i].ChildGroups, originList))
                {
                    if (toCheck != null)
                    {
                        toCheck = GetTreeItemGroup(toCheck.Id, toRemoveList);
                        if (toCheck != null)
                        {
                            if (toCheck.ChildGroups == null || toCheck.ChildGroups.Count == 0)
                            {
                                fromOriginList = GetTreeItemGroup(toCheck.Id, originList);
                                if (fromOriginList != null)
                                {
                                    RemoveFromTree(toCheck.Id, toRemoveList, originList);
                                }
                            }
                        }
                    }

                    return true;
                }
                else if (toRemoveList[i].Id == id)
                {
                    toRemoveList.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks each node before its children and returns the first match, or null for a null
        /// list or no match.
        /// </summary>
        ItemGroupBE GetTreeItemGroup(int id, List<ItemGroupBE> list)
        {
            if (list == null)
            {
                return null;
            }

            ItemGroupBE toReturn = null;

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].Id == id)
                {
                    toReturn = list[i];
                    break;
                }
                else
                {
                    toReturn = GetTreeItemGroup(id, list[i].ChildGroups);
                    if (toReturn != null)
                    {
                        break;
                    }
                }
            }

            return toReturn;
        }
    }
}
