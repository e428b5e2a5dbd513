/*
 * Badge that shows an element's index, with an attached property that marks elements for badges.
 * Any change of IsEnterKeyFocusable's value marks the element through SetHasAdorner, even a change
 * back to false, so the scope search finds it. An index of 0 draws a blank badge.
 */
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.RichEdit;
using DevExpress.Xpf.Utils.Themes;
using RalnoRa.Framework;

namespace RalnoRa.GC.Utils
{
    public class TabIndexAdorner : CircleAdorner
    {
      
        public static readonly DependencyProperty IsEnterKeyFocusableProperty = DependencyProperty.RegisterAttached("IsEnterKeyFocusable", typeof(bool), typeof(TabIndexAdorner),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(CircleAdorner.SetHasAdorner)));

        public static void SetIsEnterKeyFocusable(UIElement element, bool value)
        {
            element.SetValue(IsEnterKeyFocusableProperty, value);
        }

        public static bool GetIsEnterKeyFocusable(UIElement element)
        {
            return (bool)element.GetValue(IsEnterKeyFocusableProperty);
        }

        private int _index;

        public int Index
        {
            get { return _index; }
            set
            {
                _index = value;
                // Redraws so the badge shows the new index.
                this.InvalidateVisual();
            }
        }

       

        public TabIndexAdorner(UIElement adornedElement, int index) : base(adornedElement)
        {
            _index = index;
        }

      

      

        protected override void SetCircleTextBeforeRender()
        {
            this.CircleText = _index == 0 ? null : _index.ToString();
        }
    }
}
