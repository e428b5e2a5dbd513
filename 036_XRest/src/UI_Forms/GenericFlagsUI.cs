/*
 * Shows a generic check-box dialog for editing a flags enum value and writes the result back.
 * DisplayFlagsSettings goes through every member of flagType and keeps those whose attributes all
 * pass the visibility checks. It groups the kept members by their EnumGroupAttribute name into
 * horizontal RequestItemGroups, with one bool item per flag carrying the flag's current state, its
 * numeric value as Tag and its description as tooltip. If RequestData reports confirmation, each
 * shown flag is set or cleared in the original value and true is returned; otherwise targetFlags
 * is left unchanged and false is returned.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.UI_Forms
{
    class GenericFlagsUI
    {
        /// <summary>
        /// Example: with Read=1 and Write=2 and a target of 1, Read shows ticked and Write
        /// unticked; ticking Write gives 1|2=3. A member whose value is zero always shows ticked,
        /// because HasFlag of zero is true.
        /// </summary>
        public bool DisplayFlagsSettings<T>(Type flagType, ref T targetFlags) where T : Enum
        {
            // Keyed by numeric value, holding group, display name and description; enum members
            // that share a value collapse into one entry, and the last one wins.
            var availableFlags = new Dictionary<long, Tuple<string, string, string>>();
            var finalFlags = new Dictionary<long, bool>();
            foreach (var itemEnum in Enum.GetValues(flagType))
            {
                var name = Enum.GetName(flagType, itemEnum);
                var flagAttributes = GetFlagSettingsAttributes(flagType, name);
                if (flagAttributes != null)
                {
                    availableFlags[Convert.ToInt64(itemEnum)] = flagAttributes;
                    finalFlags[Convert.ToInt64(itemEnum)] = targetFlags.HasFlag((Enum)itemEnum);
                }
            }
            var itemGroups = new List<RequestItemGroup>();
            // Members without a group attribute share the empty-string group.
            foreach (var groups in availableFlags.GroupBy(item => item.Value.Item1))
            {
                var itemGroup = new RequestItemGroup(groups.Key) { AllowGroupActivation = false, Orientation = ItemGroupOrientation.Horizontal, };
                foreach (var item in groups)
                    itemGroup.Content.Add(new RequestItem<bool>(item.Value.Item2, finalFlags[item.Key]) { Tag = item.Key, Tooltip = item.Value.Item3 });
                itemGroups.Add(itemGroup);
            }

            //Open UI
            if (MessageDispatcher.RequestData(Language.Translate(44586), ViewUtils.scale(800), ViewUtils.scaleHeight(600), itemGroups.ToArray()))
            {
                //convert list to number
                var groupInt = Convert.ToInt64(targetFlags);
                foreach (RequestItem<bool> item in itemGroups.SelectMany(group => group.Content))
                {
                    var flag = Convert.ToInt64(item.Tag);
                    if (item.Value)
                    {
                        groupInt |= flag;
                    }
                    else
                    {
                        // Clearing a member that covers several bits clears all of those bits.
                        groupInt &= ~flag;
                    }
                }
                targetFlags = (T)Enum.ToObject(typeof(T), groupInt);
                return true;

            }
            return false;
        }

        /// <summary>
        /// Only the four known visibility attributes can hide a member; any other attribute counts
        /// as valid.
        /// </summary>
        private bool IsAttributeValid(Attribute attribute)
        {
            if (attribute is BrowsableAttribute browserAttribute)
            {
                return browserAttribute.Browsable;
            }
            if (attribute is LicenseCountryVisibilityAttribute licenseAttribute)
            {
                return licenseAttribute.IsValid();
            }
            if (attribute is SubscriptionOnlyAttribute subscriptionAttribute)
            {
                return subscriptionAttribute.IsValid;
            }
            if (attribute is ModuleActiveAttribute moduleAttribute)
            {
                return moduleAttribute.IsValid;
            }
            return true;
        }
        /// <summary>
        /// Fills each output only while it is still null, so the first matching attribute wins.
        /// Returns false as soon as the attribute hides the member.
        /// </summary>
        private bool ValidateAttribute(ref string groupName, ref string displayName, ref string valueDescription, Attribute attribute)
        {
            if (!IsAttributeValid(attribute))
            {
                return false;
            }
            if (groupName == null)
            {
                if (attribute is EnumGroupAttribute groupAttribute)
                {
                    groupName = groupAttribute.Name;
                }
            }
            if (displayName == null)
            {
                if (attribute is EnumDisplayNameAttribute displayNameAttribute)
                {
                    displayName = displayNameAttribute.DisplayName;
                }
            }
            if (valueDescription == null)
            {
                if (attribute is EnumValueDescriptionAttribute valueDescriptionAttribute)
                {
                    valueDescription = valueDescriptionAttribute.Description;
                }
            }
            return true;
        }
        private Tuple<string, string, string> GetFlagSettingsAttributes(Type type, string value)
        {
            string groupName = null;
            string displayName = null;
            string valueDescription = null;
            var flagActive = true;
            // The member is looked up by name and its own attributes are read without inheritance;
            // if nothing is found, a default tuple with the member name is returned.
            var attributes = type.GetMember(value).FirstOrDefault()?.GetCustomAttributes(false);
            if (attributes != null)
            {
                foreach (var attribute in attributes)
                {
                    // Stops at the first attribute that fails and returns null, which
                    // DisplayFlagsSettings treats as a hidden member.
                    flagActive &= ValidateAttribute(ref groupName, ref displayName, ref valueDescription, (Attribute)attribute);
                    if (!flagActive)
                        return null;
                }
                // A missing group becomes an empty string and a missing display name falls back to
                // the member name, while the description may remain null.
                return new Tuple<string, string, string>(string.IsNullOrEmpty(groupName) ? string.Empty : groupName, string.IsNullOrEmpty(displayName) ? value : displayName, valueDescription);
            }
            return new Tuple<string, string, string>(string.Empty, value, null);
        }
    }
}
