/*
 * Supplies the content shown by an AdornerManager: a Container filled with the manager's WhatToDo
 * object, optionally repositioned, plus cancel, reset and submit buttons that call back into the
 * manager. Settings is a read-only bundle of that content and layout. The manager must already
 * hold it when the control is built, because the constructor reads it at once.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RalnoRa.GC.Utils.Adorners
{
    public partial class AdornerBackground : UserControl, IDisposable
    {
        /// <summary>
        /// Back-reference used by the button handlers; Dispose sets it to null.
        /// </summary>
        AdornerManager _manager;

        public class Settings
        {
            private readonly object _whatToDo;
            private readonly VerticalAlignment? _containerVerticalAlignment;
            private readonly HorizontalAlignment? _containerHorizontalAlignment;
            private readonly Thickness? _containerMargin;
            /// <summary>
            /// Every layout argument is optional; a null leaves the value that XAML set on
            /// Container untouched.
            /// </summary>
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

        public AdornerBackground(AdornerManager manager)
        {
            _manager = manager;

            // Must run before the settings are applied, because it creates WhatToDo and Container.
            InitializeComponent();

            // settings
            WhatToDo.Content = _manager.AdornerBackgroundSettings.WhatToDo;

            // Each layout value is copied only when present, so settings built with just whatToDo
            // keep the XAML layout.
            if (_manager.AdornerBackgroundSettings.ContainerVerticalAlignment.HasValue)
                Container.VerticalAlignment = _manager.AdornerBackgroundSettings.ContainerVerticalAlignment.Value;
            if (_manager.AdornerBackgroundSettings.ContainerHorizontalAlignment.HasValue)
                Container.HorizontalAlignment = _manager.AdornerBackgroundSettings.ContainerHorizontalAlignment.Value;
            if (_manager.AdornerBackgroundSettings.ContainerMargin.HasValue)
                Container.Margin = _manager.AdornerBackgroundSettings.ContainerMargin.Value;


            // Cancel and submit both close through the manager and differ only in the flag: false
            // for cancel, true for submit.
            cancel.Click += (a, b) => _manager.Close(false);
            reset.Click += (a, b) => _manager.Reset();
            submit.Click += (a, b) => _manager.Close(true);
        }

        #region IDisposable Members

        /// <summary>
        /// Drops the manager reference held by this control.
        /// </summary>
        public void Dispose()
        {
            cancel.Click -= (a, b) => _manager.Close(false);
            reset.Click -= (a, b) => _manager.Reset();
            submit.Click -= (a, b) => _manager.Close(true);
            _manager = null;
        }

        #endregion


    }
}
