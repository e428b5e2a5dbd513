/*
 * Builds a WPF DataTemplate in code for the row indicator of a DevExpress grid. The template is a
 * four-column Grid holding a parent row number, plus a dot and a child number in master-detail
 * grids, and an icon slot whose template data triggers swap according to the row's indicator
 * state, error and warning. Column widths are shared across rows through shared-size groups. A
 * SizeChanged handler on each generated Grid widens the owning TableView's indicator column to
 * fit. Retail mode restyles the template with larger white text and a fixed theme.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Themes;

namespace RalnoRa.GC.Utils
{
	public static class RowIndicatorContent
	{
		/// <summary>
		/// Each call creates new factories, bindings and converters. Icon resources are looked up
		/// once, here, against gridControl's resources, so a template built before those resources
		/// exist keeps null icon templates.
		/// </summary>
		public static DataTemplate ContentTemplate(GridControl gridControl, string themeName, bool isMasterDetail = false,
			bool isRetail = false)
		{
		    // Makes gridControl the scope for the SharedSizeGroup names used below, so every row's
		    // indicator Grid agrees on those column widths and the numbers line up vertically.
		    Grid.SetIsSharedSizeScope(gridControl, true);

		    // One converter instance serves both the parent and the child number; the two differ
		    // only in the inputs their MultiBinding passes.
		    var IndexConverter = new RowIndicatorNumber();
			var ShowDotConverter = new ShowDotConverter();
			// Gives the number converter the row handle value, which updates as rows move, and the
			// ancestor TableView, which is resolved once. In master-detail mode a third input is
			// appended further down.
			var rowHandleParentIndexBinding = new MultiBinding
				{ Converter = IndexConverter };
			rowHandleParentIndexBinding.Bindings.Add(new Binding("RowHandle.Value")
				{ Mode = BindingMode.OneWay });
			rowHandleParentIndexBinding.Bindings.Add(new Binding {
				Mode = BindingMode.OneTime,
				RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
					{AncestorType = typeof(TableView)}});
			var parentRowIndex = new FrameworkElementFactory(typeof(TextBlock));
			parentRowIndex.SetBinding(TextBlock.TextProperty, rowHandleParentIndexBinding);
			parentRowIndex.SetValue(FrameworkElement.MarginProperty, new Thickness(3,0,0,0));
			parentRowIndex.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
			parentRowIndex.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
			parentRowIndex.SetValue(Grid.ColumnProperty, 0);
			// Both stay null unless isMasterDetail is set, and the retail styling and the
			// AppendChild calls below use that to skip them.
			FrameworkElementFactory rowDetailIndex = null;
			FrameworkElementFactory childRowIndex = null;
			if (isMasterDetail)
			{
				// This is appended to the parent binding after it was attached to its factory. The
				// MultiBinding object is shared, so in master-detail grids the parent number also
				// receives the row's data context, while the child number gets only two inputs.
				rowHandleParentIndexBinding.Bindings.Add(new Binding(".") { Mode = BindingMode.OneWay });
				rowDetailIndex = new FrameworkElementFactory(typeof(TextBlock));
				// ShowDotConverter yields "." whenever RowHandle.Value is non-null and an empty
				// string otherwise.
				rowDetailIndex.SetBinding(TextBlock.TextProperty, new Binding("RowHandle.Value") { Mode = BindingMode.OneWay, Converter = ShowDotConverter});
				rowDetailIndex.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
				rowDetailIndex.SetValue(Grid.ColumnProperty, 1);
				var rowHandleChildIndexBinding = new MultiBinding
					{ Converter = IndexConverter };
				rowHandleChildIndexBinding.Bindings.Add(new Binding("RowHandle.Value") { Mode = BindingMode.OneWay });
				rowHandleChildIndexBinding.Bindings.Add(new Binding {
					Mode = BindingMode.OneTime,
					RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
						{AncestorType = typeof(TableView)}});
				childRowIndex = new FrameworkElementFactory(typeof(TextBlock));
				childRowIndex.SetBinding(TextBlock.TextProperty, rowHandleChildIndexBinding);
				// The name makes the element findable in the generated tree; no trigger in this
				// template targets it.
				childRowIndex.SetValue(FrameworkElement.NameProperty,"ChildIndex");
				childRowIndex.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
				childRowIndex.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
				childRowIndex.SetValue(Grid.ColumnProperty, 2);
			}
			// This is the icon slot in column 3. Every icon trigger below reaches it through this
			// name in the Setter's TargetName.
			var iconContentPresenter = new FrameworkElementFactory(typeof(ContentPresenter)) {
				Name = "iconPresenter"
			};
			// Content stays null and the triggers only replace ContentTemplate, so when no trigger
			// matches, the slot shows nothing.
			iconContentPresenter.SetValue(ContentPresenter.ContentProperty, null);
			iconContentPresenter.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
			iconContentPresenter.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
			// The icon takes no mouse hits, so clicks and hover reach the indicator Grid
			// underneath.
			iconContentPresenter.SetValue(UIElement.IsHitTestVisibleProperty, false);
			iconContentPresenter.SetValue(Grid.ColumnProperty, 3);
			// Column 0 holds the parent number, column 1 the dot, column 2 the child number and
			// column 3 the icon. The fourth column has no shared-size group; its width is fixed
			// per mode below.
			var firstColDefinition = new FrameworkElementFactory(typeof(ColumnDefinition));
			var secondColDefinition = new FrameworkElementFactory(typeof(ColumnDefinition));
			var thirdColDefinition = new FrameworkElementFactory(typeof(ColumnDefinition));
			var forthColDefinition = new FrameworkElementFactory(typeof(ColumnDefinition));
			firstColDefinition.SetValue(DefinitionBase.SharedSizeGroupProperty, "indexParent");
			secondColDefinition.SetValue(DefinitionBase.SharedSizeGroupProperty, "dot");
			thirdColDefinition.SetValue(DefinitionBase.SharedSizeGroupProperty, "indexChild");
			firstColDefinition.SetValue(ColumnDefinition.WidthProperty, new GridLength(1, GridUnitType.Star));
		    secondColDefinition.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
		    thirdColDefinition.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
			// This is the root panel of each generated indicator; its name is the TargetName of
			// the tooltip setter at the end.
			var root = new FrameworkElementFactory(typeof(Grid)) { Name = "errorIndicatorBorder" };
		    // The ancestor TableView is stored in Tag once, so the SizeChanged handler can reach
		    // the view from the sender alone.
		    root.SetBinding(FrameworkElement.TagProperty, new Binding
		    {
		        Mode = System.Windows.Data.BindingMode.OneTime,
		        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(TableView) }
            });
            // A transparent background, rather than none, makes the whole area hit-testable, so
            // the tooltip works over empty space too. Retail mode replaces this brush.
            root.SetValue(Panel.BackgroundProperty, Brushes.Transparent);
			// The delegate is read from the static field at this point, so reassigning
			// GridWidthChanged only affects templates built afterwards.
			root.AddHandler(FrameworkElement.SizeChangedEvent, GridWidthChanged);
			if (isRetail)
			{
				root.SetValue(ThemeManager.ThemeNameProperty, "DeepBlue");
				// A new ResourceDictionary is loaded on every retail call, and only its
				// GridHeaderBrush entry is used. If that key is missing, the indexer yields null
				// and the Grid gets no background.
				root.SetValue(Panel.BackgroundProperty,
					new ResourceDictionary {Source = new Uri("/RalnoRa.GC;component/Views/POS/DataTemplates/CommonPosStyles.xaml", UriKind.RelativeOrAbsolute)}["GridHeaderBrush"]);
				parentRowIndex.SetValue(TextBlock.ForegroundProperty, Brushes.White);
				parentRowIndex.SetValue(TextBlock.FontWeightProperty, FontWeights.DemiBold);
				parentRowIndex.SetValue(TextBlock.FontSizeProperty, 25.0);
				if (rowDetailIndex != null)
				{
					rowDetailIndex.SetValue(TextBlock.ForegroundProperty, Brushes.White);
					rowDetailIndex.SetValue(TextBlock.FontWeightProperty, FontWeights.DemiBold);
					rowDetailIndex.SetValue(TextBlock.FontSizeProperty, 25.0);
				}
				if (childRowIndex != null)
				{
					childRowIndex.SetValue(TextBlock.ForegroundProperty, Brushes.White);
					childRowIndex.SetValue(TextBlock.FontWeightProperty, FontWeights.DemiBold);
					childRowIndex.SetValue(TextBlock.FontSizeProperty, 25.0);
				}
				// The column is twice the non-retail 16 because the icon is scaled by 1.7 below;
				// the 9-wide warning path, for example, becomes 15.3 wide.
				forthColDefinition.SetValue(ColumnDefinition.WidthProperty, new GridLength(32.0));
				iconContentPresenter.SetValue(FrameworkElement.LayoutTransformProperty, new ScaleTransform(1.7,1.7));
				// This overwrites the argument, so in retail mode every icon lookup and warning
				// colour below uses LightGray, whatever the caller passed.
				themeName = "LightGray";
			} else
			{
				// The root follows the application theme, except that DeepBlue maps to null, which
				// sets no explicit theme name on the root.
				root.SetValue(ThemeManager.ThemeNameProperty,
					ApplicationThemeHelper.ApplicationThemeName == "DeepBlue" ? null : ApplicationThemeHelper.ApplicationThemeName);
				forthColDefinition.SetValue(ColumnDefinition.WidthProperty, new GridLength(16.0));
			}
			root.AppendChild(firstColDefinition);
			root.AppendChild(secondColDefinition);
			root.AppendChild(thirdColDefinition);
			root.AppendChild(forthColDefinition);
			root.AppendChild(parentRowIndex);
			if (rowDetailIndex != null) root.AppendChild(rowDetailIndex);
			if (childRowIndex != null) root.AppendChild(childRowIndex);
			root.AppendChild(iconContentPresenter);
			var template = new DataTemplate {
				VisualTree = root
			};
			// When several triggers set the icon's ContentTemplate at once, WPF applies the one
			// added last. The order of the Triggers.Add calls is therefore the priority:
			// auto-filter beats warnings, warnings beat errors, and errors beat the plain state
			// icons.
			var datatrigger = new DataTrigger {
				Binding = new Binding("IndicatorState"),
				Value = "Focused"};
			// The template is resolved now for the theme in themeName. If the key isn't found, the
			// setter holds null and the slot stays empty for that state.
			datatrigger.Setters.Add(
				new Setter(
                    ContentPresenter.ContentTemplateProperty,
                    gridControl.TryFindResource(new RowIndicatorThemeKeyExtension {
                        ResourceKey = RowIndicatorThemeKeys.FocusedRowIndicatorContentTemplate,
                        ThemeName = themeName,
                        IsThemeIndependent = true}), "iconPresenter"));
			template.Triggers.Add(datatrigger);
			datatrigger = new DataTrigger {
				Binding = new Binding("IndicatorState"),
				Value = "Changed"
			};
			datatrigger.Setters.Add(
				new Setter(
				    ContentPresenter.ContentTemplateProperty, 
				    gridControl.TryFindResource(new RowIndicatorThemeKeyExtension
				        {
				            ResourceKey = RowIndicatorThemeKeys.ChangedRowIndicatorContentTemplate, 
				            ThemeName = themeName, 
				            IsThemeIndependent = true}), "iconPresenter"));
            template.Triggers.Add(datatrigger);
			datatrigger = new DataTrigger {
				Binding = new Binding("IndicatorState"),
				Value = "NewItemRow"
			};
			datatrigger.Setters.Add(
				new Setter(
				    ContentPresenter.ContentTemplateProperty, 
				    gridControl.TryFindResource(new RowIndicatorThemeKeyExtension
				        {
				            ResourceKey = RowIndicatorThemeKeys.NewItemRowIndicatorContentTemplate, 
				            ThemeName = themeName, 
				            IsThemeIndependent = true}), "iconPresenter"));
            template.Triggers.Add(datatrigger);
			datatrigger = new DataTrigger {
				Binding = new Binding("IndicatorState"),
				Value = "Editing"
			};
			datatrigger.Setters.Add(
				new Setter(
				    ContentPresenter.ContentTemplateProperty, 
				    gridControl.TryFindResource(new RowIndicatorThemeKeyExtension
				        {
				            ResourceKey = RowIndicatorThemeKeys.EditingRowIndicatorContentTemplate, 
				            ThemeName = themeName, 
				            IsThemeIndependent = true}), "iconPresenter"));
            template.Triggers.Add(datatrigger);
			// The converter receives, in this order, IndicatorState, the data context's Error and
			// the data context itself, with "Error" as the parameter. The trigger fires when it
			// returns true.
			var gridControlErrorIndicatorBinding = new MultiBinding
				{ Converter = new GridControlErrorIndicatorConverter(), ConverterParameter = "Error" };
			gridControlErrorIndicatorBinding.Bindings.Add(new Binding("IndicatorState"));
			gridControlErrorIndicatorBinding.Bindings.Add(new Binding("DataContext.Error"));
			// An empty Binding passes the whole data context as a value.
			gridControlErrorIndicatorBinding.Bindings.Add(new Binding());
			datatrigger = new DataTrigger {
				Binding = gridControlErrorIndicatorBinding,
				Value = true
			};
			datatrigger.Setters.Add(
				new Setter(
				    ContentPresenter.ContentTemplateProperty, 
				    gridControl.TryFindResource(new RowIndicatorThemeKeyExtension
				        {
				            ResourceKey = RowIndicatorThemeKeys.ErrorIconRowIndicatorContentTemplate, 
				            ThemeName = themeName, 
				            IsThemeIndependent = true}), "iconPresenter"));
            template.Triggers.Add(datatrigger);
			// This uses the same inputs with "FocusedError" as the parameter. Because it is added
			// later, it wins over the plain error icon when both return true.
			var focusedGridControlErrorIndicatorBinding = new MultiBinding
				{ Converter = new GridControlErrorIndicatorConverter(), ConverterParameter = "FocusedError" };
			focusedGridControlErrorIndicatorBinding.Bindings.Add(new Binding("IndicatorState"));
			focusedGridControlErrorIndicatorBinding.Bindings.Add(new Binding("DataContext.Error"));
			focusedGridControlErrorIndicatorBinding.Bindings.Add(new Binding());
			datatrigger = new DataTrigger {
				Binding = focusedGridControlErrorIndicatorBinding,
				Value = true
            };
			datatrigger.Setters.Add(
				new Setter(
				    ContentPresenter.ContentTemplateProperty, 
				    gridControl.TryFindResource(new RowIndicatorThemeKeyExtension
				        {
				            ResourceKey = RowIndicatorThemeKeys.FocusedErrorIconRowIndicatorContentTemplate, 
				            ThemeName = themeName, 
				            IsThemeIndependent = true}), "iconPresenter"));
            template.Triggers.Add(datatrigger);
			// The warning icon is built here rather than looked up: a 9×9 stretched path, nudged
			// down one unit and filled with the unfocused colour for themeName.
			var path = new FrameworkElementFactory(typeof(Path));
			path.SetValue(Shape.FillProperty, WarningIconThemeColor(themeName, false));
			path.SetValue(Shape.StretchProperty, Stretch.Fill);
			path.SetValue(Path.DataProperty, TypeDescriptor.GetConverter(typeof(Geometry)).ConvertFrom("M 5.3,7.5 C 5.3,7.8771236 4.8771236,8.3 4.5,8.3 4.1228764,8.3 3.7,7.8771236 3.7,7.5 3.7,7.1228764 4.1228764,6.7 4.5,6.7 4.8771236,6.7 5.3,7.1228764 5.3,7.5 Z M 4.5,6.195 C 4.1297105,6.195 3.9265506,5.9075876 3.8,5.6 3.7245227,5.4165486 2.8033438,3.1050387 3.3,2 3.4970771,1.561512 3.7242948,1.2055485 4.5,1.2 5.2757052,1.1944515 5.5029229,1.561512 5.7,2 6.1966562,3.1050387 5.2934049,5.3366066 5.2,5.6 5.1065951,5.8633934 4.8702895,6.195 4.5,6.195 Z m 0,-6.1572 C 2.016,0.0378 -4e-8,2.0578 -4e-8,4.5378 c 0,2.48 2.01600004,4.5 4.50000004,4.5 2.484,0 4.5,-2.02 4.5,-4.5 0,-2.48 -2.016,-4.5 -4.5,-4.5 z"));
			path.SetValue(FrameworkElement.WidthProperty, 9.0);
			path.SetValue(FrameworkElement.HeightProperty, 9.0);
			path.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
			path.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
			path.SetValue(FrameworkElement.MarginProperty, new Thickness(0,1,0,0));
			// The input order differs from the error bindings: IndicatorState, then the data
			// context itself, then Warning.
			var warning = new MultiBinding
				{ Converter = new GridControlErrorIndicatorConverter(), ConverterParameter = "Warning" };
			warning.Bindings.Add(new Binding("IndicatorState"));
			warning.Bindings.Add(new Binding());
			warning.Bindings.Add(new Binding("DataContext.Warning"));
			datatrigger = new DataTrigger {
				Binding = warning,
				Value = true	
			};
			datatrigger.Setters.Add(
				new Setter(
                    ContentPresenter.ContentTemplateProperty, 
                    new DataTemplate {
					VisualTree = path
				}, "iconPresenter"));
            template.Triggers.Add(datatrigger);
			// This path has the same geometry and size as the plain warning path but takes the
			// focused colour. Its trigger is added after the plain one, so it wins when both
			// match.
			var path2 = new FrameworkElementFactory(typeof(Path));
			path2.SetValue(Shape.FillProperty, WarningIconThemeColor(themeName, true));
			path2.SetValue(Shape.StretchProperty, Stretch.Fill);
			path2.SetValue(Path.DataProperty, TypeDescriptor.GetConverter(typeof(Geometry)).ConvertFrom("M 5.3,7.5 C 5.3,7.8771236 4.8771236,8.3 4.5,8.3 4.1228764,8.3 3.7,7.8771236 3.7,7.5 3.7,7.1228764 4.1228764,6.7 4.5,6.7 4.8771236,6.7 5.3,7.1228764 5.3,7.5 Z M 4.5,6.195 C 4.1297105,6.195 3.9265506,5.9075876 3.8,5.6 3.7245227,5.4165486 2.8033438,3.1050387 3.3,2 3.4970771,1.561512 3.7242948,1.2055485 4.5,1.2 5.2757052,1.1944515 5.5029229,1.561512 5.7,2 6.1966562,3.1050387 5.2934049,5.3366066 5.2,5.6 5.1065951,5.8633934 4.8702895,6.195 4.5,6.195 Z m 0,-6.1572 C 2.016,0.0378 -4e-8,2.0578 -4e-8,4.5378 c 0,2.48 2.01600004,4.5 4.50000004,4.5 2.484,0 4.5,-2.02 4.5,-4.5 0,-2.48 -2.016,-4.5 -4.5,-4.5 z"));
			path2.SetValue(FrameworkElement.WidthProperty, 9.0);
			path2.SetValue(FrameworkElement.HeightProperty, 9.0);
			path2.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
			path2.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
			path2.SetValue(FrameworkElement.MarginProperty, new Thickness(0,1,0,0));
			var focusedWarning = new MultiBinding
				{ Converter = new GridControlErrorIndicatorConverter(), ConverterParameter = "FocusedWarning" };
			focusedWarning.Bindings.Add(new Binding("IndicatorState"));
			focusedWarning.Bindings.Add(new Binding());
			focusedWarning.Bindings.Add(new Binding("DataContext.Warning"));
			datatrigger = new DataTrigger {
				Binding = focusedWarning,
				Value = true
            };
			datatrigger.Setters.Add(
				new Setter(
                    ContentPresenter.ContentTemplateProperty, 
                    new DataTemplate {
					VisualTree = path2
				}, "iconPresenter"));
            template.Triggers.Add(datatrigger);
			// Added last among the icon triggers, this overrides any error or warning result.
			// Unlike the other lookups, its key leaves IsThemeIndependent unset.
			datatrigger = new DataTrigger {
				Binding = new Binding("IndicatorState"),
				Value = "AutoFilterRow"
			};
			datatrigger.Setters.Add(
				new Setter(
				    ContentPresenter.ContentTemplateProperty, 
				    gridControl.TryFindResource(new RowIndicatorThemeKeyExtension
				        {
				            ResourceKey = RowIndicatorThemeKeys.AutoFilterRowIndicatorContentTemplate, 
				            ThemeName = themeName}), "iconPresenter"));
            template.Triggers.Add(datatrigger);
			// The tooltip trigger passes IndicatorState, Error and Warning with "ToolTip". When
			// the converter returns true, the trigger sets the tooltip on the root Grid.
			datatrigger = new DataTrigger();
			var tooltipErrorWarningBinding = new MultiBinding
				{ Converter = new GridControlErrorIndicatorConverter(), ConverterParameter = "ToolTip" };
			tooltipErrorWarningBinding.Bindings.Add(new Binding("IndicatorState"));
			tooltipErrorWarningBinding.Bindings.Add(new Binding("DataContext.Error"));
			tooltipErrorWarningBinding.Bindings.Add(new Binding("DataContext.Warning"));
			datatrigger.Binding = tooltipErrorWarningBinding;
			datatrigger.Value = true;
			// This resource is looked up once by key. When it is absent, the trigger is still
			// added but has no setters, so it has no effect.
			var toolTipRowValidationString = gridControl.TryFindResource("RowToolTipExtraError");
			if (toolTipRowValidationString != null)
			{
				datatrigger.Setters.Add(new Setter
				{
					Property = FrameworkElement.ToolTipProperty,
					Value = toolTipRowValidationString,
					TargetName = "errorIndicatorBorder"
				});
			}
			template.Triggers.Add(datatrigger);
			return template;
		}

		/// <summary>
		/// Feeds the dot column. ConvertBack returns null; the one-way binding that uses this
		/// converter never writes back.
		/// </summary>
		private class ShowDotConverter : IValueConverter
		{
			public object Convert(object value, System.Type targetType, object parameter,
				System.Globalization.CultureInfo culture)
			{
				return value != null ? "." : "";
			}

			public object ConvertBack(object value, System.Type targetType, object parameter,
				System.Globalization.CultureInfo culture)
			{
				return null;
			}
		}

		/// <summary>
		/// This public, writable delegate is attached by every template built after any assignment
		/// to it. It is initialised before first use, so AddHandler only sees null if code assigns
		/// null.
		/// </summary>
		public static SizeChangedEventHandler GridWidthChanged = SetIndicatorWidthOnGridWidthChanged;

		/// <summary>
		/// Grows the TableView's indicator column to the widest indicator seen and never shrinks
		/// it. For example, with IndicatorWidth at 30, a Grid resized to 42 sets it to 42, and a
		/// later resize to 35 leaves it at 42. Senders that aren't a Grid, or whose Tag isn't a
		/// TableView, are ignored.
		/// </summary>
		private static void SetIndicatorWidthOnGridWidthChanged(object s, SizeChangedEventArgs e)
		{
			if ((s != null) && s is Grid)
			{
				var grid = (Grid) s;
				if (grid.Tag != null && grid.Tag is TableView)
				{
					var tw = (TableView) grid.Tag;
					if (e.NewSize.Width > tw.IndicatorWidth)
					{
						tw.IndicatorWidth = e.NewSize.Width;
					}
				}
			}
		}

		/// <summary>
		/// Picks the warning fill from ThemeColors by themeName: the warning colour when focused,
		/// the unfocused icon colour otherwise.
		/// </summary>
		private static SolidColorBrush WarningIconThemeColor(string themeName, bool focused)
		{
			return focused
				? ThemeColors.WarningIconColor(themeName)
				: ThemeColors.UnFocusedIconColor(themeName);
		}
	}
}
