/*
 * Maintains the region configuration entries. The shared GlobalVars.GlobalListRegions list serves
 * every read, and TaxRegionProvider does the persistence. Save and Delete change that list only
 * after the provider reports success, and after DataOperationsManager has been called; they then
 * notify SubscriberManager so other views can refresh. Delete also checks the user's permission
 * and, if the user's preferences ask for it, a confirmation. The object overloads cast their
 * argument and hand it to the typed methods.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.GC.Core.Presenter
{
    public class RegionsPresenter : PresenterBase<XConfigRegionBE>
    {
        /// <summary>
        /// Does the database writes, deletes and next-id suggestions; the in-memory list is handled
        /// by this class.
        /// </summary>
        private TaxRegionProvider regionProvider = new TaxRegionProvider();


        public override List<XConfigRegionBE> GetEntityList(bool LoadFullData = false)
        {
            // Returns the global list itself, so a caller that changes it changes the shared list.
            return GlobalVars.GlobalListRegions;
        }

        /// <summary>
        /// Any exception, or a false result from the provider, returns false. A new region is
        /// appended to the global list, and an update replaces the entry with the same KeyId.
        /// </summary>
        public override bool Save(XConfigRegionBE value, bool isNew)
        {
            try
            {
                if (isNew == true)
                {
                    if (regionProvider.Save(value, true))
                    {
                        DataOperationsManager.OnCreate(value);
                        GlobalVars.GlobalListRegions.Add(value);
                        SubscriberManager.Notify(typeof(XConfigRegionBE), value, NotifyingAction.Create);

                        return true;
                    }
                    else
                    {

                        return false;
                    }

                }
                else
                {
                    if (regionProvider.Save(value, false))
                    {
                        DataOperationsManager.OnUpdate(value);
                        // An update is matched by KeyId, so the region must already be in the
                        // global list under that key.
                        int indexGlobalVar = GlobalVars.GlobalListRegions.FindIndex(x => x.KeyId == value.KeyId);
                        GlobalVars.GlobalListRegions[indexGlobalVar] = value;
                        SubscriberManager.Notify(typeof(XConfigRegionBE), value, NotifyingAction.Update);
                        return true;
                    }
                    else
                    {
                        return false;
                    }


                }


            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public override bool Delete(XConfigRegionBE value)
        {

            // The permission name is the class name plus ".delete", which is
            // "RegionsPresenter.delete".
            if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(RegionsPresenter).Name + ".delete"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36211), Language.Translate(36212));
                return false;
            }

            MessageResult confirmation = MessageResult.None;
            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation == true)
            {
                confirmation = MessageDispatcher.Show(Language.Translate(36213), Language.Translate(36214), MessageButton.YesNo, MessageImage.Question);
            }
            // When the preference is on, only a Yes answer proceeds; when it is off, the deletion
            // runs without asking.
            if (confirmation == MessageResult.Yes || SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation == false)
            {
                try
                {
                    if (regionProvider.Delete(value))
                    {
                        DataOperationsManager.OnDelete(value);
                        // The removed entry is found by KeyId, the same key Save uses.
                        int index = GlobalVars.GlobalListRegions.FindIndex(x => x.KeyId == value.KeyId);
                        GlobalVars.GlobalListRegions.RemoveAt(index);
                        SubscriberManager.Notify(typeof(XConfigRegionBE), value, NotifyingAction.Update);
                        // The success message includes the region's country and description.
                        MessageDispatcher.ViewMessage(Language.Translate(36215), Language.Translate(36216, value.CountryDescriptionHolder, value.Description));
                        return true;
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36215), Language.Translate(36217));
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            // Any argument that is not an XConfigRegionBE makes the cast throw
            // InvalidCastException.
            return Save((XConfigRegionBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((XConfigRegionBE)value);
        }

        public XConfigRegionBE GetRegionByKeyId(string keyId)
        {
            // Matches KeyId ignoring case and returns null if no region matches.
            return GlobalVars.GlobalListRegions.Where(i => i.KeyId.Equals(keyId, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        }

        public int GetNextFreeXConfigRegionId()
        {
            return regionProvider.GetNextSugestedId();
        }

        public int LastRegionIndex
        {
            get
            {
                // Gives -1 when the list is empty.
                return GlobalVars.GlobalListRegions.Count - 1;
            }
        }

        public XConfigRegionBE GetRegionFromGlobalVars(int currentIndex)
        {
            // Only the upper bound is checked, so callers must pass a non-negative index; an index
            // at or past Count yields null.
            if (currentIndex < GlobalVars.GlobalListRegions.Count)
            {
                return GlobalVars.GlobalListRegions[currentIndex];
            }
            else
            {
                return null;
            }
        }


        public int GetRegionIndex(XConfigRegionBE region)
        {
            // Matches by Id rather than KeyId and returns -1 when not found.
            return GlobalVars.GlobalListRegions.FindIndex(x => x.Id == region.Id);
        }
    }
}
