/*
 * Hosts a wizard in a DevExpress tool window and animates the change between slides owned by a
 * WizardManager. Frame1 holds the current slide and Frame2 the incoming one. PreviousSlide or
 * NextSlide subscribes to the new slide's request events, sets the storyboard offsets and starts
 * it. AnimationCompleted then swaps the frames, unsubscribes the old slide, refreshes the
 * navigation and extra buttons, and finally notifies both slides and the manager. The _isSliding
 * flag is set when a transition starts and cleared only at the end of that sequence; meanwhile it
 * blocks slide navigation requests, bar clicks and a second transition.
 */
#region

using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using RalnoRa.GC.Utils;
using RalnoRa.UI.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

#endregion

namespace RalnoRa.GC.Views.Wizard
{
    public partial class WizardSlider
    {
        /// <summary>
        /// When false, the cancel button and the window's close button are hidden and Alt+F4 does
        /// nothing.
        /// </summary>
        private readonly bool _allowCancel;
        /// <summary>
        /// True from the start of a transition until the deferred callback at the end of
        /// AnimationCompleted runs; WaitForSliding polls it.
        /// </summary>
        private bool _isSliding;
        /// <summary>
        /// Storyboard taken from the window resources and reused for both directions. Its first two
        /// children must be DoubleAnimationUsingKeyFrames, because the first key frame of each
        /// receives the slide offset.
        /// </summary>
        private readonly Storyboard _animation;
        private readonly WizardManager _manager;

        /// <summary>
        /// Size applied to each incoming slide. It stays zero until SetSlideWidthAndHeight is
        /// called or OnSourceInitialized copies the first slide's actual size.
        /// </summary>
        private double _slideWidth;
        private double _slideHeight;

        private readonly bool _showSequencePath;
        /// <summary>
        /// Assigned only when bar items exist, so without a sequence path a bar click can never
        /// trigger navigation.
        /// </summary>
        private bool _allowSlideSequenceItemLink;

        #region Constructor

