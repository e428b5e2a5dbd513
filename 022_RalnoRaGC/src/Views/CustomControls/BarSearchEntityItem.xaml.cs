/*
 * A DevExpress bar item whose content is a TextButtonBoxSearch built from a SearchBoxParameters
 * object. The parameters become a FrameworkElementFactory. The size is fixed, plain values are
 * copied into the search box's dependency properties, and each non-empty holder string is bound as
 * a property path on the parameters' Source object. The factory then becomes the visual tree of a
 * new DataTemplate assigned to ContentTemplate, so WPF builds a fresh search box from it whenever
 * the template is applied.
 */
using DevExpress.Xpf.Bars;
using System.Windows;
using System.Windows.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views.CustomControls
{
    public partial class BarSearchEntityItem : BarStaticItem
    {
        /// <summary>
        /// Holds the factory from the latest SetParameters call; each call replaces it.
        /// </summary>
        private FrameworkElementFactory _searchBox;
        /// <summary>
        /// This constructor does not call SetParameters, so it never sets ContentTemplate itself.
        /// </summary>
        public BarSearchEntityItem()
        {
            InitializeComponent();
        }

        public BarSearchEntityItem(SearchBoxParameters searchBoxParameters) : this()
        {
            SetParameters(searchBoxParameters);
        }

        /// <summary>
        /// Can be called again; a new factory and a new template replace the previous ones.
        /// </summary>
        public void SetParameters(SearchBoxParameters searchBoxParameters)
        {
            _searchBox = new FrameworkElementFactory(typeof(TextButtonBoxSearch));
            // The width of 80 and height of 17 are fixed here and are not taken from the
            // parameters.
            _searchBox.SetValue(FrameworkElement.WidthProperty, 80.0);
            _searchBox.SetValue(FrameworkElement.HeightProperty, 17.0);
            _searchBox.SetValue(TextButtonBoxSearch.EntityFieldProperty, searchBoxParameters.EntityField);
            _searchBox.SetValue(TextButtonBoxSearch.EntityDescriptionFieldProperty, searchBoxParameters.EntityDescriptionField);
            _searchBox.SetValue(TextButtonBoxSearch.NewEntityButtonVisibleProperty, searchBoxParameters.NewEntityButtonVisible);
            _searchBox.SetValue(TextButtonBoxSearch.AllowFilteredSearchProperty, searchBoxParameters.AllowFilteredSearch);
            _searchBox.SetValue(TextButtonBoxSearch.SearchWhenZeroProperty, searchBoxParameters.SearchWhenZero);
            _searchBox.SetValue(TextButtonBoxSearch.SearchExtraTableProperty, searchBoxParameters.SearchExtraTable);
            _searchBox.SetValue(TextButtonBoxSearch.SearchDynamicReportProperty, searchBoxParameters.SearchDynamicReport);

            // A null or empty holder leaves that search box property unbound; each non-empty
            // holder is bound with the same Source object.
            if (!string.IsNullOrEmpty(searchBoxParameters.EntityDescriptionHolder))
            {
                _searchBox.SetBinding(TextButtonBoxSearch.EntityDescriptionProperty, new Binding(searchBoxParameters.EntityDescriptionHolder) { Source = searchBoxParameters.Source });
            }

            if (!string.IsNullOrEmpty(searchBoxParameters.CurrentEntityHolder))
            {
                _searchBox.SetBinding(TextButtonBoxSearch.CurrentEntityProperty, new Binding(searchBoxParameters.CurrentEntityHolder) { Source = searchBoxParameters.Source });
            }
            if (!string.IsNullOrEmpty(searchBoxParameters.GlobalListHolder))
            {
                _searchBox.SetBinding(TextButtonBoxSearch.GlobalListProperty, new Binding(searchBoxParameters.GlobalListHolder) { Source = searchBoxParameters.Source });
            }

            if (!string.IsNullOrEmpty(searchBoxParameters.PresenterHolder))
            {
                _searchBox.SetBinding(TextButtonBoxSearch.PresenterProperty, new Binding(searchBoxParameters.PresenterHolder) { Source = searchBoxParameters.Source });
            }

            if (!string.IsNullOrEmpty(searchBoxParameters.ReturnEntityHolder))
            {
                _searchBox.SetBinding(TextButtonBoxSearch.ReturnEntityProperty, new Binding(searchBoxParameters.ReturnEntityHolder) { Source = searchBoxParameters.Source });
            }

            if (!string.IsNullOrEmpty(searchBoxParameters.DynamicReportGuidHolder))
            {
                _searchBox.SetBinding(TextButtonBoxSearch.DynamicReportGuidProperty, new Binding(searchBoxParameters.DynamicReportGuidHolder) { Source = searchBoxParameters.Source });
            }

            // The factory has to be complete before it becomes VisualTree, because WPF seals a
            // template's factories when the template is first used.
            ContentTemplate = new DataTemplate() { VisualTree = _searchBox };
        }
    }
}
