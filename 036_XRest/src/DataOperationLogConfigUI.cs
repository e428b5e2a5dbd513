/*
 * Edits which data operations are logged for each entity type and saves the choices as
 * DataOperationLogConfig records. The constructor prepares the OK/Cancel form, loads the existing
 * records under the "DataOperationLog" key, builds a checkable tree from them and expands it. The
 * tree is backed by a DataTable with one leading check-all row and then six rows for each type,
 * and SaveConfig reads the checkboxes back at fixed offsets from each type's row. For each type it
 * deletes or saves a record, then the manager is registered again from the stored configs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa.Framework;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static XRest.MessageDG;

namespace XRest
{
    public class DataOperationLogConfigUI : CommonFormUI
    {
        private List<DataOperationLogConfig> _list;
        private Window _parentWindow;
        private DataTable treeTable;
        private XDctrListView ConfigListView;

        public DataOperationLogConfigUI(Window parent) : base(parent , 630, 500, "DataConfigurationLog", Language.Translate(39916))
        {

            _parentWindow = parent;
            Initialize(FormType.OkCancelForm, true);
            // LoadData must come before MyBuild, because building the tree reads _list to set the
            // initial check states.
            LoadData();
            MyBuild();
            // ExpandAll needs ConfigListView, which exists only after MyBuild has run.
            ConfigListView.ExpandAll();
        }

        private void MyBuild()
        {
            try
            {
                var container = new VBox(false, 10);
                Content.PackStart(container, true, true, 0);

                VBox ctVBox = new VBox();
                var configList = GetConfigDataTable();
                ctVBox.PackStart(configList, true, true, 0);
                container.PackStart(ctVBox, true, true, 0);
                ShowAll();
            }
            catch (Exception exc)
            {
                Log.Write(exc);
            }
        }

        private void LoadData()
        {
            var provider = new ConfigProvider();
            _list = provider.GetAll<DataOperationLogConfig>("DataOperationLog");
        }

        /// <summary>
        /// Builds a four-column table of check state, caption, row id and parent id; the last two
        /// define the tree shape. Example: the first type gets ids 2 (parent 1), general row 3
        /// (parent 2), Update, Delete and Read rows 4 to 6 (parent 3) and full-log row 7 (parent
        /// 2), and the next type starts at id 8.
        /// </summary>
        private XDctrListView GetConfigDataTable()
        {
            treeTable = new DataTable();
            treeTable.Columns.Add(Language.Translate(10153), typeof(bool));
            treeTable.Columns.Add("Name", typeof(string));
            treeTable.Columns.Add("rowId", typeof(int));
            treeTable.Columns.Add("parentId", typeof(int));


            // Row ids start at 1 for the check-all row, whose parent id -1 marks it as the root.
            int i = 1;
            bool chkbParentSelectAll = true;

            //add first general node
            treeTable.Rows.Add(false, Language.Translate(14412), i, -1);

            foreach (Type entityType in DataOperationLogManager.AvailableLogTypes)
            {
                var options = 0;
                bool logFull = false;
                bool generalLogChkSelected = false;

                if (_list.Any(x => x.EntityType == entityType))
                {
                    var config = _list.FirstOrDefault(x => x.EntityType == entityType);
                    if (config != null && config != null)
                    {
                        // GetHashCode of an enum returns its underlying integer, so options holds
                        // the stored flag bits.
                        options = config.OperationFlags.GetHashCode();
                        logFull = config.FullOperationLog;
                        // The general row is checked when Create is set; GetFlags always includes
                        // Create, so every saved record loads with its general row on.
                        generalLogChkSelected = ((DataOperations)options).HasFlag(DataOperations.Create);
                    }
                }

                //add parent row
                treeTable.Rows.Add(generalLogChkSelected && logFull, entityType.GetClassDisplayName(), ++i, 1);

                //add General log option row
                int pr = i;
                treeTable.Rows.Add(generalLogChkSelected, Language.Translate(10460), ++i, pr);

                //add operation option row;
                int op = i;
                treeTable.Rows.Add(((DataOperations)options).HasFlag(DataOperations.Update), DataOperations.Update.GetEnumDisplayName(), ++i, op);
                treeTable.Rows.Add(((DataOperations)options).HasFlag(DataOperations.Delete), DataOperations.Delete.GetEnumDisplayName(), ++i, op);
                treeTable.Rows.Add(((DataOperations)options).HasFlag(DataOperations.Read), DataOperations.Read.GetEnumDisplayName(), ++i, op);

                //add Full operation field log option row
                treeTable.Rows.Add(logFull, Language.Translate(39926), ++i, pr);

                // The check-all row ends up checked only if every type has its general row
                // checked.
                if (!generalLogChkSelected)
                    chkbParentSelectAll = false;
            }

            // Set "Check All" row chkbParentSelectAll value
            treeTable.Rows[0][0] = chkbParentSelectAll;

            // Columns 2 and 3 are the rowId and parentId columns that the list view uses to build
            // the hierarchy.
            ConfigListView = new XDctrListView(treeTable, 2, 3);
            // Toggling a row also sets its children, and its parents are updated as well.
            ConfigListView.AppliedToggleValueToChilds = true;
            ConfigListView.AppliedToggleValueToParents = true;
            ConfigListView.SetColumnWidth(0, 150);
            return ConfigListView;
        }

        /// <summary>
        /// A failed save is only logged; the dialog still closes with an Ok response, so the user
        /// sees no error.
        /// </summary>
        public override void FormButtonOK_Clicked(XDctrButtonWT button)
        {
            try
            {
                SaveConfig();
            }
            catch (Exception exc)
            {
                Log.Write(exc);
            }
            Response = MessageDG.MessageResponse.Ok;
            Destroy();
        }

        private void SaveConfig()
        {
            var provider = new ConfigProvider();
            var nodes = ConfigListView.NodeList;
            treeTable = ConfigListView.GetDataTable();
            for (int i = 1; i < nodes.Count; i++)
            {
                // The loop starts at 1 to skip the check-all row and uses node index i as the
                // table row index, so nodes and rows must be in the same order.
                var typeHolder = (string)nodes[i].Content[1];

                // Types are matched by display name, and the first match wins; rows whose caption
                // matches no type, such as option rows, are skipped.
                var configType = DataOperationLogManager.AvailableLogTypes.FirstOrDefault(x => x.GetClassDisplayName() == typeHolder);
                if (configType == null)
                    continue;

                //if generalLog not selected
                bool logFull = (bool)treeTable.Rows[i + 5][0];
                // The general flag is read at row i+1, the operation flags at rows i+2 to i+4 and
                // the full flag at i+5. An unchecked general flag removes the type's config
                // entirely.
                if (!(bool)treeTable.Rows[i + 1][0])
                {
                    //delete configuration
                    var config = new DataOperationLogConfig() { EntityType = configType };
                    // The record to delete is identified only by its entity type.
                    provider.Delete(config);
                }
                else
                {
                    //get options
                    var flags = GetFlags((bool)treeTable.Rows[i + 2][0], (bool)treeTable.Rows[i + 3][0], (bool)treeTable.Rows[i + 4][0]);

                    //save configuration
                    var config = new DataOperationLogConfig() { EntityType = configType, FullOperationLog = logFull, OperationFlags = flags.GetHashCode() };
                    // The combined flags are stored as their integer value, the same form that
                    // GetConfigDataTable reads back through GetHashCode.
                    provider.Save(config);
                }
            }

            // Called after the loop so that every save and delete made above is in place when the
            // manager reads the configs.
            DataOperationLogManager.RegisterFromConfig();
        }

        /// <summary>
        /// Starts from Create and adds each checked flag's value once; with Update and Read checked
        /// the result is Create + Update + Read.
        /// </summary>
        private DataOperations GetFlags(bool v1, bool v2, bool v3)
        {
            var result = DataOperations.Create;
            if (v1)
                result += (int)DataOperations.Update;

            if (v2)
                result += (int)DataOperations.Delete;

            if (v3)
                result += (int)DataOperations.Read;

            return result;
        }

        private void OnButtonExitClicked(XDctrButtonWT button)
        {
            base.Respond(ResponseType.Close);
            Destroy();
        }
    }
}
