/*
 * Converts a collection of detail definitions into a DevExpress grid master-detail descriptor, for
 * use as a WPF binding converter. Convert picks the shape by count: one definition becomes a
 * single descriptor, and several become tabs. Each definition goes through
 * ChooseDetailDescriptorType, which builds a nested grid, an extra-fields panel or a card template
 * according to its type. The "retail" converter parameter sets a field that later changes how
 * SetupDetailGrid draws row indicators. Any exception thrown while building turns the whole result
 * into null, so no details are shown.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Xpf.Grid;
using RalnoRa.Framework;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.Utils;
using DevExpress.Xpf.LayoutControl;

namespace RalnoRa.GC.Utils
{
    public class DetailDescriptorConstructor : IValueConverter
    {
        /// <summary>
        /// Set only by Convert and read by SetupDetailGrid. Nothing resets it to false, so once any
        /// call passes "retail", every later conversion by the same converter instance is built in
        /// retail mode.
        /// </summary>
        bool _isRetail;
        /// <summary>
        /// convert collection detail descriptors into design detail view
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            if(parameter != null && parameter.ToString() == "retail")
            {
                _isRetail = true;
            }
            try
            {
                // A value that is not an ObservableCollection<DetailDescriptor> throws here and is
                // caught below, giving null.
                ObservableCollection<DetailDescriptor> curDetailCollection = (ObservableCollection<DetailDescriptor>)value;
                //test situation for single grid detail case
                if (curDetailCollection.Count == 1)
                {
                    // Example: one definition gives one descriptor, three give a tab descriptor
                    // with up to three tabs, and an empty collection gives null.
                    return SetupViewDetailDescriptor(curDetailCollection[0]);
                }
                else if (curDetailCollection.Count > 1)
                {
                    return SetupTabViewDetailDescriptor(curDetailCollection);
                }
                else
                {
                    return null;
                }
    }
            // if conversion did not work, show no details
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The conversion only goes one way, so ConvertBack always returns null.
        /// </summary>
        public object ConvertBack(object value, System.Type targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }

        //constructor for multi tabulation grid details
        //actually wraps other detail descriptors in one common
        private TabViewDetailDescriptor SetupTabViewDetailDescriptor(ObservableCollection<DetailDescriptor> BindingPropertys)
        {
            // The tab container hides its own header, and SetupViewDetailDescriptor also hides
            // each child's header, so the tab captions are the only labels.
            TabViewDetailDescriptor descriptor = new TabViewDetailDescriptor() { ShowHeader = false };

            foreach (DetailDescriptor detail in BindingPropertys)
            {
                DetailDescriptorBase detailCollectioItem = SetupViewDetailDescriptor(detail, is_tab: true);
                // A definition that yields null, such as an unknown type or a card whose key is
                // not found, is skipped and the other tabs are still built. An exception in any
                // single definition aborts the whole conversion instead.
                if (detailCollectioItem != null)
                {
                    descriptor.DetailDescriptors.Add(detailCollectioItem);
                }
                
            }
            return descriptor;
        }

        //constructor for detail descriptor 
        private DetailDescriptorBase SetupViewDetailDescriptor(
            DetailDescriptor DetailDescriptor, 
            bool is_tab = false)
        {
            var detailDescriptor = ChooseDetailDescriptorType(DetailDescriptor);
            if (detailDescriptor != null)
            {
                // A header is shown only for a standalone detail whose Header is non-empty. Inside
                // tabs it is always hidden.
                if (!is_tab && !String.IsNullOrEmpty(DetailDescriptor.Header))
                {
                    detailDescriptor.ShowHeader = true;
                    
                }
                else
                {
                    detailDescriptor.ShowHeader = false;
                }
            }

            return detailDescriptor;
        }

        //choosing detail descriptor type
        private DetailDescriptorBase ChooseDetailDescriptorType(DetailDescriptor DetailDescriptor)
        {
            switch (DetailDescriptor.DetailDescriptorType)
            {
                // This cast assumes every Grid definition is a GridDetailDescriptor. A
                // mismatch throws and ends up as null in Convert.
                case DetailDescriptor.DetailDescriptorTypes.Grid:
                    // ItemsSourcePath takes the detail rows from the master row's property named
                    // by BindingFieldName. The nested grid is built once and serves as the pattern
                    // for every expanded row.
                    return new DataControlDetailDescriptor
                    {
                        ItemsSourcePath = DetailDescriptor.BindingFieldName,
                        DataControl = SetupDetailGrid((GridDetailDescriptor)DetailDescriptor),
                        Name = "MyDetailDescriptor"
                    };
                // This cast assumes every Extrafields definition is an
                // ExtraFieldsDetailDescriptor.
                case DetailDescriptor.DetailDescriptorTypes.Extrafields:
                    // HeaderContent carries the header here, while SetupDetailExtraFields also
                    // puts the same text on the layout group.
                    return new ContentDetailDescriptor
                    {
                        HeaderContent = DetailDescriptor.Header,
                        ContentTemplate = SetupDetailExtraFields((ExtraFieldsDetailDescriptor)DetailDescriptor)
                    };
                case DetailDescriptor.DetailDescriptorTypes.Card:
                    {
                        // Loading the dictionary from DataTemplateUri can throw, for example on a
                        // null or unresolvable URI. The exception reaches Convert and empties the
                        // whole result.
                        var resources = new ResourceDictionary
                        {
                            Source = new Uri(DetailDescriptor.DataTemplateUri, UriKind.RelativeOrAbsolute)
                        };
                        if (!String.IsNullOrEmpty(DetailDescriptor.DataTemplateKey) && resources.Contains(DetailDescriptor.DataTemplateKey))
                        {
                            DataTemplate curTemplate = (DataTemplate)resources[DetailDescriptor.DataTemplateKey];
                            // Without a field name, the template is used as it stands, with the
                            // master row as its data.
                            if (!String.IsNullOrEmpty(DetailDescriptor.BindingFieldName))
                            {
                                // Wraps the looked-up template in a ContentControl whose Content
                                // is bound one way to the named property of the row. The card then
                                // renders that property's value rather than the row itself.
                                var df = new FrameworkElementFactory(typeof(ContentControl));
                                df.SetValue(ContentControl.ContentTemplateProperty, curTemplate);
                                df.SetBinding(ContentControl.ContentProperty, new Binding(DetailDescriptor.BindingFieldName) { Mode = BindingMode.OneWay });
                                curTemplate = new DataTemplate()
                                {
                                    VisualTree = df
                                };
                            }
                            return new ContentDetailDescriptor
                            {
                                HeaderContent = DetailDescriptor.Header,
                                ContentTemplate = curTemplate
                            };
                        }
                    }
                    // Reached when the key is empty or missing from the dictionary, so the card
                    // detail is dropped.
                    return null;
                default:
                    return null;
            }
        }

        //constructor for grid detail descriptor
        private GridControl SetupDetailGrid(GridDetailDescriptor GridDetailDescriptor)
        {
            // UseGeneratorStyleWithWidth drives two settings: it turns AutoWidth off here and
            // picks the width-aware column style further down, so explicit column widths are not
            // stretched.
            TableView detailView = new TableView
            { 
                DetailHeaderContent = GridDetailDescriptor.Header,
                ShowGroupPanel = false,
                AutoWidth = !GridDetailDescriptor.UseGeneratorStyleWithWidth,
                AllowFilterEditor = DevExpress.Utils.DefaultBoolean.False,
                AllowEditing = false
            };
            GridControl detailGrid = new GridControl(){View =  detailView, AllowMRUFilterList = false };
            if (_isRetail)
            {
                // Retail mode passes no theme name and registers no theme handler, so its row
                // indicators stay as first built.
                detailView.SetValue(
                    TableView.RowIndicatorContentTemplateProperty,
                RowIndicatorContent.ContentTemplate(detailGrid, null, true, true));
            }
            else
            {
                detailView.SetValue(
                    TableView.RowIndicatorContentTemplateProperty,
                RowIndicatorContent.ContentTemplate(detailGrid, ApplicationThemeHelper.ApplicationThemeName, true, false));
                // The row indicator template is rebuilt on every application theme change so that
                // it follows the new theme. The detail grid is only the pattern of the shown detail
                // grids and is never loaded itself, so the handler holds it weakly and leaves
                // ThemeManager once the grid is collected.
                WeakReference<GridControl> detailGridRef = new WeakReference<GridControl>(detailGrid);
                ThemeChangedRoutedEventHandler themeChanged = null;
                // The handler variable is declared before it is assigned so that the delegate can
                // refer to itself when it unsubscribes.
                themeChanged = delegate (DependencyObject sender, ThemeChangedRoutedEventArgs e)
                {
                    GridControl grid;
                    if (!detailGridRef.TryGetTarget(out grid))
                    {
                        ThemeManager.ApplicationThemeChanged -= themeChanged;
                        return;
                    }
                    grid.View.SetValue(
                        TableView.RowIndicatorContentTemplateProperty,
                    RowIndicatorContent.ContentTemplate(grid, ApplicationThemeHelper.ApplicationThemeName, true, false));
                };
                ThemeManager.ApplicationThemeChanged += themeChanged;
            }
            // The two-way binding, updated on every property change, writes the detail grid's
            // filter back to the definition's AppliedFilter at once. It also applies a filter
            // already stored there, converting between the two forms through
            // FilterCriteriaConverter.
            Binding curBinding = new Binding("AppliedFilter") { Source = GridDetailDescriptor, Converter = new FilterCriteriaConverter(), Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
            detailGrid.SetBinding(DataControlBase.FilterCriteriaProperty, curBinding);
            // Without a column list the grid builds its columns from the item properties, and
            // RemoveOld drops earlier columns when the source changes. With a list, the columns
            // come from the definitions and take a style from the shared grid template dictionary.
            if (GridDetailDescriptor.Columns == null)
            {
                detailGrid.AutoGenerateColumns = AutoGenerateColumnsMode.RemoveOld;
            }
            else
            {
                detailGrid.ColumnsSource = GridDetailDescriptor.Columns;
                var resources = new ResourceDictionary
                {
                    Source = new Uri("/RalnoRa.GC;component/DataTemplates/GridTemplates.xaml",
                          UriKind.RelativeOrAbsolute)
                };
                if (GridDetailDescriptor.UseGeneratorStyleWithWidth)
                {
                    // The style is looked up by key and cast. A key absent from the dictionary
                    // gives null, which leaves the generator style unset rather than throwing.
                    detailGrid.ColumnGeneratorStyle = (Style)resources["columnGeneratorStyleWithWidth"];
                }
                else
                {
                    detailGrid.ColumnGeneratorStyle = (Style)resources["columnGeneratorStyle"];
                }
            }
            return detailGrid;
        }
        /// <summary>
        /// Builds a template of a horizontal, header-labelled layout group, capped at 500 units
        /// wide, that holds an ItemsControl listing the extra fields. Each field's look is chosen
        /// by EntityExtraFieldDetailsTemplateSelector.
        /// </summary>
        private DataTemplate SetupDetailExtraFields(ExtraFieldsDetailDescriptor DetailDescriptor)
        {
            var itemsControlElement = new FrameworkElementFactory(typeof(ItemsControl));
            itemsControlElement.SetValue(ItemsControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
            itemsControlElement.SetValue(ItemsControl.ItemTemplateSelectorProperty, new EntityExtraFieldDetailsTemplateSelector());
            itemsControlElement.SetValue(ItemsControl.MarginProperty, new Thickness(10, 5, 10, 5));
            // ItemsSource is set to the definition's collection object itself, not bound, so every
            // row that shows this template lists the same fields.
            itemsControlElement.SetValue(ItemsControl.ItemsSourceProperty, DetailDescriptor.ExtraFields);

            var layoutGroupFactory = new FrameworkElementFactory(typeof(LayoutGroup));
            layoutGroupFactory.SetValue(LayoutGroup.OrientationProperty, Orientation.Horizontal);
            layoutGroupFactory.SetValue(LayoutGroup.HorizontalAlignmentProperty, HorizontalAlignment.Left);
            layoutGroupFactory.SetValue(LayoutGroup.VerticalAlignmentProperty, VerticalAlignment.Top);
            layoutGroupFactory.SetValue(LayoutGroup.HeaderProperty, DetailDescriptor.Header);
            layoutGroupFactory.SetValue(LayoutGroup.MaxWidthProperty, double.Parse(500.ToString()));
            layoutGroupFactory.AppendChild(itemsControlElement);
            return new DataTemplate()
            {
                VisualTree = layoutGroupFactory
            };
        }
    }
}
