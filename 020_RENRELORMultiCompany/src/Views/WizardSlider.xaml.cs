/*
 * Hosts the wizard as a modal window that shows one slide at a time and animates from one slide to
 * the next. Navigation is driven by WizardManager: the Next, Previous and Finish buttons and a
 * slide's own request events go through the manager, and the manager calls NextSlide or
 * PreviousSlide once _manager.Slide already holds the incoming slide. Frame1 holds the visible
 * slide and Frame2 holds the incoming one during the storyboard, and AnimationCompleted then moves
 * the new slide into Frame1, moves the slide events over, refreshes the buttons and, after a short
 * delay, clears _isSliding. That flag blocks any further navigation, bar-item selection or wait
 * until the swap has finished. An optional side list of bar items lets the user jump between
 * slides when links are allowed.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using RalnoRa.GC.Utils;
using RalnoRa.Framework;
using RENRELOR.MultiCompany.Views.Wizard;

namespace RENRELOR.MultiCompany.Views
{
    /// <summary>
    /// Interaction logic for WizardSlider.xaml
    /// </summary>
    public partial class WizardSlider : DXWindow
    {
        /// <summary>
        /// Controls whether Cancel, the title-bar close button and Alt+F4 can close the window.
        /// </summary>
        private bool _allowCancel;
        /// <summary>
        /// Set when a transition starts and cleared only in the delayed callback at the end of
        /// AnimationCompleted, and every navigation entry point checks it.
        /// </summary>
        private bool _isSliding;
        private Storyboard _animation;
        private WizardManager _manager;
        /// <summary>
        /// The fixed slide size applied to every incoming slide; it is taken either from
        /// SetSlideWidthAndHeight or from the first slide's actual size.
        /// </summary>
        private double _slideWidth;
        private double _slideHeight;
        private bool _showSequencePath;
        private bool _allowSlideSequenceItemLink;

        public WizardSlider(WizardManager manager, string wizardTitle, bool showNavigation, bool allowCancel, ObservableCollection<WizardBarItem> barItems, bool allowSlideSequenceItemLink)
        {
            _allowCancel = allowCancel;
            _manager = manager;

            // Builds the tool-window styling for this window before InitializeComponent runs.
            DXToolWindowStyle pDefaultStyle = new DXToolWindowStyle();
            pDefaultStyle.SetOwner(true);

            new RalnoRa.GC.Utils.DXToolWindow(this, pDefaultStyle);

            Title = wizardTitle;

            InitializeComponent();

            _animation = Resources["Animation"] as Storyboard;

            // Cancel is hidden here only when navigation is shown, and it is then set again below
            // from the manager's Finish visibility.
            if (!showNavigation)
            {
                NavigationPanel.Visibility = Visibility.Collapsed;
            }
            else if (!_allowCancel)
            {
                ButtonCancel.Visibility = Visibility.Collapsed;
            }

            _showSequencePath = barItems != null && barItems.Count > 0;
            if (_showSequencePath)
            {
                // Stores the link flag both in the field used by BarItemChanged and in the list's
                // Tag.
                SlideSequence.Tag = _allowSlideSequenceItemLink = allowSlideSequenceItemLink;
                SlideSequence.ItemsSource = barItems;
                SelectBarItem(barItems[0]);
            }

            // Only the first slide is subscribed here, and AnimationCompleted unsubscribes it when
            // it leaves Frame1.
            _manager.Slide.RequestPreviousSlide += PreviousSlide;
            _manager.Slide.RequestNextSlide += NextSlide;
            _manager.Slide.RequestFinishWizard += FinishWizard;
            _manager.Slide.RequestNextButtonFocus += SetButtonFocus;

            Frame1.Content = _manager.Slide;

            if (_manager.Slide.ExtraButtons != null && _manager.Slide.ExtraButtons.Count > 0)
            {
                foreach (Button button in _manager.Slide.ExtraButtons)
                {
                    ExtraPanel.Children.Add(button);
                }
            }

            if (NavigationPanel.Visibility == Visibility.Visible)
            {
                ButtonNext.Visibility = _manager.ButtonNextVisibility;
                ButtonFinish.Visibility = _manager.ButtonFinishVisibility;
                // Cancel is shown only when cancelling is allowed and Finish is not visible, so
                // the two buttons are never shown together.
                ButtonCancel.Visibility = _allowCancel && _manager.ButtonFinishVisibility != Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // Looks up the template's icon and close-button parts by name, which only works once
            // the window template exists; that is why this runs here and not in the constructor.
            Image logo = (Image)LayoutHelper.FindElementByName(this, OtherParts.PART_Icon.ToString());
            logo.Visibility = Visibility.Visible;
            logo.Source = new BitmapImage(new Uri("/Images/XD_icon16.png", UriKind.Relative));

            if (!_allowCancel)
            {
                FrameworkElement buttonPanel = LayoutHelper.FindElementByName(this, ButtonParts.PART_CloseButton.ToString());
                ((StackPanel)buttonPanel.GetParent()).Visibility = Visibility.Collapsed;
            }

            WindowScreenPosition.SetOnSizeChangedCenterOwner(this, true);

            FrameworkElement slide = (FrameworkElement)Frame1.Content;
            // With no size set beforehand, the first slide's rendered size becomes the size for
            // every slide; otherwise the first slide is forced to the preset size.
            if (_slideWidth <= 0 || _slideHeight <= 0)
            {
                _slideWidth = slide.ActualWidth;
                _slideHeight = slide.ActualHeight;
            }
            else
            {
                slide.Width = _slideWidth;
                slide.Height = _slideHeight;
            }

            ((IWizardSlide)Frame1.Content).SlideLoaded();
            _manager.SlideLoaded();

            if (_showSequencePath == true)
            {
                // Caps the side list at the slide height plus the taller of the two button panels
                // plus 10, so with a height of 400, navigation at 40 and extra buttons at 30 it is
                // 450.
                SlideSequence.MaxHeight = _slideHeight + ((NavigationPanel.ActualHeight >= ExtraPanel.ActualHeight ? NavigationPanel.ActualHeight : ExtraPanel.ActualHeight)) + 10;
                SlideSequencePanel.Visibility = Visibility.Visible;
            }

            _manager.WizardStarted();
        }

        /// <summary>
        /// This only affects the first slide if it is called before OnSourceInitialized; later
        /// calls change the size used for the next transitions.
        /// </summary>
        public void SetSlideWidthAndHeight(int width, int height)
        {
            _slideWidth = width;
            _slideHeight = height;
        }

        public bool PreviousSlide()
        {
            // Refuses to start while a transition is running or when the current slide is not a
            // WPF element that can be sized and animated.
            if (_isSliding || _manager.Slide == null || _manager.Slide is not FrameworkElement)
            {
                return false;
            }

            _isSliding = true;

            // _manager.Slide is already the incoming slide here: it goes into Frame2 and becomes
            // Frame1's content once the animation completes.
            IWizardSlide item = _manager.Slide;
            ((FrameworkElement)item).Width = _slideWidth;
            ((FrameworkElement)item).Height = _slideHeight;

            item.RequestPreviousSlide += PreviousSlide;
            item.RequestNextSlide += NextSlide;
            item.RequestFinishWizard += FinishWizard;
            item.RequestNextButtonFocus += SetButtonFocus;

            ((DoubleAnimationUsingKeyFrames)_animation.Children[0]).KeyFrames[0].Value = _slideWidth;
            ((DoubleAnimationUsingKeyFrames)_animation.Children[1]).KeyFrames[0].Value = -_slideWidth;

            // Unsubscribed again in AnimationCompleted, so each transition adds only one handler.
            _animation.Completed += AnimationCompleted;
            _animation.Begin();

            Frame2.Content = item;
            Frame2.Visibility = Visibility.Visible;

            return true;
        }

        public bool NextSlide()
        {
            if (_isSliding || _manager.Slide == null || _manager.Slide is not FrameworkElement)
            {
                return false;
            }

            _isSliding = true;

            IWizardSlide item = _manager.Slide;
            ((FrameworkElement)item).Width = _slideWidth;
            ((FrameworkElement)item).Height = _slideHeight;

            item.RequestPreviousSlide += PreviousSlide;
            item.RequestNextSlide += NextSlide;
            item.RequestFinishWizard += FinishWizard;
            item.RequestNextButtonFocus += SetButtonFocus;

            ((DoubleAnimationUsingKeyFrames)_animation.Children[0]).KeyFrames[0].Value = -_slideWidth;
            ((DoubleAnimationUsingKeyFrames)_animation.Children[1]).KeyFrames[0].Value = _slideWidth;

            _animation.Completed += AnimationCompleted;

            // Begins the forward animation about 50 ms later; the Elapsed handler is raised off
            // the UI thread, so the animation and the frame change go through Dispatcher.Invoke.
            System.Timers.Timer timerDelay = new(50) { Enabled = true, AutoReset = false };

            timerDelay.Elapsed += delegate (object sender, ElapsedEventArgs e)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    _animation.Begin();

                    Frame2.Content = item;
                    Frame2.Visibility = Visibility.Visible;
                }));
            };

            return true;
        }

        /// <summary>
        /// Enables the bar item as well as selecting it, so steps already reached stay enabled in
        /// the list.
        /// </summary>
        public void SelectBarItem(WizardBarItem barItem)
        {
            barItem.IsEnabled = true;
            SlideSequence.SelectedItem = barItem;
        }

        public void WaitForSliding()
        {
            // Polls every 100 ms, and the flag clears only when the UI dispatcher runs the delayed
            // callback queued by AnimationCompleted.
            while (_isSliding)
            {
                Thread.Sleep(100);
            }
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // While Alt is held WPF reports Key.System and puts the real key in SystemKey, so both
            // are checked; the key is always consumed, and the window closes only when cancelling
            // is allowed and the manager agrees.
            if (Keyboard.Modifiers == ModifierKeys.Alt && (e.Key == Key.F4 || e.SystemKey == Key.F4))
            {
                e.Handled = true;

                if (_allowCancel && _manager.OnClose(false))
                {
                    DialogResult = false;
                    Close();
                }
            }
            else
            {
                base.OnPreviewKeyDown(e);
            }
        }

        private void AnimationCompleted(object sender, EventArgs e)
        {
            // Stops the storyboard and removes this handler so the next transition starts clean.
            _animation.Stop();
            _animation.Completed -= AnimationCompleted;

            // The slide leaving Frame1 stops raising navigation events here; the incoming slide
            // was subscribed when its transition began.
            IWizardSlide slideOld = (IWizardSlide)Frame1.Content;
            slideOld.RequestPreviousSlide -= PreviousSlide;
            slideOld.RequestNextSlide -= NextSlide;
            slideOld.RequestFinishWizard -= FinishWizard;
            slideOld.RequestNextButtonFocus -= SetButtonFocus;

            IWizardSlide slideNew = (IWizardSlide)Frame2.Content;
            Frame2.Content = null;

            Frame1.Content = slideNew;
            Frame2.Visibility = Visibility.Hidden;

            if (NavigationPanel.Visibility == Visibility.Visible)
            {
                ButtonPrevious.Visibility = _manager.ButtonPreviousVisibility;
                ButtonNext.Visibility = _manager.ButtonNextVisibility;
                ButtonFinish.Visibility = _manager.ButtonFinishVisibility;

                if (_allowCancel && ButtonFinish.Visibility != Visibility.Visible)
                {
                    ButtonCancel.Visibility = Visibility.Visible;
                }
                else
                {
                    ButtonCancel.Visibility = Visibility.Collapsed;
                }

                if (string.IsNullOrEmpty(slideNew.NextButtonText) == false)
                {
                    ButtonNext.Content = slideNew.NextButtonText;
                    // NaN lets the button size itself to custom text, while the default "Seguinte"
                    // text restores the fixed width of 80.
                    ButtonNext.Width = double.NaN;
                }
                else if (ButtonNext.Content.ToString() != "Seguinte")
                {
                    ButtonNext.Content = "Seguinte";
                    ButtonNext.Width = 80;
                }
            }

            if (ExtraPanel.Children.Count > 0)
            {
                ExtraPanel.Children.Clear();
            }

            if (slideNew.ExtraButtons != null && slideNew.ExtraButtons.Count > 0)
            {
                foreach (Button button in slideNew.ExtraButtons)
                {
                    ExtraPanel.Children.Add(button);
                }
            }

            ExtraPanel.HorizontalAlignment = HorizontalAlignment.Left;
            ExtraPanel.Visibility = Visibility.Visible;

            // Load and unload notifications and clearing _isSliding are delayed by about 50 ms and
            // run on the UI thread, so no new navigation can begin before they run.
            System.Timers.Timer timerDelay = new(50) { Enabled = true, AutoReset = false };

            timerDelay.Elapsed += delegate (object sender1, ElapsedEventArgs e1)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    slideOld.SlideUnLoaded();
                    slideNew.SlideLoaded();
                    _manager.SlideLoaded();
                    _isSliding = false;
                }));
            };
        }

        private void PreviousSlide(object sender, EventArgs e)
        {
            // Ignored during a transition, and the current slide can veto leaving it.
            if (_isSliding == false && _manager.Slide.CanNavigatePreviousSlide())
            {
                _manager.RequestPreviousSlide();
            }
        }

        private void NextSlide(object sender, EventArgs e)
        {
            if (_isSliding == false && _manager.Slide.CanNavigateNextSlide())
            {
                _manager.RequestNextSlide();
            }
        }

        private void BarItemChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes made while sliding, including SelectBarItem calls, are ignored and
            // left as they are.
            if (_isSliding)
            {
                return;
            }

            e.Handled = true;

            if (_showSequencePath && sender is ListBox)
            {
                ListBox list = (ListBox)sender;

                bool validSelect = false;

                if (list.SelectedItem != null && list.SelectedItem is WizardBarItem)
                {
                    WizardBarItem barItem = (WizardBarItem)list.SelectedItem;

                    // Clicking the current slide's own item is always accepted.
                    if (barItem.KeyId == _manager.Slide.KeyId)
                    {
                        validSelect = true;
                    }
                    else if (_allowSlideSequenceItemLink == true && string.IsNullOrEmpty(_manager.Slide.KeyId) == false)
                    {
                        // Jumps are possible only when item links are enabled and the current
                        // slide has a key, and the target slide is found by matching its key.
                        IWizardSlide itemBarSlide = _manager.SlidesList.FirstOrDefault(x => x.KeyId == barItem.KeyId);

                        if (itemBarSlide != null)
                        {
                            IWizardSlide itemSlideShow = _manager.Slide;

                            // A target earlier in the list goes back, subject to the current slide
                            // allowing it, and any other target goes forward using its index in
                            // ObjectsList.
                            if (_manager.SlidesList.IndexOf(itemBarSlide) < _manager.SlidesList.IndexOf(itemSlideShow))
                            {
                                if (_manager.Slide.CanNavigatePreviousSlide())
                                {
                                    _manager.BarItemRequestPreviousSlide(_manager.SlidesList.IndexOf(itemBarSlide));
                                }
                            }
                            else
                            {
                                if (_manager.Slide.CanNavigateNextSlide())
                                {
                                    _manager.BarItemRequestNextSlide(_manager.ObjectsList.FindIndex(x => x.KeyId == barItem.KeyId));
                                }
                            }

                            // The click counts as valid only if the manager really switched to
                            // another slide.
                            validSelect = itemSlideShow != _manager.Slide;
                        }
                    }

                    if (validSelect == false)
                    {
                        // A refused or blocked jump restores the item that was selected before.
                        list.SelectedItem = e.RemovedItems[0];
                    }
                }

                if (validSelect)
                {
                    list.ScrollIntoView(list.SelectedItem);
                }
            }
        }

        private void FinishWizard(object sender, EventArgs e)
        {
            // DialogResult is set only after the close check passes, since setting it closes a modal window.
            if (_manager.OnWizarFinish())
            {
                if (_manager.OnClose(false))
                {
                    DialogResult = true;
                    Close();
                }
            }
        }

        private void CancelWizard(object sender, EventArgs e)
        {
            // The true argument tells the manager that the close comes from Cancel, while the
            // other close paths pass false.
            if (_manager.OnClose(true))
            {
                DialogResult = false;
                Close();
            }
        }

        private void SetButtonFocus(object sender, EventArgs e)
        {
            // Focus goes to Next when it is visible and enabled, and otherwise to Finish under the
            // same conditions.
            if (NavigationPanel.Visibility == Visibility.Visible)
            {
                if (ButtonNext.Visibility == Visibility.Visible && ButtonNext.IsEnabled)
                {
                    ButtonNext.Focus();
                }
                else if (ButtonFinish.Visibility == Visibility.Visible && ButtonFinish.IsEnabled)
                {
                    ButtonFinish.Focus();
                }
            }
        }

        protected override void OnClose()
        {
            // Every other close request, such as the title-bar button, also needs the manager's
            // approval before the base close runs.
            if (_manager.OnClose(false))
            {
                base.OnClose();
            }
        }
    }
}
