/*
 * Gives a DevExpress SpinEdit a single editor button, with its glyph set from GlyphKind. The
 * button's click is turned into the bubbling EventButtonClick routed event, raised by the spin
 * editor, so any ancestor in the element tree can respond.
 */
using System.Windows;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Settings;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Utils
{
    public class SpinButtonBox : SpinEdit
    {
        public static DependencyProperty GlyphKindProperty = DependencyProperty.Register( "GlyphKind", typeof( GlyphKind ), typeof( SpinButtonBox ) );
        public static readonly RoutedEvent EventButtonClickProperty = EventManager.RegisterRoutedEvent( "EventButtonClick", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( SpinButtonBox ) );

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Built anew on each template application. It replaces the whole Buttons collection,
            // so only this button remains. The glyph value is copied, not bound, so setting
            // GlyphKind afterwards changes nothing until the template is applied again.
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

        /// <summary>
        /// The button's own sender and args are dropped; handlers only see the routed event raised
        /// by this editor.
        /// </summary>
        void Button_Click( object sender, RoutedEventArgs e )
        {
            RouteEvent( EventButtonClickProperty );
        }

        /// <summary>
        /// With no obj the args have no source, and RaiseEvent then sets this control as the
        /// source.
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
