/*
 * A Label whose Content is the text that Localization.Language.Translate returns for its
 * TranslationId. Each change of the id raises the bubbling Translate routed event, which the label
 * handles itself by refreshing Content.
 */
using System.Windows;
using System.Windows.Controls;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Utils
{
    public class TranslationLabel : Label
    {
		public TranslationLabel()
		{
			// The label subscribes to its own event, so Content updates whenever Translate reaches
			// it.
			Translate += TranslationLabel_Translate;
		}
		
		private void TranslationLabel_Translate(object sender, RoutedEventArgs e)
		{
			this.Content = RalnoRa.Utils.Localization.Language.Translate(this.TranslationId);
		}

		public int TranslationId
		{
			get
			{
				return (int)GetValue(TranslationIdProperty);
			}
			set
			{
				SetValue(TranslationIdProperty, value);
				// Raised again after SetValue, so setting the same id in code still refreshes
				// Content even though the change callback does not fire.
				RaiseEvent(new RoutedEventArgs(TranslateEvent));
			}
		}
		public static DependencyProperty TranslationIdProperty
			= DependencyProperty.Register("TranslationId", typeof(int), typeof(TranslationLabel), new PropertyMetadata(OnPropertyChanged));
		
		public static readonly RoutedEvent TranslateEvent = EventManager.RegisterRoutedEvent (
			"Translate" 
		    ,RoutingStrategy.Bubble
		    , typeof(RoutedEventHandler)
		    , typeof(TranslationLabel)
		);
		
		public event RoutedEventHandler Translate
		{
			add { AddHandler(TranslateEvent, value); }
			remove { RemoveHandler(TranslateEvent, value); }
		}
		
        /// <summary>
        /// Bindings and styles set the property without calling the CLR setter, so Translate is
        /// raised here directly, leaving the binding or style value in place.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
	        TranslationLabel label = (TranslationLabel)obj;
	        label.RaiseEvent(new RoutedEventArgs(TranslateEvent));
        }
	}
}
