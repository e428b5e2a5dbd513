/*
 * Extends the DevExpress ComboBoxEdit with one editor button whose glyph is taken from the
 * GlyphKind dependency property. A click on that button is raised again from the combo box itself
 * as the bubbling EventButtonClick routed event, so parent elements can handle it by name.
 */
using System.Windows;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;

namespace RalnoRa.GC.Utils
{
    public class ComboButtonBox : ComboBoxEdit
    {
        public static DependencyProperty GlyphKindProperty = DependencyProperty.Register( "GlyphKind", typeof( GlyphKind ), typeof( ComboButtonBox ) );
        public static readonly RoutedEvent EventButtonClickProperty = EventManager.RegisterRoutedEvent( "EventButtonClick", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( ComboButtonBox ) );

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs on every template application and assigns a new collection, so any buttons
            // declared in markup are replaced by this single one. GlyphKind is copied once here,
            // not bound, so a later change shows only after the template is applied again.
            var button = new ButtonInfo
            {
                Name = "button",
                GlyphKind = GlyphKind
            };
            button.Click += Button_Click;
            Buttons = new ButtonInfoCollection
            {
                button
            };
        }

        public GlyphKind GlyphKind
        {
            get
            {
                return (GlyphKind)GetValue( GlyphKindProperty );
            }
            set
            {
                SetValue( GlyphKindProperty, value );
            }
        }

        public event RoutedEventHandler EventButtonClick
        {
            add => AddHandler( EventButtonClickProperty, value );
            remove => RemoveHandler( EventButtonClickProperty, value );
        }

        void Button_Click( object sender, RoutedEventArgs e )
        {
            RouteEvent( EventButtonClickProperty );
        }

        /// <summary>
        /// Button_Click passes no obj, so the args carry no source and RaiseEvent reports this
        /// combo box as the source.
        /// </summary>
        void RouteEvent( RoutedEvent RoutedEvent, object obj = null )
        {
            if ( obj != null )
            {
                RaiseEvent( new RoutedEventArgs( RoutedEvent, obj ) );
            }
            else
            {
                RaiseEvent( new RoutedEventArgs( RoutedEvent ) );
            }
        }
    }
}
