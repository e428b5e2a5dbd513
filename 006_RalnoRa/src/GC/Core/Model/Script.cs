using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A user's C# script (the scripts screen, ScriptViewModel): its name and description, its
    /// code (a class with a static Execute(ScriptHost host), run by the core's ScriptHost), whether
    /// the ribbon offers it, and who sees it (PermissionType: everyone, its owner UserId, or the
    /// groups kept in AssetsGroupPermissions under its Id). Kept by ScriptPresenter.
    /// </summary>
    public class Script
    {
        [Browsable(false)]
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; }

        public string Description { get; set; }

        [Browsable(false)]
        public string ScriptData { get; set; }

        [Browsable(false)]
        public bool AddToRibbon { get; set; }

        [Browsable(false)]
        public int UserId { get; set; }

        [Browsable(false)]
        public PermissionTypes PermissionType { get; set; }

        /// <summary>The ranges of ScriptData the live script editor keeps read-only.</summary>
        [Browsable(false)]
        public List<ReadOnlyBlock> BaseBlocks { get; set; } = new List<ReadOnlyBlock>();
    }
}
