/*
 * Base for badges drawn at the top-left corner of an element, plus the search that finds which
 * elements in a container should get one. An element is marked through the HasAdorner attached
 * property, which subclasses set from their own attached-property callbacks. GetAllElementsInScope
 * walks logical and visual trees and returns marked elements without looking inside them. Each
 * render asks the subclass for the current text, so changing a subclass value and invalidating the
 * visual is enough to redraw.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Ribbon;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils.Adorners;

namespace RalnoRa.GC.Utils
{

    public abstract class CircleAdorner : Adorner
    {
        /// <summary>
        /// Default false; SetHasAdorner turns it true. The tree searches stop descending at an
        /// element where it is true.
        /// </summary>
        public static readonly DependencyProperty HasAdornerProperty = DependencyProperty.RegisterAttached("Field", typeof(bool), typeof(CircleAdorner),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Null or empty draws a blank badge. It is refreshed by SetCircleTextBeforeRender just
        /// before each render.
        /// </summary>
        protected string CircleText { get; set; }


        abstract protected void SetCircleTextBeforeRender();


        /// <summary>
        /// Has the PropertyChangedCallback signature so subclasses can register it as a callback.
        /// It ignores the old and new values and always sets the mark to true.
        /// </summary>
        protected static void SetHasAdorner(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.SetValue(HasAdornerProperty, true);
        }

        public static bool GetHasAdorner(UIElement element)
        {
            return (bool)element.GetValue(HasAdornerProperty);
        }



        public CircleAdorner(UIElement adornedElement) : base(adornedElement) { }


        protected override void OnRender(DrawingContext drawingContext)
        {
            this.SetCircleTextBeforeRender();
            Pen black = new Pen(Brushes.Black, 0.5);
            // A Rect built from a Size starts at (0,0), so all coordinates are relative to the
            // adorned element's own top-left corner.
            var rect = new Rect(this.AdornedElement.DesiredSize);
            // typeSize is -1 without text, otherwise 6 pixels per character beyond the first. For
            // example, "7" gives 0 and a 20 by 20 circle centred on the corner, "12" gives 6 and a
            // 26-wide pill, and no text gives a 19-wide blank shape.
            var typeSize = string.IsNullOrEmpty(this.CircleText) || this.CircleText.Length <= 0 ? -1 : (6 * (this.CircleText.Length - 1));
            var rectCircle = new Rect(rect.Left - 10, rect.Top - 10, 20 + typeSize, 20);

            if (typeSize >= 0)
            {

                FormattedText formattedText = new FormattedText(
                 this.CircleText,
                 System.Threading.Thread.CurrentThread.CurrentCulture,
                 FlowDirection.LeftToRight,
                 new Typeface("Verdana"),
                 12,
                 Brushes.White);

                drawingContext.DrawRoundedRectangle(Brushes.LightBlue, black, rectCircle, 10, 10);
                // Text starts 4 pixels left of the corner for one character, 5 for longer text,
                // and 8 pixels above the top.
                drawingContext.DrawText(formattedText, new Point(rect.Left - (typeSize == 0 ? 4 : 5), rect.Top-8));
            }
            else
            {
                drawingContext.DrawRoundedRectangle(Brushes.LemonChiffon, black, rectCircle, 10, 10);
            }
        }


        /// <summary>
        /// includeCollapsed lets Collapsed children be searched; Hidden children and their subtrees
        /// are always skipped. For a scope that is not an IViewConfig, logical-tree results come
        /// first and visual-tree hits not already present are appended.
        /// </summary>
        public static List<UIElement> GetAllElementsInScope(UIElement scope, bool includeCollapsed = false)
        {
            List<UIElement> elements;
            if (scope is IViewConfig)
            {
                elements = new List<UIElement>();
                IViewConfig viewConfig = (IViewConfig)scope;
                // An IViewConfig whose DockLayoutManager is missing or of another type yields an
                // empty list.
                if (viewConfig.DockLayoutManager != null && viewConfig.DockLayoutManager is DockLayoutManager)
                {
                    DockLayoutManager dockLayoutManager = (DockLayoutManager)viewConfig.DockLayoutManager;
                    // Remembered so the active item can be restored after panels are activated for
                    // searching.
                    BaseLayoutItem activeItem = dockLayoutManager.DockController.ActiveItem;
                    foreach (BaseLayoutItem item in dockLayoutManager.GetItems())
                    {
                        if (item is LayoutPanel)
                        {
                            bool found = false;
                            LayoutPanel layoutPanel = (LayoutPanel)item;
                            if (layoutPanel.Content != null && layoutPanel.Content is ContentControl)
                            {
                                ContentControl contentControl = (ContentControl)layoutPanel.Content;
                                if (contentControl.Content != null && contentControl.Content is UIElement && layoutPanel.Tag != null && layoutPanel.Tag is string)
                                {
                                    string tag = layoutPanel.Tag.ToString();
                                    // Tagged panels are activated before their visual tree is
                                    // searched. ExtraTablePanel searches the inner element;
                                    // ExtraFieldsLayout applies only when the content is a
                                    // ScrollViewer, and then searches the viewer itself.
                                    if (tag == "ExtraTablePanel")
                                    {
                                        dockLayoutManager.DockController.Activate(item);
                                        elements.AddRange(GetAllElementsInScopeFromVisualTree(contentControl.Content as UIElement, includeCollapsed));
                                        found = true;
                                    }
                                    else if (tag == "ExtraFieldsLayout" && contentControl is ScrollViewer)
                                    {
                                        dockLayoutManager.DockController.Activate(item);
                                        elements.AddRange(GetAllElementsInScopeFromVisualTree(contentControl, includeCollapsed));
                                        found = true;
                                    }
                                }
                            }
                            // Untagged panels and unmatched tags use the logical tree of the
                            // panel's content; null content adds nothing.
                            if (!found)
                            {
                                elements.AddRange(GetAllElementsInScopeFromLogicalTree(layoutPanel.Content as UIElement, includeCollapsed));
                            }
                        }
                    }
                    if (elements.Count > 0)
                    {
                        // Gives focus to the first enabled element found, if there is one.
                        foreach (UIElement elem in elements)
                        {
                            if (elem.IsEnabled)
                            {
                                elem.Focus();
                                break;
                            }
                        }
                    }

                    if (activeItem != null && activeItem != dockLayoutManager.DockController.ActiveItem)
                    {
                        dockLayoutManager.DockController.Activate(activeItem);
                    }

                }
            }
            else
            {
                elements = GetAllElementsInScopeFromLogicalTree(scope, includeCollapsed);
                var visualTreeElements = GetAllElementsInScopeFromVisualTree(scope, includeCollapsed);
                foreach (var visualTreeElement in visualTreeElements)
                {
                    // The linear Contains keeps each element once across both trees.
                    if (!elements.Contains(visualTreeElement))
                    {
                        elements.Add(visualTreeElement);
                    }
                }
            }

            return elements;
        }
        /// <summary>
        /// Non-UIElement logical children, such as plain text, are skipped. A marked element is
        /// returned and its children are not searched.
        /// </summary>
        private static List<UIElement> GetAllElementsInScopeFromLogicalTree(DependencyObject scope, bool includeCollapsed = false)
        {
            List<UIElement> elements = new List<UIElement>();
            if (scope != null)
            {
                foreach (object child in LogicalTreeHelper.GetChildren(scope))
                {
                    if (child is UIElement childElement)
                    {
                        if (childElement.Visibility == Visibility.Visible || (childElement.Visibility == Visibility.Collapsed && includeCollapsed))
                        {
                            if (GetHasAdorner(childElement))
                            {
                                elements.Add(childElement);
                            }
                            else
                            {
                                elements.AddRange(GetAllElementsInScopeFromLogicalTree(childElement, includeCollapsed));
                            }
                        }
                    }
                }
            }
            return elements;
        }
        /// <summary>
        /// Same rules as the logical search, but through visual children, which include template
        /// parts.
        /// </summary>
        private static List<UIElement> GetAllElementsInScopeFromVisualTree(DependencyObject scope, bool includeCollapsed = false)
        {
            List<UIElement> elements = new List<UIElement>();
            if (scope != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(scope); i++)
                {
                    if (VisualTreeHelper.GetChild(scope, i) is UIElement childElement)
                    {
                        if (childElement.Visibility == Visibility.Visible || (childElement.Visibility == Visibility.Collapsed && includeCollapsed))
                        {
                            if (GetHasAdorner(childElement))
                            {
                                if (childElement is FrameworkElement frameworkElement)
                                {
                                    // A marked element with no name or the name uiExtraFieldValue,
                                    // whose DataContext is an EntityExtraField, is renamed
                                    // TableName_Name. For example, table Orders and field Notes
                                    // give Orders_Notes. The search therefore changes Name as a
                                    // side effect.
                                    if (string.IsNullOrEmpty(frameworkElement.Name) || frameworkElement.Name.Equals("uiExtraFieldValue"))
                                    {
                                        if (frameworkElement.DataContext != null)
                                        {
                                            if (frameworkElement.DataContext is EntityExtraField entityExtraField)
                                            {
                                                frameworkElement.Name = entityExtraField.TableName + "_" + entityExtraField.Name;
                                            }
                                        }
                                    }
                                }
                                elements.Add(childElement);
                            }
                            else
                            {
                                elements.AddRange(GetAllElementsInScopeFromVisualTree(childElement, includeCollapsed));
                            }
                        }
                    }
                }
            }
            return elements;
        }
    }
}
