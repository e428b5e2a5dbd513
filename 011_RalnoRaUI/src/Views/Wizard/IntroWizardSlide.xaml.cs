/*
 * Shows a caption and a message as a wizard page with no input of its own. Navigation is always
 * allowed, Result is null, and no custom Next text or extra buttons are offered. When the host
 * calls SlideLoaded, the slide raises RequestNextButtonFocus so that the host can move focus to
 * its Next button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Views.Wizard
{
    public partial class IntroWizardSlide : UserControl, IWizardSlide
    {
        public IntroWizardSlide(string keyId, string caption, string message, Thickness messageMargin)
        {
            // KeyId is set before InitializeComponent, so it is already available while the XAML
            // content loads.
            KeyId = keyId;
            InitializeComponent();

            // A null or empty caption collapses its text block, so it takes no layout space rather
            // than leaving a blank line.
            if (string.IsNullOrEmpty(caption))
                TextBlock_Caption.Visibility = Visibility.Collapsed;
            else
            {
                // The size is added to whatever the XAML sets: a base of 12 becomes 25.
                TextBlock_Caption.FontSize += 13;
                TextBlock_Caption.Text = caption;
            }

            if (string.IsNullOrEmpty(message))
                TextBlock_Message.Visibility = Visibility.Collapsed;
            else
            {
                // The margin is only applied when there is a message to show.
                TextBlock_Message.Margin = messageMargin;
                TextBlock_Message.FontSize += 5;
                TextBlock_Message.Text = message;
            }

        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event System.EventHandler RequestFinishWizard;

        public event System.EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText
        {
            get { return null; }
        }

        public object Result
        {
            get
            {
                return null;
            }
        }


        public List<Button> ExtraButtons
        {
            get { return null; }
        }

        public void SlideLoaded()
        {
            // The null check skips the raise when no host has subscribed.
            if (RequestNextButtonFocus != null)
                RequestNextButtonFocus(this, null);
        }

        public void SlideUnLoaded()
        {

        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public bool CanNavigateNextSlide()
        {
            return true;
        }

        public void SetExtraPanelContent(System.Windows.FrameworkElement element)
        {
            // The content is only assigned when a different element is passed, so passing the
            // current element again does not reassign it.
            if (ExtraPanel.Content != element)
                ExtraPanel.Content = element;
        }
    }
}
