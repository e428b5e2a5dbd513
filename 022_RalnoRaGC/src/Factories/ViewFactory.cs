/*
 * Maps each view model type to its view. Every factory casts the incoming ViewModelBase to one
 * concrete view model, builds the matching view around it and hands the view to the IViewManager
 * given at construction. Most factories call AppendView with both the view model and the view;
 * BulkPrintViewFactory and CalcViewFactory instead call RegisterView with the view alone. A view
 * model of another type makes the cast throw InvalidCastException before any view is built.
 * Despite the method name, every call constructs a new view.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    /// <summary>
    /// The cast inside CreateOrAppendView fixes the accepted input to AccountCategoriesViewModel.
    /// </summary>
    public class AccountCategoriesViewFactory : ViewFactory
    {
        /// <summary>
        /// The manager is handed to the base class and reached afterwards through the ViewManager
        /// property.
        /// </summary>
        public AccountCategoriesViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The view receives its view model only through its constructor.
            var v = new AccountCategoriesView((Core.ViewModel.AccountCategoriesViewModel)ViewModel);
            // Registration happens before returning, so the caller gets a view the manager already
            // holds, paired with ViewModel.
            ViewManager.AppendView(ViewModel, v);
            // Returns the same instance that was appended, typed as IView.
            return v;
        }
    }

    public class AccountHeadingViewFactory : ViewFactory
    {
        public AccountHeadingViewFactory(IViewManager manager)
            : base(manager)
        { }


        /// <summary>
        /// Same create, append, return order; a new factory follows this shape with only the view
        /// and view model types changed.
        /// </summary>
        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new AccountHeadingView((Core.ViewModel.AccountHeadingViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class AccountTypeViewFactory : ViewFactory
    {
        public AccountTypeViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new AccountTypeView((Core.ViewModel.AccountTypeViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class AdvancedDiscountViewFactory : ViewFactory
    {
        public AdvancedDiscountViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new AdvancedDiscountView((Core.ViewModel.AdvancedDiscountViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class B2BConsoleViewFactory : ViewFactory
    {
        public B2BConsoleViewFactory(IViewManager manager)
            : base(manager)
        { }


        /// <summary>
        /// The view is paired with its B2BConsoleViewModel in the manager, like the other
        /// AppendView factories.
        /// </summary>
        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new B2BConsoleView((Core.ViewModel.B2BConsoleViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class BackupManagerViewFactory : ViewFactory
    {
        public BackupManagerViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new BackupManagerView((Core.ViewModel.BackupManagerViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class BankAccountViewFactory : ViewFactory
    {
        public BankAccountViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new BankAccountView((Core.ViewModel.BankAccountViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class BankReceiptViewFactory : ViewFactory
    {
        public BankReceiptViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new BankReceiptView((Core.ViewModel.BankReceiptViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class BankRemittanceViewFactory : ViewFactory
    {
        public BankRemittanceViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new BankRemittanceView((Core.ViewModel.BankRemittanceViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class BatchTypeViewFactory : ViewFactory
    {
        public BatchTypeViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new BatchTypeView((Core.ViewModel.BatchTypeViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class BulkPrintViewFactory : ViewFactory
    {
        public BulkPrintViewFactory(IViewManager manager)
            : base(manager)
        { }


        /// <summary>
        /// Unlike most factories here, this one registers the view without its view model.
        /// </summary>
        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new BulkPrintView((Core.ViewModel.BulkPrintViewModel)ViewModel);
            // RegisterView is given only the view; ViewModel serves solely to build it.
            this.ViewManager.RegisterView(v);
            return v;
        }
    }

    public class BudgetViewFactory : ViewFactory
    {
        public BudgetViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new BudgetView((Core.ViewModel.BudgetViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class BusinessAccountLedgerViewFactory : ViewFactory
    {
        public BusinessAccountLedgerViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new BusinessAccountLedgerView((Core.ViewModel.BusinessAccountLedgerViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class BusinessAccountViewFactory : ViewFactory
    {
        public BusinessAccountViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new BusinessAccountView((Core.ViewModel.BusinessAccountViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class CalcViewFactory : ViewFactory
    {
        public CalcViewFactory(IViewManager manager)
            : base(manager)
        { }


        /// <summary>
        /// Uses RegisterView rather than AppendView, as BulkPrintViewFactory does.
        /// </summary>
        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new CalcView((Core.ViewModel.CalcViewModel)ViewModel);
            this.ViewManager.RegisterView(v);
            return v;
        }
    }

    public class CampaignsViewFactory : ViewFactory
    {
        public CampaignsViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var v = new CampaignsView((Core.ViewModel.CampaignsViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }

    public class CancelReasonsViewFactory : ViewFactory
    {
        public CancelReasonsViewFactory(IViewManager manager)
            : base(manager)
        { }


        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // Any view model other than a CancelReasonsViewModel or a subclass of it fails this
            // cast.
            var v = new CancelReasonsView((Core.ViewModel.CancelReasonsViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, v);
            return v;
        }
    }
}
