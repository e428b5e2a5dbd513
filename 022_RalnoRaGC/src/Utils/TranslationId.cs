/*
 * Declares an attached int TranslationId with a default of 0. Setting it to a different value on
 * any element disables that element through the change callback.
 */
using System.Windows;

namespace RalnoRa.GC.Utils
{
    public class TranslationId : FrameworkElement
    {
        public static readonly DependencyProperty TranslationIdProperty =
            DependencyProperty.RegisterAttached
             ("TranslationId"
            , typeof(int)
            , typeof(TranslationId)
            , new PropertyMetadata(0, TranslationIdChanged));

        public static int GetTranslationId(DependencyObject obj)
        {
            return (int)obj.GetValue(TranslationIdProperty);
        }

        public static void SetTranslationId(DependencyObject obj, int value)
        {
            obj.SetValue(TranslationIdProperty, value);
        }

        /// <summary>
        /// The cast requires d to be a UIElement. The new value itself is not used.
        /// </summary>
        private static void TranslationIdChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UIElement)d).IsEnabled = false;
        }
    }
}