        /// <summary>
        /// InitializeComponent must run before any named element is touched. The button block at
        /// the end reads NavigationPanel.Visibility, so it depends on the navigation setting
        /// applied earlier.
        /// </summary>
        public WizardSlider(WizardManager manager, string wizardTitle, bool showNavigation, bool allowCancel,
            System.Collections.ObjectModel.ObservableCollection<WizardBarItem> barItems, bool allowSlideSequenceItemLink)
        {
            //Variables
            _allowCancel = allowCancel;
            _manager = manager;

            //Set dialog
            DXToolWindowStyle style = new DXToolWindowStyle();
            style.SetOwner(true);
            new DXToolWindow(this, style);

            //Caption
            Title = wizardTitle;

            //Initialize visual components
            InitializeComponent();

            //Find animation
            _animation = Resources["Animation"] as Storyboard;

            //Dialog sizing and navigation
            if (!showNavigation)
            {
                //Hide navigation panel
                NavigationPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                //Show/Hide cancel button (only if navigation is visible)
                if (!_allowCancel) ButtonCancel.Visibility = Visibility.Collapsed;
            }

            //Show slide path
            _showSequencePath = barItems != null && barItems.Count > 0;

            //Set items
            if (_showSequencePath)
            {
                // The flag is stored both in the field read by BarItemChanged and in the list's
                // Tag.
                SlideSequence.Tag = _allowSlideSequenceItemLink = allowSlideSequenceItemLink;
                SlideSequence.ItemsSource = barItems;
                // Enables and selects the first item, so the path starts on the first step.
                SelectBarItem(barItems[0]);
            }

            //Register slide events
            _manager.Slide.RequestPreviousSlide += PreviousSlide;
            // Only the first slide is subscribed here. Later slides are subscribed in
            // PreviousSlide or NextSlide and unsubscribed in AnimationCompleted once they leave
            // Frame1.
            _manager.Slide.RequestNextSlide += NextSlide;
            _manager.Slide.RequestFinishWizard += FinishWizard;
            _manager.Slide.RequestNextButtonFocus += SetButtonFocus;

            //Set first page
            Frame1.Content = _manager.Slide;

            //Create user extra button if exists
            if (_manager.Slide.ExtraButtons != null && _manager.Slide.ExtraButtons.Count > 0)
            {
                // Extra buttons of the first slide go into ExtraPanel; AnimationCompleted replaces
                // them for each new slide.
                foreach (var button in _manager.Slide.ExtraButtons)
                {
                    ExtraPanel.Children.Add(button);
                }
            }

            //Set buttons visibilities if exists
            if (NavigationPanel.Visibility == Visibility.Visible)
            {
                // ButtonPrevious is not set here, so it keeps its XAML visibility on the first
                // slide.
                ButtonNext.Visibility = _manager.ButtonNextVisibility;
                ButtonFinish.Visibility = _manager.ButtonFinishVisibility;
                // Cancel and Finish are never shown together; when Finish is visible, or cancel is
                // not allowed, Cancel is collapsed.
                ButtonCancel.Visibility = _allowCancel && _manager.ButtonFinishVisibility != Visibility.Visible
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        #endregion

        #region Overrides

        protected override void OnSourceInitialized(EventArgs e)
        {
            //Default
            base.OnSourceInitialized(e);

            //Icon
            var icon = (Image)LayoutHelper.FindElementByName(this, OtherParts.PART_WindowIcon.ToString());
            // The icon part is looked up by name in the DevExpress window template and cast
            // straight to Image.
            icon.Visibility = Visibility.Visible;
            icon.Source = new BitmapImage(new Uri("/Images/XD_icon16.png", UriKind.Relative));

            //Hide close button
            if (!_allowCancel)
                ((StackPanel)LayoutHelper.FindElementByName(this, ButtonParts.PART_CloseButton.ToString()).GetParent()).Visibility =
                    Visibility.Collapsed;

            //Resize dialog
            WindowScreenPosition.SetOnSizeChangedCenterOwner(this, true);

            //Frame::Width and ::Height
            var slide = (FrameworkElement)Frame1.Content;

            // With no stored size, the first slide's actual size becomes the size for all slides.
            // After SetSlideWidthAndHeight(600, 400), the slide is forced to 600 by 400 instead.
            if (_slideWidth <= 0d || _slideHeight <= 0d)
            {
                _slideWidth = slide.ActualWidth;
                _slideHeight = slide.ActualHeight;
            }
            else
            {
                slide.Width = _slideWidth;
                slide.Height = _slideHeight;
            }

            //Notify slides and manager started
            ((IWizardSlide)Frame1.Content).SlideLoaded();
            // The slide is notified first, then the manager; WizardStarted comes last, after the
            // sequence path is sized and shown.
            _manager.SlideLoaded();

            if (_showSequencePath)
            {
                // The path list may grow as tall as the slide plus the taller of the two button
                // panels plus 10. Example: a slide 400 high with panels 40 and 30 high gives a
                // MaxHeight of 450.
                SlideSequence.MaxHeight = _slideHeight +
                                          (NavigationPanel.ActualHeight >= ExtraPanel.ActualHeight
                                              ? NavigationPanel.ActualHeight
                                              : ExtraPanel.ActualHeight) + 10;
                SlideSequencePanel.Visibility = Visibility.Visible;
            }

            //Notify
            _manager.WizardStarted();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // While Alt is held, WPF reports F4 as a system key, so both Key and SystemKey are
            // checked. The key press is always swallowed, and the window closes with a false
            // result only when cancelling is allowed and OnClose(false) agrees.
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

        protected override void OnClose()
        {
            // The base close runs only when the manager's OnClose(false) returns true; otherwise
            // the close request is dropped.
            if (_manager.OnClose(false)) base.OnClose();
        }

        #endregion

        #region Public logic

        /// <summary>
        /// Takes effect for the first slide only if called before OnSourceInitialized; every slide
        /// shown later is sized from these values.
        /// </summary>
        public void SetSlideWidthAndHeight(int width, int height)
        {
            _slideWidth = width;
            _slideHeight = height;
        }

        /// <summary>
        /// Starts a backward transition to whatever the manager's Slide is now. It returns false
        /// and does nothing while a transition is running or when that slide is not a
        /// FrameworkElement.
        /// </summary>
        public bool PreviousSlide()
        {
            if (!_isSliding && _manager.Slide != null && _manager.Slide is FrameworkElement element)
            {
                _isSliding = true;
                var slide = _manager.Slide;

                //Frame::Width and ::Height
                element.Width = _slideWidth;
                element.Height = _slideHeight;

                //Register slide events
                slide.RequestPreviousSlide += PreviousSlide;
                slide.RequestNextSlide += NextSlide;
                slide.RequestFinishWizard += FinishWizard;
                slide.RequestNextButtonFocus += SetButtonFocus;

                //Set animation offsets
                ((DoubleAnimationUsingKeyFrames)_animation.Children[0]).KeyFrames[0]
                    .Value = _slideWidth;
                ((DoubleAnimationUsingKeyFrames)_animation.Children[1]).KeyFrames[0]
                    .Value = -_slideWidth;

                //Animation end event
                _animation.Completed += AnimationCompleted;

                //Set content and animate
                _animation.Begin();
                // The storyboard is started before Frame2 receives the slide. For a width of 600,
                // backward sets the first key frame to 600 and the second to -600, the mirror of
                // NextSlide.
                Frame2.Content = slide;
                Frame2.Visibility = Visibility.Visible;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works like PreviousSlide with the offsets mirrored (a width of 600 gives -600 and 600).
        /// Starting the animation and filling Frame2 are delayed by 50 ms.
        /// </summary>
        public bool NextSlide()
        {
            if (!_isSliding && _manager.Slide != null && _manager.Slide is FrameworkElement element)
            {
                _isSliding = true;
                var slide = _manager.Slide;

                //Frame::Width and ::Height
                element.Width = _slideWidth;
                element.Height = _slideHeight;

                //Register slide events
                slide.RequestPreviousSlide += PreviousSlide;
                slide.RequestNextSlide += NextSlide;
                slide.RequestFinishWizard += FinishWizard;
                slide.RequestNextButtonFocus += SetButtonFocus;

                //Set animation offsets
                ((DoubleAnimationUsingKeyFrames)_animation.Children[0]).KeyFrames[0]
                    .Value = -_slideWidth;
                ((DoubleAnimationUsingKeyFrames)_animation.Children[1]).KeyFrames[0]
                    .Value = _slideWidth;

                //Animation end event
                _animation.Completed += AnimationCompleted;

                //Set content and animate using timeout
                var t = new Timer(50) { Enabled = true, AutoReset = false };
                // System.Timers.Timer raises Elapsed on a thread-pool thread, so the UI work is
                // marshalled with Dispatcher.Invoke; with AutoReset false it fires once. The
                // method returns true before the animation has begun.
                t.Elapsed += delegate
                {
                    Dispatcher.Invoke(() =>
                    {
                        _animation.Begin();
                        Frame2.Content = slide;
                        Frame2.Visibility = Visibility.Visible;
                    });
                };
                return true;
            }

            return false;
        }

        public void SelectBarItem(WizardBarItem barItem)
        {
            // The item is enabled before it is selected.
            barItem.IsEnabled = true;
            SlideSequence.SelectedItem = barItem;
        }

        /// <summary>
        /// Blocks the calling thread, polling every 100 ms. The flag is cleared only inside a
        /// Dispatcher.Invoke callback, so the loop ends only after the dispatcher thread has run
        /// that callback.
        /// </summary>
        public void WaitForSliding()
        {
            while (_isSliding)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        #endregion
        
        #region Events
        /// <summary>
        /// The handler removes itself, so it runs once per transition and turns Frame2's slide into
        /// the current slide in Frame1.
        /// </summary>
        private void AnimationCompleted(object sender, EventArgs e)
        {
            //Stop
            _animation.Stop();

            //Set values
            _animation.Completed -= AnimationCompleted;

            //Unregister slide events
            var slideOld = (IWizardSlide)Frame1.Content;
            // Frame1 still holds the outgoing slide here, so its request events are detached
            // before the frames swap.
            slideOld.RequestPreviousSlide -= PreviousSlide;
            slideOld.RequestNextSlide -= NextSlide;
            slideOld.RequestFinishWizard -= FinishWizard;
            slideOld.RequestNextButtonFocus -= SetButtonFocus;

            var slideNew = (IWizardSlide)Frame2.Content;

            //Change pages
            Frame2.Content = null;
            Frame1.Content = slideNew;
            // Hidden rather than Collapsed keeps Frame2's layout space.
            Frame2.Visibility = Visibility.Hidden;

            //Set buttons visibilities if exists
            if (NavigationPanel.Visibility == Visibility.Visible)
            {
                ButtonPrevious.Visibility = _manager.ButtonPreviousVisibility;
                ButtonNext.Visibility = _manager.ButtonNextVisibility;
                ButtonFinish.Visibility = _manager.ButtonFinishVisibility;
                if (_allowCancel && ButtonFinish.Visibility != Visibility.Visible)
                    ButtonCancel.Visibility = Visibility.Visible;
                else
                    ButtonCancel.Visibility = Visibility.Collapsed;

                // A slide-specific Next caption gets automatic width (NaN). Without one, the
                // translated default caption and a fixed width of 80 are restored, but only when
                // the current caption differs from it.
                if (!string.IsNullOrEmpty(slideNew.NextButtonText))
                {
                    ButtonNext.Content = slideNew.NextButtonText;
                    ButtonNext.Width = double.NaN;
                }
                else if (ButtonNext.Content.ToString() != Language.Translate(40863))
                {
                    ButtonNext.Content = Language.Translate(40863);
                    ButtonNext.Width = 80;
                }
            }

            // Extra buttons are replaced on every transition, even when the navigation panel is
            // hidden.
            if (ExtraPanel.Children.Count > 0) ExtraPanel.Children.Clear();
            if (slideNew.ExtraButtons != null && slideNew.ExtraButtons.Count > 0)
            {
                foreach (var button in slideNew.ExtraButtons)
                {
                    ExtraPanel.Children.Add(button);
                }
            }

            ExtraPanel.HorizontalAlignment = HorizontalAlignment.Left;
            ExtraPanel.Visibility = Visibility.Visible;

            //Notify slides using timeout
            var t = new Timer(50) { Enabled = true, AutoReset = false };
            t.Elapsed += delegate
            {
                Dispatcher.Invoke(() =>
                {
                    // Notifications run 50 ms later on the UI thread: the old slide is unloaded,
                    // then the new slide is loaded, then the manager is told. _isSliding is
                    // cleared last, so no navigation can start from inside these callbacks.
                    slideOld.SlideUnLoaded();
                    slideNew.SlideLoaded();
                    _manager.SlideLoaded();
                    _isSliding = false;
                });
            };
        }

        /// <summary>
        /// Runs when the current slide asks to go back; the manager is asked to move only if the
        /// slide allows leaving backward.
        /// </summary>
        private void PreviousSlide(object sender, EventArgs e)
        {
            if (!_isSliding && _manager.Slide.CanNavigatePreviousSlide()) _manager.RequestPreviousSlide();
        }

        private void NextSlide(object sender, EventArgs e)
        {
            if (!_isSliding && _manager.Slide.CanNavigateNextSlide()) _manager.RequestNextSlide();
        }

        /// <summary>
        /// Handles a click on the sequence path. It navigates to the clicked step when links are
        /// allowed, and otherwise puts the previous selection back.
        /// </summary>
        private void BarItemChanged(object sender, SelectionChangedEventArgs e)
        {
            // During a transition the event is left unhandled and the selection is not reverted.
            if (_isSliding) return;

            //Set handled
            e.Handled = true;

            //Cancel clicked event
            if (!_showSequencePath || !(sender is ListBox listBox)) return;

            //Clicked
            var clicked = false;

            if (listBox.SelectedItem != null && listBox.SelectedItem is WizardBarItem barItem)
            {
                // Clicking the current step counts as a click but does not navigate.
                if (barItem.KeyId == _manager.Slide.KeyId)
                {
                    clicked = true;
                }
                else if (_allowSlideSequenceItemLink && !string.IsNullOrEmpty(_manager.Slide.KeyId))
                {
                    // A target at or after the current slide's position goes forward and an
                    // earlier one goes backward. For example, with the current slide at index 2, a
                    // target at 4 goes forward and one at 1 goes backward. A KeyId with no
                    // matching slide leaves clicked false.
                    var barSlide = _manager.SlidesList.FirstOrDefault(x => x.KeyId == barItem.KeyId);
                    if (barSlide != null)
                    {
                        var currentSlide = _manager.Slide;
                        if (_manager.SlidesList.IndexOf(barSlide) >= _manager.SlidesList.IndexOf(currentSlide))
                        {
                            // The forward request passes the target's index in ObjectsList, while
                            // the backward request passes its index in SlidesList.
                            if (_manager.Slide.CanNavigateNextSlide()) _manager.BarItemRequestNextSlide(_manager.ObjectsList
                                .FindIndex(
                                    x =>
                                        x.KeyId == barItem.KeyId));
                        }
                        else
                        {
                            if (_manager.Slide.CanNavigatePreviousSlide())
                                _manager.BarItemRequestPreviousSlide(_manager.SlidesList.IndexOf(barSlide));
                        }

                        // This counts as a click only if the manager replaced Slide during the
                        // request; a refused move leaves Slide unchanged.
                        clicked = currentSlide != _manager.Slide;
                    }
                }

                // A refused or disallowed move selects the item that was just deselected again.
                if (!clicked)
                    listBox.SelectedItem = e.RemovedItems[0];
            }

            if (clicked) listBox.ScrollIntoView(listBox.SelectedItem);
        }

        private void FinishWizard(object sender, EventArgs e)
        {
            // The window closes with a true result only if both the finish check and
            // OnClose(false) succeed; either refusal keeps it open.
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
            // Cancel passes true to OnClose, where the other close paths pass false.
            if (_manager.OnClose(true))
            {
                DialogResult = false;
                Close();
            }
        }

        private void SetButtonFocus(object sender, EventArgs e)
        {
            if (NavigationPanel.Visibility == Visibility.Visible)
            {
                // Focus goes to Next if it is visible and enabled, otherwise to Finish under the
                // same condition, and to neither when both fail.
                if (ButtonNext.Visibility == Visibility.Visible && ButtonNext.IsEnabled)
                    ButtonNext.Focus();
                else if (ButtonFinish.Visibility == Visibility.Visible && ButtonFinish.IsEnabled)
                    ButtonFinish.Focus();
            }
        }

        #endregion
    }
}
