using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Editors;

namespace RalnoRa.UI.Utils
{
    /// <summary>
    /// A text box with a search button: clicking the button, or Enter in the box (unless IgnoreEnterKey), raises
    /// EventButtonClick, e.g. to pick a file or look a code up.
    /// </summary>
    public class TextButtonBox : ButtonEdit
    {
        public static readonly DependencyProperty GlyphKindProperty = DependencyProperty.Register("GlyphKind", typeof(GlyphKind), typeof(TextButtonBox), new PropertyMetadata(GlyphKind.Search));

        /// <summary>False by default: Enter in the box clicks the button.</summary>
        public static readonly DependencyProperty IgnoreEnterKeyProperty = DependencyProperty.Register("IgnoreEnterKey", typeof(bool), typeof(TextButtonBox), new PropertyMetadata(false));

        public static readonly RoutedEvent EventButtonClickProperty = EventManager.RegisterRoutedEvent("EventButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextButtonBox));

        public TextButtonBox()
        {
            AllowDefaultButton = false;
        }

        /// <summary>The button's glyph (a magnifier by default).</summary>
        public GlyphKind GlyphKind
        {
            get { return (GlyphKind)GetValue(GlyphKindProperty); }
            set { SetValue(GlyphKindProperty, value); }
        }

        public bool IgnoreEnterKey
        {
            get { return (bool)GetValue(IgnoreEnterKeyProperty); }
            set { SetValue(IgnoreEnterKeyProperty, value); }
        }

        public event RoutedEventHandler EventButtonClick
        {
            add { AddHandler(EventButtonClickProperty, value); }
            remove { RemoveHandler(EventButtonClickProperty, value); }
        }

        /// <summary>The button is made again each time the template is applied, with the current glyph.</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var button = new ButtonInfo { GlyphKind = GlyphKind };
            button.Click += (sender, e) => RaiseEvent(new RoutedEventArgs(EventButtonClickProperty, this));
            Buttons = new ButtonInfoCollection { button };
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter && !IgnoreEnterKey)
            {
                RaiseEvent(new RoutedEventArgs(EventButtonClickProperty, this));
                e.Handled = true;
                return;
            }
            base.OnKeyDown(e);
        }
    }
}
