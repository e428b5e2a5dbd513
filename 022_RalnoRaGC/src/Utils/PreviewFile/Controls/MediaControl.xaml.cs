/*
 * Code-behind for a media control: a play/pause toggle, a stop button, and a reset of me1 when the
 * control becomes hidden.
 */
using System;
using System.Windows;

namespace RalnoRa.GC.Utils.PreviewFile.Controls
{
    /// <summary>
    /// Interaction logic for MediaControl.xaml
    /// </summary>
    public partial class MediaControl
    {
        public MediaControl()
        {
            InitializeComponent();
            this.IsVisibleChanged += MediaControl_IsVisibleChanged;
        }
        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            // The button's content is compared by reference with the PlayButton resource to decide
            // which state the button is showing.
            if (PlayPauseButton.Content == FindResource("PlayButton"))
            {
                PlayPauseButton.Content = FindResource("PauseButton");
                me1.Play();
            }
            else
            {
                PlayPauseButton.Content = FindResource("PlayButton");
                me1.Pause();
            }
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            PlayPauseButton.Content = FindResource("PlayButton");
            me1.Stop();
        }

        private void MediaControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // On hiding, me1 stops and its Source is cleared so the media is let go, and the
            // button goes back to its play state for the next showing.
            if ((e.NewValue is bool) && !(bool)e.NewValue)
            {
                PlayPauseButton.Content = FindResource("PlayButton");
                me1.Stop();
                me1.Source = null;
            }
        }
    }
}
