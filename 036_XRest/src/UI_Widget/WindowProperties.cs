/*
 * Settings for a window: title, size and the unit used for widget sizing.
 */
using XRest.UI_Widget.Bindable.Types;

namespace XRest.UI_Widget
{
	public struct WindowProperties
	{
		/// <summary>
		/// These defaults apply only when this constructor runs; default(WindowProperties) leaves
		/// the sizes at 0.
		/// </summary>
		public WindowProperties()
		{
			Title = null;
			Width = 1024;
			Height = 768;
			WidgetSizing = SizeUnits.PercentageOfWindow;
		}

		public string Title { get; set; }
		public int Width { get; set; }
		public int Height { get; set; }
		public SizeUnits WidgetSizing { get; set; }
	}
}
