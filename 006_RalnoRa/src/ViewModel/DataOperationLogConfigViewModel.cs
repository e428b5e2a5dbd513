using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.ViewModel
{
    /// <summary>
    /// Which operations on each loggable record type go to the data operation log (the GDPR
    /// screen's operation log panel): one tree node per type (its general log, the update, delete
    /// and read operations under it, and the full record log), saved as one DataOperationLog config
    /// per type, as the POS's data log screen keeps them.
    /// </summary>
    public class DataOperationLogConfigViewModel : ViewModelBase
    {
        /// <summary>A node of the tree: its own id, its parent's (0 for a type), its caption and its check.</summary>
        public class DataLogNode
        {
            public int Id { get; set; }

            public int ParentId { get; set; }

            public string Caption { get; set; }

            public bool IsChecked { get; set; }

            public Type EntityType { get; set; }

            public DataOperations Operation { get; set; }

            public bool FullLog { get; set; }
        }

        private readonly ConfigProvider _provider = new ConfigProvider();
        private List<DataLogNode> _nodes = new List<DataLogNode>();

        public string SearchStringFind { get; set; }

        /// <summary>
        /// Builds the tree from the saved configs: a type's general log is on when its config holds
        /// Create (a saved config always does).
        /// </summary>
        public List<DataLogNode> BuilderDataLogTree()
        {
            var configs = _provider.GetAll<DataOperationLogConfig>("DataOperationLog");
            _nodes = new List<DataLogNode>();
            int id = 0;
            foreach (Type entityType in DataOperationLogManager.AvailableLogTypes)
            {
                DataOperationLogConfig config = configs.FirstOrDefault(x => x.EntityType == entityType);
                var flags = (DataOperations)(config?.OperationFlags ?? 0);
                int typeId = ++id;
                _nodes.Add(new DataLogNode { Id = typeId, Caption = entityType.GetClassDisplayName(), EntityType = entityType });
                _nodes.Add(new DataLogNode { Id = ++id, ParentId = typeId, Caption = Language.Translate(10460), EntityType = entityType, Operation = DataOperations.Create, IsChecked = flags.HasFlag(DataOperations.Create) });
                foreach (DataOperations operation in new[] { DataOperations.Update, DataOperations.Delete, DataOperations.Read })
                    _nodes.Add(new DataLogNode { Id = ++id, ParentId = typeId, Caption = operation.GetEnumDisplayName(), EntityType = entityType, Operation = operation, IsChecked = flags.HasFlag(operation) });
                _nodes.Add(new DataLogNode { Id = ++id, ParentId = typeId, Caption = Language.Translate(39926), EntityType = entityType, FullLog = true, IsChecked = config != null && config.FullOperationLog });
            }
            return _nodes;
        }

        /// <summary>
        /// Saves each type's config from the tree: without its general log the type's config is
        /// deleted, else Create plus the checked operations are kept.
        /// </summary>
        public bool Save()
        {
            bool ok = true;
            foreach (var group in _nodes.Where(x => x.ParentId != 0).GroupBy(x => x.EntityType))
            {
                if (!group.Any(x => x.Operation == DataOperations.Create && x.IsChecked))
                {
                    _provider.Delete(new DataOperationLogConfig { EntityType = group.Key });
                    continue;
                }
                DataOperations flags = group.Where(x => x.IsChecked && !x.FullLog).Aggregate(DataOperations.None, (all, x) => all | x.Operation);
                ok &= _provider.Save(new DataOperationLogConfig { EntityType = group.Key, OperationFlags = (int)flags, FullOperationLog = group.Any(x => x.FullLog && x.IsChecked) });
            }
            return ok;
        }

        public override Type ModelType => typeof(DataOperationLogConfig);

        public override string Title => Language.Translate(39916);

        public override MenuGroups Menu => null;

        protected override bool CanExecute(CommandParameter param) => true;

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => null;
    }
}
