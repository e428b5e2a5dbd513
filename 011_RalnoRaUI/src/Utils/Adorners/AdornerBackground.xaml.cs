/*
 * Renders an overlay panel that shows caller-supplied content and routes its cancel, reset and
 * submit buttons to an AdornerManager. The constructor reads the manager's
 * AdornerBackgroundSettings, so those settings must be set before the control is built. Each
 * button calls back into the manager, and Dispose detaches the handlers and drops the manager
 * reference.
 */
using System;
using DevExpress.Xpf.Editors;
using System.Windows;

namespace RalnoRa.UI.Utils.Adorners
{
    public partial class AdornerBackground : System.Windows.Controls.UserControl, IDisposable
    {
        #region [ Classes ]
        /// <summary>
        /// Immutable bundle of the overlay content plus optional layout overrides; a null override
        /// leaves the value from the markup on Container in place.
        /// </summary>
        public class Settings
        {
            private object _whatToDo;
            private VerticalAlignment? _containerVerticalAlignment;
            private HorizontalAlignment? _containerHorizontalAlignment;
            private Thickness? _containerMargin;

            public Settings(object whatToDo, VerticalAlignment? containerVerticalAlignment = null, HorizontalAlignment? containerHorizontalAlignment = null, Thickness? containerMargin = null)
            {
                _whatToDo = whatToDo;
                _containerVerticalAlignment = containerVerticalAlignment;
                _containerHorizontalAlignment = containerHorizontalAlignment;
                _containerMargin = containerMargin;
            }

            public object WhatToDo
            {
                get { return _whatToDo; }
            }

            public VerticalAlignment? ContainerVerticalAlignment
            {
                get { return _containerVerticalAlignment; }
            }

            public HorizontalAlignment? ContainerHorizontalAlignment
            {
                get { return _containerHorizontalAlignment; }
            }

            public Thickness? ContainerMargin
            {
                get { return _containerMargin; }
            }
        }
        #endregion

            #region [ Attributes ]
        AdornerManager _manager;
        RoutedEventHandler _cancelClick;
        RoutedEventHandler _resetClick;
        RoutedEventHandler _submitClick;
        #endregion

        #region [ Constructors ]

        /// <summary>
        /// InitializeComponent must run first, since WhatToDo, Container and the three buttons only
        /// exist once the markup is loaded.
        /// </summary>
        public AdornerBackground(AdornerManager manager)
        {
            _manager = manager;
            InitializeComponent();
            WhatToDo.Content = _manager.AdornerBackgroundSettings.WhatToDo;

            // Each override is applied only when it has a value, so passing only a margin keeps
            // the markup's alignments.
            if (_manager.AdornerBackgroundSettings.ContainerVerticalAlignment.HasValue) Container.VerticalAlignment = _manager.AdornerBackgroundSettings.ContainerVerticalAlignment.Value;
            if (_manager.AdornerBackgroundSettings.ContainerHorizontalAlignment.HasValue) Container.HorizontalAlignment = _manager.AdornerBackgroundSettings.ContainerHorizontalAlignment.Value;
            if (_manager.AdornerBackgroundSettings.ContainerMargin.HasValue) Container.Margin = _manager.AdornerBackgroundSettings.ContainerMargin.Value;

            // Handlers are kept in fields so Dispose can remove the same delegate instances;
            // cancel closes with false, submit with true.
            _cancelClick = (object d, RoutedEventArgs e) => { _manager.Close(false); };
            _resetClick = (object d, RoutedEventArgs e) => { _manager.Reset(); };
            _submitClick = (object d, RoutedEventArgs e) => { _manager.Close(true); };

            cancel.Click += _cancelClick;
            reset.Click += _resetClick;
            submit.Click += _submitClick;
        }

        #endregion

        #region [ Methods ]

        /// <summary>
        /// Removes the exact delegates added in the constructor, then clears the manager reference
        /// so this control no longer holds it.
        /// </summary>
        public void Dispose()
        {
            cancel.Click -= _cancelClick;
            reset.Click -= _resetClick;
            submit.Click -= _submitClick;
            _manager = null;
        }
        #endregion
    }
}
