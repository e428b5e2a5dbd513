#pragma warning disable 1591

namespace RalnoRa.GC.Views {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using DevExpress.Xpf.Bars;
    using DevExpress.Xpf.Core.DataSources;
    using DevExpress.Xpf.Docking;
    using DevExpress.Xpf.DXBinding;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.DataPager;
    using DevExpress.Xpf.Editors.Settings;
    using DevExpress.Xpf.Editors.Settings.Extension;
    using DevExpress.Xpf.Editors.Validation;
    using DevExpress.Xpf.Grid;
    using DevExpress.Xpf.LayoutControl;
    using DevExpress.Xpf.Printing;
    using DevExpress.Xpf.Ribbon;
    using DevExpress.Xpf.Utils.Themes;
    using MahApps.Metro.IconPacks;

    /// <summary>
    /// BankReceiptView
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.0.0")]
    public partial class BankReceiptView : System.Windows.Controls.UserControl, RalnoRa.Framework.IView<RalnoRa.GC.Core.ViewModel.BankReceiptViewModel>, RalnoRa.Framework.IView, System.Windows.Markup.IComponentConnector {
        
        
        #line 27 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal DevExpress.Xpf.Ribbon.RibbonControl MainRibbon;
        
        #line default
        #line hidden
        
        
        #line 31 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal DevExpress.Xpf.Docking.DockLayoutManager uiLayoutManager;
        
        #line default
        #line hidden
        
        
        #line 36 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal DevExpress.Xpf.Docking.LayoutGroup uiRootGroup;
        
        #line default
        #line hidden
        
        
        #line 53 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal DevExpress.Xpf.Docking.LayoutPanel MainPanel;
        
        #line default
        #line hidden
        
        
        #line 58 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal System.Windows.Controls.Grid MainGrid;
        
        #line default
        #line hidden
        
        
        #line 65 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal System.Windows.Controls.TextBox TextBox_GetBorder;
        
        #line default
        #line hidden
        
        
        #line 96 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal DevExpress.Xpf.Editors.DateEdit InitialDate;
        
        #line default
        #line hidden
        
        
        #line 110 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal RalnoRa.GC.Utils.TextButtonBoxSearch SearchCustomerInitial;
        
        #line default
        #line hidden
        
        
        #line 115 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal RalnoRa.GC.Utils.TextButtonBoxSearch SearchCustomerFinal;
        
        #line default
        #line hidden
        
        
        #line 128 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal DevExpress.Xpf.Grid.GridControl uiBankReceiptGrid;
        
        #line default
        #line hidden
        
        
        #line 253 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal System.Windows.Controls.Label AppliedViewDescription;
        
        #line default
        #line hidden
        
        
        #line 272 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal DevExpress.Xpf.Docking.LayoutPanel ChangeReceipt;
        
        #line default
        #line hidden
        
        
        #line 296 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal System.Windows.Controls.WrapPanel STModifyReceiptBanking;
        
        #line default
        #line hidden
        
        
        #line 301 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal DevExpress.Xpf.Editors.ComboBoxEdit uiBankAccountValue;
        
        #line default
        #line hidden
        
        
        #line 307 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
        internal DevExpress.Xpf.Editors.ComboBoxEdit uiEntityBankAccountValue;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/RalnoRa.GC;component/views/bankreceiptview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.MainRibbon = ((DevExpress.Xpf.Ribbon.RibbonControl)(target));
            return;
            case 2:
            this.uiLayoutManager = ((DevExpress.Xpf.Docking.DockLayoutManager)(target));
            return;
            case 3:
            this.uiRootGroup = ((DevExpress.Xpf.Docking.LayoutGroup)(target));
            return;
            case 4:
            this.MainPanel = ((DevExpress.Xpf.Docking.LayoutPanel)(target));
            return;
            case 5:
            this.MainGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 6:
            this.TextBox_GetBorder = ((System.Windows.Controls.TextBox)(target));
            return;
            case 7:
            this.InitialDate = ((DevExpress.Xpf.Editors.DateEdit)(target));
            return;
            case 8:
            this.SearchCustomerInitial = ((RalnoRa.GC.Utils.TextButtonBoxSearch)(target));
            return;
            case 9:
            this.SearchCustomerFinal = ((RalnoRa.GC.Utils.TextButtonBoxSearch)(target));
            return;
            case 10:
            this.uiBankReceiptGrid = ((DevExpress.Xpf.Grid.GridControl)(target));
            return;
            case 11:
            this.AppliedViewDescription = ((System.Windows.Controls.Label)(target));
            return;
            case 12:
            this.ChangeReceipt = ((DevExpress.Xpf.Docking.LayoutPanel)(target));
            return;
            case 13:
            this.STModifyReceiptBanking = ((System.Windows.Controls.WrapPanel)(target));
            return;
            case 14:
            this.uiBankAccountValue = ((DevExpress.Xpf.Editors.ComboBoxEdit)(target));
            return;
            case 15:
            this.uiEntityBankAccountValue = ((DevExpress.Xpf.Editors.ComboBoxEdit)(target));
            return;
            case 16:
            
            #line 137 "..\..\..\..\XDPeople.GC\Views\BankReceiptView.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
    }
}

#pragma warning restore 1591
