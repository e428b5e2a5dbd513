/*
 * Extends the DevExpress Series base so that a series description can carry a SeriesType along
 * with its data source, argument member, value member and display name. MyChartControl reads these
 * values to create real library series and never adds a MySeries to a diagram. The value-range and
 * data-provider overrides show a translated message and return NaN or null. The value-level,
 * min-max and annotation overrides return false or an empty point.
 */
using System.Collections.Generic;
using System.Windows;
using DevExpress.Charts.Native;
using DevExpress.Xpf.Charts;
using RalnoRa.Framework;
using RalnoRa.Framework.Charts;
using static RalnoRa.Utils.Localization;

namespace MyChart
{
    public class MySeries : Series
    {
        /// <summary>
        /// Determines which library series MyChartControl creates for this description.
        /// </summary>
        private SeriesType _SeriesType;

        public SeriesType SeriesType
        {
            get { return _SeriesType; }
            set { _SeriesType = value; }
        }

        public MySeries()
        {

        }
        /// <summary>
        /// This overload leaves DisplayName unset. Only the simple 2D branch of BuildDiagram
        /// ignores DisplayName, naming its series after the argument member instead.
        /// </summary>
        public MySeries(SeriesType seriesType, object dataSource, string argDataMember, string valueDataMember) : base()
        {
            this.DataSource = dataSource;
            this.ArgumentDataMember = argDataMember;
            this.ValueDataMember = valueDataMember;

            _SeriesType = seriesType;
        }

        public MySeries(SeriesType seriesType, object dataSource, string argDataMember, string valueDataMember, string displayName) : base()
        {
            this.DataSource = dataSource;
            this.ArgumentDataMember = argDataMember;
            this.ValueDataMember = valueDataMember;

            _SeriesType = seriesType;
            this.DisplayName = displayName;
        }

        protected override bool ActualColorEach { get { return ActualColorEach; } }
        protected override CompatibleViewType CompatibleViewType { get { return CompatibleViewType; } }
        protected override Series CreateObjectForClone()
        {
            return CreateObjectForClone();
        }
        protected override void FillPredefinedPointAnimationKinds(List<AnimationKind> animationKinds)
        {
            FillPredefinedPointAnimationKinds(animationKinds);
        }
        protected override bool Is3DView { get { return Is3DView; } }
        protected override System.Type PointInterfaceType { get { return PointInterfaceType; } }
        protected override System.Type SupportedDiagramType { get { return SupportedDiagramType; } }

        /// <summary>
        /// Each call shows the translated message through MessageDispatcher and returns NaN. The
        /// two min and max overrides below do exactly the same.
        /// </summary>
        protected override double GetRefinedPointAbsMin(RefinedPoint point)
        {
            MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(34790));
            return double.NaN;
        }

        protected override double GetRefinedPointMax(RefinedPoint point)
        {
            MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(34790));
            return double.NaN;
        }

        protected override double GetRefinedPointMin(RefinedPoint point)
        {
            MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(34790));
            return double.NaN;
        }

        /// <summary>
        /// Shows the same message and returns null instead of a provider.
        /// </summary>
        protected override PatternDataProvider GetDataProvider(string patternConstant)
        {
            MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(34790));
            return null;
        }
        /// <summary>
        /// Accepts no value level.
        /// </summary>
        protected override bool IsCorrectValueLevel(ValueLevelInternal valueLevel)
        {
            return false;
        }
        protected override bool GetRefinedPointMinMaxValuesAreSame()
        {
            return false;
        }
        /// <summary>
        /// Any annotation is anchored at the point (0,0).
        /// </summary>
        protected override Point CalculateAnnotationPoint(SeriesPoint point)
        {
            return new Point();
        }
    }
}
