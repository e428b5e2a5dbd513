/*
 * Holds an item group's extra configuration, an id and a list of terminal ids, and converts it to
 * and from JSON with Newtonsoft.Json, while ObjectType ties this data to ItemGroupBE.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;

namespace RalnoRa
{
    public class ItemGroupExtraConfigData : RalnoRa.Entities.IExtraConfigData
    {
        public ItemGroupExtraConfigData()
        {
        }

        public ItemGroupExtraConfigData(string id)
        {
            this.Id = id;
        }

        public ItemGroupExtraConfigData(string id, List<string> terminalList)
        : this(id)
        {
            // The list reference is stored as given, so later changes to the caller's list show up
            // here.
            this.TerminalIdList = terminalList;

        }

        public string Id { get; set; }

        public Type ObjectType
        {
            get
            {
                return typeof(RalnoRa.Entities.ItemGroupBE);
            }
        }

        public List<string> TerminalIdList { get; set; }

        /// <summary>
        /// Parses objectString into a temporary instance and copies only its TerminalIdList onto
        /// this one, leaving Id unchanged; returns false when parsing throws or yields null, for
        /// example on the JSON text "null".
        /// </summary>
        public bool Deserialize(string objectString)
        {
            ItemGroupExtraConfigData extraData = null;
            try
            {
                extraData = JsonConvert.DeserializeObject<ItemGroupExtraConfigData>(objectString);
            }
            catch (Exception ex)
            {
                return false;
            }

            if (extraData != null)
            {
                this.TerminalIdList = extraData.TerminalIdList;
                return true;
            }
            return false;
        }

        public string Serialize()
        {
            if (this == null)
                return "";

            return JsonConvert.SerializeObject(this);
        }
    }
}
