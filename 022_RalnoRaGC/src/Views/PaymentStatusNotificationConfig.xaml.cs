/*
 * A settings panel for payment-status notifications that binds to itself. The constructor stores
 * the email and SMS layout lists given by the caller, starts with an empty
 * PaymentStatusNotificationConfig, and sets itself as the data context before loading the XAML.
 * Replacing Model raises PropertyChanged so bindings pick up the new object. The two list
 * properties raise no notification.
 */
using DevExpress.Spreadsheet;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PaymentStatusNotificationConfig.xaml
    /// </summary>
    public partial class PaymentStatusNotificationConfigView : UserControl, INotifyPropertyChanged
    {
        private PaymentStatusNotificationConfig _model;
        private List<Layout> _smsLayoutList;
        private List<Layout> _emailLayoutList;

        public event PropertyChangedEventHandler PropertyChanged;

        public List<Layout> SMSLayoutList { get => _smsLayoutList; set => _smsLayoutList = value; }

        public List<Layout> EmailLayoutList { get => _emailLayoutList; set => _emailLayoutList = value; }

        public PaymentStatusNotificationConfig Model
        {
            get => _model;
            set
            {
                _model = value;
                // Only the swap of the whole model object is announced here.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Model"));
            }
        }

        public PaymentStatusNotificationConfigView(List<Layout> emailLayoutList, List<Layout> smsLayoutList)
        {
            _emailLayoutList = emailLayoutList;
            _smsLayoutList = smsLayoutList;
            _model = new PaymentStatusNotificationConfig();
            // The data context is set before InitializeComponent, so bindings created from the
            // XAML resolve against this view and its Model from the start.
            this.DataContext = this;
            InitializeComponent();
        }
    }
}
