using DevExpress.Xpf.Core;
using DevExpress.Xpf.Scheduler;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using DevExpress.Xpf.Editors;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Lógica de interacción para CustomDateEditCombo.xaml
    /// </summary>
    public partial class CustomDateEditCombo : PopupBaseEdit, INotifyPropertyChanged
    {
        // Using a DependencyProperty as the backing store for CanUseFunctions.  This enables animation, styling, binding, etc...
        public static DependencyProperty CanUseFunctionsProperty =
            DependencyProperty.Register(
                "CanUseFunctions",
                typeof(bool),
                typeof(CustomDateEditCombo),
                new PropertyMetadata(true, null)
            );

        // Using a DependencyProperty as the backing store for CanUseClock.  This enables animation, styling, binding, etc...
        public static DependencyProperty CanUseClockProperty =
            DependencyProperty.Register(
                "CanUseClock",
                typeof(bool),
                typeof(CustomDateEditCombo),
                new PropertyMetadata(
                    true,
                    null
                )
            );



        public CustomDateEditCombo()

        {
            InitializeComponent();
        }

        /// <summary>
        /// Defaults to true from the property metadata. The setter raises PropertyChanged, but
        /// bindings, styles and direct SetValue calls bypass it. The event fires only when the
        /// property is assigned in code, and it fires even when the value does not change.
        /// </summary>
        public bool CanUseFunctions
        {
            get { return (bool)GetValue(CanUseFunctionsProperty); }
            set
            {
                this.SetValue(CanUseFunctionsProperty, value);
                RaisePropertyChanged("CanUseFunctions");
            }
        }
        /// <summary>
        /// Same as CanUseFunctions: defaults to true and notifies only on assignments made in code.
        /// </summary>
        public bool CanUseClock
        {
            get { return (bool)GetValue(CanUseClockProperty); }
            set
            {
                this.SetValue(CanUseClockProperty, value);
                RaisePropertyChanged("CanUseClock");
            }
        }
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region Methods

        /// <summary>
        /// Notifica a la vista pertinente de los cambios existentes
        /// </summary>
        /// <param name="propertyName">Nombre de la propiedad que se la vista que se quiere refrescar</param>
        public void RaisePropertyChanged(string propertyName)
        {
            // Does nothing when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

    }
}
