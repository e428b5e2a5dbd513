/*
 * User control that shows a reference's entity, reference, amount and currency symbol as read-only
 * properties derived from EditValue. Any change to EditValue raises change notifications for all
 * five properties so the bindings on MainGrid refresh.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Lógica de interacción para MBReferenceView.xaml
    /// </summary>
    public partial class MBReferenceView : UserControl, INotifyPropertyChanged
    {
        public static DependencyProperty EditValueProperty = DependencyProperty.Register(
            "EditValue", typeof(MBReference), typeof(MBReferenceView), new PropertyMetadata(null, EditValueChanged));

        static void EditValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static callback; it forwards to the changed instance.
            if (d != null && d is MBReferenceView control) { control.RaiseProperties(); }
        }

        public MBReference EditValue
        {
            get => (MBReference)GetValue(EditValueProperty);
            set => SetValue(EditValueProperty, value);
        }

        public MBReferenceView()
        {
            InitializeComponent();

            // Only MainGrid binds to the control, leaving the control's own DataContext to its
            // parent so EditValue can be bound from outside.
            MainGrid.DataContext = this;
        }

        /// <summary>
        /// Each derived property is null when EditValue is null.
        /// </summary>
        public int? Entity => EditValue?.Entity;

        public int? Reference => EditValue?.Reference;

        public decimal? Amount => EditValue?.Amount;

        public string CurrencySymbol => EditValue?.CurrencySymbol;

        public void RaiseProperties()
        {
            RaisePropertyChanged("EditValue");
            RaisePropertyChanged("Entity");
            RaisePropertyChanged("Reference");
            RaisePropertyChanged("Amount");
            RaisePropertyChanged("CurrencySymbol");
        }
        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion INotifyPropertyChanged Members

        protected void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
