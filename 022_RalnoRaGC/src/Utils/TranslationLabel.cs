using System.Windows;
using System.Windows.Controls;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Label whose Content is the translation of TranslationId, refreshed through the Translate
    /// event.
    /// </summary>
    public class TranslationLabel : Label
    {
		public TranslationLabel()
		{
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
        /// Bindings and styles set the property without calling the CLR setter, so the setter is
        /// invoked here to raise Translate. Its SetValue repeats the same value, so this callback
        /// does not run again.
        /// </summary>
        private static void OnPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
	        TranslationLabel label = (TranslationLabel)obj;
	        typeof(TranslationLabel).GetProperty(e.Property.Name).SetValue(label, e.NewValue, null);
        }
	}
}
