/*
 * Enumerations for chart setup: series kinds, diagram kinds, point label content, number formats
 * and palette names. No member in these enums sets its own value, so each enum counts up from 0 in
 * declaration order, and inserting a member shifts every later value.
 */
using RalnoRa.Utils;

namespace RalnoRa.Framework.Charts
{
	/// <summary>
	/// Each member carries a System.ComponentModel.Description attribute, which code can read only
	/// through reflection. Pie and Donut both carry SimpleDiagram2D, while most of the other
	/// members carry a string based on their own name.
	/// </summary>
	public enum SeriesType{
		[System.ComponentModel.Description("SimpleDiagram2D")]
		Pie,
		[System.ComponentModel.Description("SimpleDiagram2D")]
		Donut,
		[System.ComponentModel.Description("Area")]
		Area,
		[System.ComponentModel.Description("StackedArea")]
		StackedArea,
		[System.ComponentModel.Description("FullStackedArea.")]
		FullStackedArea,
		[System.ComponentModel.Description("Bubble")]
		Bubble,
		[System.ComponentModel.Description("Point")]
		Point,
		[System.ComponentModel.Description("StepArea")]
		StepArea,
		[System.ComponentModel.Description("RangeArea")]
		RangeArea,
		[System.ComponentModel.Description("SideBySideBar")]
		SideBySideBar,
		[System.ComponentModel.Description("SideBySideStackedBar")]
		SideBySideStackedBar,
		[System.ComponentModel.Description("SideBySideFullStackedBar")]
		SideBySideFullStackedBar,
		[System.ComponentModel.Description("StackedBar")]
		StackedBar,
		[System.ComponentModel.Description("FullStackedBar")]
		FullStackedBar,
		[System.ComponentModel.Description("SideBySideRangeBar")]
		SideBySideRangeBar,
		[System.ComponentModel.Description("OverlappedRangeBar")]
		OverlappedRangeBar,
		[System.ComponentModel.Description("Line")]
		Line,
		[System.ComponentModel.Description("StackedLine")]
		StackedLine,
		[System.ComponentModel.Description("FullStackedLine")]
		FullStackedLine,
		[System.ComponentModel.Description("StepLine")]
		StepLine,
		[System.ComponentModel.Description("ScatterLine")]
		ScatterLine,
		[System.ComponentModel.Description("Stock")]
		Stock,
		[System.ComponentModel.Description("CandleStick")]
		CandleStick,
		[System.ComponentModel.Description("ManhattanBar")]
		ManhattanBar,
		[System.ComponentModel.Description("RadarArea")]
		RadarArea,
		[System.ComponentModel.Description("RadarLine")]
		RadarLine,
		[System.ComponentModel.Description("RadarPoint")]
		RadarPoint,
		[System.ComponentModel.Description("PolarArea")]
		PolarArea,
		[System.ComponentModel.Description("PolarLine")]
		PolarLine,
		[System.ComponentModel.Description("PolarPoint")]
		PolarPoint

	}

	/// <summary>
	/// Display text here comes from EnumDisplayName rather than Description, so code that reads
	/// these names must look for that attribute on this enum.
	/// </summary>
	public enum DiagramType{
		[EnumDisplayName("SimpleDiagram2D")]
		SimpleDiagram2D,
		[EnumDisplayName("XYDiagram2D")]
		XYDiagram2D,
		[EnumDisplayName("RadarDiagram2D")]
		RadarDiagram2D,
		[EnumDisplayName("PolarDiagram2D")]
		PolarDiagram2D,
		[EnumDisplayName("SimpleDiagram3D")]
		SimpleDiagram3D,
		[EnumDisplayName("XYDiagram3D")]
		XYDiagram3D
	}

	/// <summary>
	/// Undefined is the last member, with value 4, so default(MyPointView) is Argument and not
	/// Undefined.
	/// </summary>
	public enum MyPointView {
		Argument,
		Values,
		ArgumentAndValues,
		SeriesName,
		Undefined
	}

	 /// <summary>
	 /// General has value 0, so it is the default format.
	 /// </summary>
	 public enum MyNumericFormat {
		General,
		Scientific,
		FixedPoint,
		Currency,
		Percent,
		Number
	}

	 public enum PaletteName{
		Chameleon,
		DXCharts,
		InAFog,
		NatureColors,
		NorthernLights,
		Office,
		PastelKit,
		TerracottaPie,
		TheTrees
	}
}
