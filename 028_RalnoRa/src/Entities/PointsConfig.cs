/*
 * Describes one points rule: its evaluation order, active flag and date window, how its criteria
 * are supplied, whether results keep decimals and whether later rules still run after it awards
 * points. PointSystemManager reads these values to decide which rules get evaluators and how their
 * results are combined. The Holder properties only format values as text for display.
 */
using System;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    [ClassTranslation(36917)]
    public class PointsConfig
    {
        /// <summary>
        /// Each new rule gets a fresh Id, and decimals are off, so awarded points are truncated
        /// unless decimals are enabled.
        /// </summary>
        public PointsConfig()
        {
            this.Id = System.Guid.NewGuid();
            this.AllowDecimalPoints = false;
        }
        [System.ComponentModel.Browsable(false)]
        public Guid Id { get; set; }

        [ColumnWidth(100)]
        [BrowsableFlags(BrowsableFlagTypes.Visible | BrowsableFlagTypes.ReadOnly)]
        [DisplayNameLocalized(36918)]
        public int Order { get; set; }
        [BrowsableFlags(BrowsableFlagTypes.Visible | BrowsableFlagTypes.ReadOnly)]
        [ColumnWidth(250)]
        [DisplayNameLocalized(36919)]
        public string Description { get; set; }
        /// <summary>
        /// When true, the evaluator comes from Criteria if it is already an evaluator, otherwise
        /// from PreCompiledType; when false, the expression in Criteria is compiled.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public bool IsPreCompiled { get; set; }
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string PreCompiledType { get; set; }

        [DisplayNameLocalized(36920)]
        [ColumnWidth(100)]
        [BrowsableFlags(BrowsableFlagTypes.Visible | BrowsableFlagTypes.ReadOnly)]
        public DateTime StartDate { get; set; }

        [DisplayNameLocalized(36921)]
        [ColumnWidth(100)]
        [BrowsableFlags(BrowsableFlagTypes.Visible | BrowsableFlagTypes.ReadOnly)]
        public DateTime EndDate { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public IPointsCriteria Criteria { get; set; }
        

        [ColumnWidth(50)]
        [BrowsableFlags(BrowsableFlagTypes.Visible | BrowsableFlagTypes.ReadOnly)]
        [DisplayNameLocalized(36922)]
        public Boolean Active { get; set; }

        public String ActiveHolder
        {
            get
            {
                // Returns one translated text for active rules and another for inactive ones.
                return Active ? Language.Translate(22) : Language.Translate(23);
            }
        }

        public String StartDateHolder
        {
            get
            {
                // Formatted as year-month-day, then hours (24-hour clock) and minutes.
                return StartDate.ToString("yyyy-MM-dd HH:mm");
            }
        }

        public String EndDateHolder
        {
            get
            {
                return EndDate.ToString("yyyy-MM-dd HH:mm");
            }
        }

        /// <summary>
        /// When false, the first positive award from this rule stops later rules from being
        /// evaluated.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Boolean Cumulative { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public PointsConfigCriteriaType CriteriaType { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public Boolean AllowDecimalPoints { get; set; }

        public PointsConfig Clone()
        {
            // Makes a shallow copy: the clone keeps the same Id and shares the same Criteria
            // object, so a change to the criteria through one copy affects both.
            return (PointsConfig)this.MemberwiseClone();
        }
    }
}
