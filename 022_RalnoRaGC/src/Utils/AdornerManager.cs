/*
 * Runs an editing mode in which badge adorners are drawn over chosen elements of a container while
 * the rest of the view is locked. A subclass picks the elements in SetupAdorners through
 * AddElement and reacts to clicks in AdornerClick. Show then puts a background presenter on the
 * parent container's adorner layer, disables the docked or layout panels, and attaches each badge.
 * Close undoes this: it saves if asked, strips the badges, re-enables the view, clears all state
 * and raises OnCloseTabManager. Any visibility change of the container closes the mode without
 * saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.LayoutControl;
using DevExpress.Xpf.Ribbon;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils.Adorners;
using RalnoRa.UI;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// Holds one session at a time. Close replaces the element map and nulls the parent container
    /// fields, so a later Show depends on the constructor's choice being redone by OnShow or
    /// SetParentContainer.
    /// </summary>
    public abstract class AdornerManager
    {
        /// <summary>
        /// Raised last in Close, with null event args, after the view is unlocked and all state
        /// cleared.
        /// </summary>
        public event EventHandler OnCloseTabManager;

        /// <summary>
        /// Maps each adorned element to its single badge. Dictionary.Add throws on a duplicate
        /// element, so callers of AddElement must avoid repeats.
        /// </summary>
        private Dictionary<UIElement, CircleAdorner> _elements = new Dictionary<UIElement, CircleAdorner>();
        /// <summary>
        /// When true, locking wraps a panel's plain content in a ScrollViewer instead of a
        /// ContentControl.
        /// </summary>
        private bool _withScrollViewerInPanels;

        protected UIElement Container { get { return _container; } }
        /// <summary>
        /// Builds a new snapshot list on every access. After Close it is empty because Clean
        /// replaces the map.
        /// </summary>
        protected List<CircleAdorner> Adorners { get { return _elements.Values.ToList(); } }

        abstract public AdornerBackground.Settings AdornerBackgroundSettings { get; }

        private UIElement _container;
        /// <summary>
        /// Element whose adorner layer hosts the background presenter. It is chosen by the
        /// constructor, SetParentContainer or the ribbon and window lookups, and nulled by Clean.
        /// </summary>
        private UIElement _parentContainer;
        /// <summary>
        /// Layer found for _parentContainer during Show. It stays null when that element has no
        /// adorner layer, and then the background is never added.
        /// </summary>
        private AdornerLayer _parentContainerLayer;
        private AdornerContentPresenter _parentContainerAdorner;


        /// <summary>
        /// A null parentContainer resolves the parent from the container's window at construction
        /// time. If the container is not yet in a window, this falls back to the main window's
        /// MainMenu.
        /// </summary>
        public AdornerManager(UIElement parentContainer, UIElement container)
        {
            _container = container;

            if (parentContainer == null)
            {
                SetWindowAsParentContainer();
            }
            else
            {
                _parentContainer = parentContainer;
            }
        }

        /// <summary>
        /// OnShow runs first so a subclass can set the parent container and the scroll viewer flag
        /// before SetupBackground and LockOrUnLockView read them. SetupAdorners must fill the map
        /// before the loop attaches badges.
        /// </summary>
        public void Show()
        {
            this.OnShow();
            this.SetupAdorners();
            this.SetupBackground();
            this.LockOrUnLockView(true);
            foreach (UIElement element in _elements.Keys)
            {
                this.AddAdorner(element);
                element.IsVisibleChanged += this.ElementVisibilityChanged;
            }
            _container.IsVisibleChanged += Container_IsVisibleChanged;
        }

        public void Close(bool saveSetting)
        {
             // Unhooked before anything else, so visibility changes caused by the following steps
             // do not call Close again.
             _container.IsVisibleChanged -= Container_IsVisibleChanged;

            // Saving comes before badges are removed and before OnClose, so SaveSetting still sees
            // the session's state.
            if (saveSetting)
            {
                this.SaveSetting();
            }

            foreach (UIElement element in _elements.Keys)
            {
                element.IsVisibleChanged -= this.ElementVisibilityChanged;
                this.RemoveAdorners(element);
            }
            this.LockOrUnLockView(false);
            // Drops the element map, removes everything from the parent container's layer and
            // disposes the background.
            this.Clean();
            this.OnClose();
            if (this.OnCloseTabManager != null)
            {
                this.OnCloseTabManager(this, null);
            }
        }

        /// <summary>
        /// Only delegates to the subclass; nothing is saved, closed or re-attached here.
        /// </summary>
        public void Reset()
        {
            this.ResetAdorners();
        }

        protected virtual void OnShow()
        {
        }
        protected virtual void OnClose()
        {
        }

        /// <summary>
        /// Subclasses register elements here with AddElement. Show calls it after OnShow and before
        /// any badge is attached.
        /// </summary>
        protected virtual void SetupAdorners() { }

        protected virtual void ResetAdorners() { }

        /// <summary>
        /// Called by Close only when asked to save, before any badge is removed.
        /// </summary>
        abstract protected void SaveSetting();


        /// <summary>
        /// Receives the badge that got a mouse-down; the base does nothing.
        /// </summary>
        protected virtual void AdornerClick(CircleAdorner circleAdorner) { }



        /// <summary>
        /// The click handler is hooked before storing, so every registered badge forwards
        /// mouse-downs to AdornerClick. The badge reaches a layer only in Show or on a visibility
        /// change.
        /// </summary>
        protected void AddElement(UIElement element, CircleAdorner adorner)
        {
            adorner.MouseDown += MouseDown;
            _elements.Add(element, adorner);
        }

        protected void SetScrollViewerInPanels(bool withScrollViewerInPanels)
        {
            _withScrollViewerInPanels = withScrollViewerInPanels;
        }

        /// <summary>
        /// A non-null element is used as it is. With null, inRibbon chooses the ribbon lookup,
        /// which itself falls back to the window, or the window lookup directly.
        /// </summary>
        protected void SetParentContainer(UIElement parentContainer, bool inRibbon = true)
        {
            if (parentContainer != null)
            {
                _parentContainer = parentContainer;
            }
            else
            if (inRibbon)
            {
                SetRibbonAsParentContainer();
            }
            else
            {
                SetWindowAsParentContainer();
            }
        }

        /// <summary>
        /// Clears every adorner on the element's layer before adding its badge, so repeated calls
        /// from visibility changes never stack copies. If the element has no layer, nothing is
        /// added.
        /// </summary>
        private void AddAdorner(UIElement element)
        {
            RemoveAdorners(element);
            if (_elements.ContainsKey(element)) {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
                layer?.Add(_elements[element]);
            }
        }
        /// <summary>
        /// Removes all adorners on the element in its layer, not only badges created here.
        /// </summary>
        private void RemoveAdorners(UIElement element)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer != null)
            {
                Adorner[] adorners = layer.GetAdorners(element);
                if (adorners != null)
                {
                    foreach (Adorner adorner in adorners)
                    {
                        layer.Remove(adorner);
                    }
                }
            }
        }

        /// <summary>
        /// The presenter is created even when no layer exists, so Clean can still dispose its
        /// AdornerBackground.
        /// </summary>
        private void SetupBackground()
        {
            _parentContainerLayer = AdornerLayer.GetAdornerLayer(_parentContainer);
            _parentContainerAdorner = new AdornerContentPresenter(_parentContainer);
            _parentContainerAdorner.Content = new AdornerBackground(this);
            if (_parentContainerLayer != null)
            {
                _parentContainerLayer.Add(_parentContainerAdorner);
            }
        }

        private void Clean()
        {
            // Replacing the map rather than clearing it drops every tracked element and badge at
            // once.
            _elements = new Dictionary<UIElement, CircleAdorner>();

            if (_parentContainerLayer != null)
            {
                // Removes every adorner on the parent container, including the background
                // presenter.
                Adorner[] adorners = _parentContainerLayer.GetAdorners(_parentContainer);
                foreach (Adorner adorner in adorners)
                {
                    _parentContainerLayer.Remove(adorner);
                }
            }
            if (_parentContainerAdorner != null && _parentContainerAdorner.Content is AdornerBackground)
            {
                ((AdornerBackground)_parentContainerAdorner.Content).Dispose();
                _parentContainerAdorner.Content = null;
            }
            _parentContainer = null;
            _parentContainerLayer = null;
            _parentContainerAdorner = null;
        }

        /// <summary>
        /// Walks the container's visual ancestors outward. For nested BarManagers, inner B is
        /// listed first and outer A last, so Last() picks the outermost; parentWindow likewise ends
        /// as the outermost Window met.
        /// </summary>
        private void SetRibbonAsParentContainer()
        {
            Window parentWindow = null;
            List<BarManager> barManagers = new List<BarManager>();
            DependencyObject parent;
            for (parent = VisualTreeHelper.GetParent(_container); parent != null; parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is BarManager)
                {
                    barManagers.Add((BarManager)parent);
                }
                else if (parent is Window)
                {
                    parentWindow = (Window)parent;
                }
            }

            BarManager barManager = null;

            if (barManagers.Count > 0)
            {
                barManager = barManagers.Last();
            }
            else if (parentWindow != null && parentWindow != Application.Current.MainWindow && _container is UserControl)
            {
                UserControl parentUserControl = (UserControl)_container;
                if (parentUserControl.Content is BarManager)
                {
                    barManager = (BarManager)parentUserControl.Content;
                }
            }

            UIElement parentRibbon = null;
            // Takes the first RibbonControl among the BarManager's panel children; without one,
            // the window lookup is used.
            if (barManager != null && barManager.Child is Panel)
            {
                foreach (UIElement element in ((Panel)barManager.Child).Children)
                {
                    if (element is RibbonControl)
                    {
                        parentRibbon = element;
                        break;
                    }
                }
            }

            if (parentRibbon != null)
            {
                _parentContainer = parentRibbon;
            }
            else
            {
                SetWindowAsParentContainer();
            }
        }

        /// <summary>
        /// Prefers the window's content element over the window itself. Without any window, the
        /// cast requires Application.Current.MainWindow to be a MainWindow.
        /// </summary>
        private void SetWindowAsParentContainer()
        {
            Window parentWindow = Window.GetWindow(_container);
            if (parentWindow != null)
            {
                if (parentWindow.Content != null && parentWindow.Content is UIElement)
                {
                    _parentContainer = (UIElement)parentWindow.Content;
                }
                else
                {
                    _parentContainer = parentWindow;
                }
            }
            else
            {
                _parentContainer = ((MainWindow)Application.Current.MainWindow).MainMenu;
            }
        }

        /// <summary>
        /// For an IViewConfig container, true locks every LayoutPanel of its DockLayoutManager and
        /// false reverses it; a manager of another type leaves the view untouched. Other containers
        /// have their LayoutPanels toggled through the logical tree instead.
        /// </summary>
        private void LockOrUnLockView(bool value)
        {
            IViewConfig viewConfig = _container as IViewConfig;
            if (viewConfig != null)
            {
                DockLayoutManager dockLayoutManager = viewConfig.DockLayoutManager as DockLayoutManager;
                if (dockLayoutManager == null)
                {
                    return;
                }

                foreach (BaseLayoutItem item in dockLayoutManager.GetItems())
                {
                    LayoutPanel layoutPannel = item as LayoutPanel;
                    if (layoutPannel != null)
                    {
                        // Buttons are hidden while locked. On unlock, close and maximize return
                        // only if the panel allows them.
                        layoutPannel.ShowCloseButton = !value && layoutPannel.AllowClose;
                        layoutPannel.ShowPinButton = !value;
                        layoutPannel.ShowMaximizeButton = !value && layoutPannel.AllowMaximize;

                        if (value)
                        {
                            UIElement content = layoutPannel.Content as UIElement;
                            if (content != null)
                            {
                                // Content already in a ScrollViewer is not rewrapped; only the
                                // viewer's inner element is disabled and the viewer stays enabled.
                                ScrollViewer scrollviewer = content as ScrollViewer;
                                if (scrollviewer != null)
                                {
                                    UIElement subContent = scrollviewer.Content as UIElement;
                                    if (subContent != null)
                                    {
                                        subContent.IsEnabled = false;
                                    }
                                }
                                else
                                {
                                    // MainPanel keeps its content in place and only disables it.
                                    if (layoutPannel.Name == "MainPanel")
                                    {
                                        content.IsEnabled = false;
                                    }
                                    else
                                    {
                                        // The content is detached first because a WPF element can
                                        // have only one logical parent. It is then re-hosted in a
                                        // wrapper tagged AdornerViewer, so unlocking can recognise
                                        // and undo the wrap.
                                        layoutPannel.Content = null;
                                        if (_withScrollViewerInPanels)
                                        {
                                            layoutPannel.Content = new ScrollViewer()
                                            {
                                                Tag = "AdornerViewer",
                                                Content = content,
                                                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                                                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                                                Focusable = false
                                            };
                                        }
                                        else
                                        {
                                            layoutPannel.Content = new ContentControl()
                                            {
                                                Tag = "AdornerViewer",
                                                Content = content,
                                                Focusable = false
                                            };
                                        }
                                        // The wrapper stays enabled while the original content
                                        // inside it is disabled.
                                        content.IsEnabled = false;
                                    }
                                }
                            }
                            else
                            {
                                // A panel with no UIElement content is disabled as a whole.
                                layoutPannel.IsEnabled = false;
                            }
                        }
                        else
                        {
                            // Unlock cases: a ContentControl (a wrapper, an original ScrollViewer
                            // or another ContentControl) gets its inner element re-enabled, and is
                            // unwrapped when tagged AdornerViewer. Otherwise a MainPanel's plain
                            // content is re-enabled, and a panel without UIElement content is
                            // re-enabled itself.
                            ContentControl contentControl = layoutPannel.Content as ContentControl;
                            if (contentControl != null)
                            {
                                // Undoes the MainPanel branch of locking, which disabled this
                                // ContentControl itself.
                                if (layoutPannel.Name == "MainPanel" && !(contentControl is ScrollViewer))
                                {
                                    contentControl.IsEnabled = true;
                                }
                                UIElement content = contentControl.Content as UIElement;
                                if (content != null)
                                {
                                    if (contentControl.Tag == "AdornerViewer")
                                    {
                                        // The wrapper is emptied before the content goes back to
                                        // the panel, because of the single logical parent rule.
                                        contentControl.Content = null;
                                        layoutPannel.Content = content;
                                    }
                                    content.IsEnabled = true;
                                }
                            }
                            else
                            {
                                UIElement content = layoutPannel.Content as UIElement;
                                if (content != null)
                                {
                                    if (layoutPannel.Name == "MainPanel")
                                    {
                                        content.IsEnabled = true;
                                    }
                                }
                                else
                                {
                                    layoutPannel.IsEnabled = true;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                this.LockOrUnLockEditors(_container, value);
            }
        }

        /// <summary>
        /// Recurses through logical children. A LayoutPanel is toggled as a whole and its subtree
        /// is not visited.
        /// </summary>
        private void LockOrUnLockEditors(UIElement container, bool value)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(container))
            {
                UIElement element = child as UIElement;
                if (element != null)
                {
                    if (element is LayoutPanel)
                    {
                        ((LayoutPanel)element).IsEnabled = !value;
                    }
                    else
                    {
                        this.LockOrUnLockEditors(element, value);
                    }
                }
            }
        }
        /// <summary>
        /// Reacts only to a real true/false change. When a tracked element turns visible,
        /// AddAdorner re-attaches its badge; in every other case the adorners on the sender are
        /// removed.
        /// </summary>
        private void ElementVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender != null && sender is UIElement && e.OldValue != null && e.OldValue is Boolean && e.NewValue != null && e.NewValue is Boolean && e.OldValue != e.NewValue)
            {
                UIElement senderElement = (UIElement)sender;
                if (_elements.ContainsKey(senderElement) && (bool)e.NewValue)
                {
                    this.AddAdorner(senderElement);
                }
                else
                {
                    this.RemoveAdorners(senderElement);
                }
            }
        }

        /// <summary>
        /// Only CircleAdorner senders are forwarded.
        /// </summary>
        private void MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender != null && sender is CircleAdorner)
            {
                this.AdornerClick((CircleAdorner)sender);
            }
        }

        /// <summary>
        /// A visibility change of the container in either direction ends the session without
        /// saving.
        /// </summary>
        private void Container_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Close(false);
        }
    }
}
