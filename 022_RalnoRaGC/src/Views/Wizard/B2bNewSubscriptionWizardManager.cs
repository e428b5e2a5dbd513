/*
 * Drives a multi-step wizard that subscribes businesses, either by picking accounts from the
 * global entity list or by entering one account with a shared code. Slides are identified by KeyId
 * strings, and the two tables built in the constructor map those ids to the work done when a slide
 * loads and when Next is pressed. A Next handler that returns false keeps the wizard on its slide.
 * Calls through _manager run on a background Task, and their results and cleanup are marshalled
 * back through the slider's dispatcher. _task, _cancellationTokenSource and _isProcessed are the
 * shared state that gates Back, Next, Finish and Close, while the slides after the first are
 * rebuilt according to the chosen subscription type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.Wizard
{
    using Utils = RalnoRa.Utils;

    public class B2bNewSubscriptionWizardManager : WizardManager
    {
        /// <summary>
        /// Set only after a successful subscription; from then on Back and Next do nothing and
        /// Result reports true.
        /// </summary>
        private bool _isProcessed = false;
        /// <summary>
        /// Only a task in the Running state counts as busy; a null task or a task in any other
        /// status reads as idle.
        /// </summary>
        private bool _isProcessing
        {
            get
            {
                return _task?.Status == System.Threading.Tasks.TaskStatus.Running;
            }
        }

        private readonly ZENSALIAManager _manager = new ZENSALIAManager();
        private System.Threading.Tasks.Task _task = null;
        /// <summary>
        /// Replaced by each public-subscription run and set to null by the shared-code run; it is
        /// read when a response comes back, to decide whether to discard it.
        /// </summary>
        private System.Threading.CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Keyed by slide KeyId; the keys must match the ids given to WizardBarItem in the Build
        /// methods, or the lookup finds nothing.
        /// </summary>
        private readonly Dictionary<string, Action> _loadedSlideOperations;
        /// <summary>
        /// Each handler returns true to let the base class advance, or false to stay on the current
        /// slide, usually after a warning.
        /// </summary>
        private readonly Dictionary<string, Func<bool>> _nextSlideRequestOperations;

        public B2bNewSubscriptionWizardManager()
        {
            // Builds the chooser slide and the default public-subscription slides first; the
            // handler tables are filled before ShowDialog so they are ready for slide events
            // raised from the dialog.
            BuildSlides();

            _loadedSlideOperations = new Dictionary<string, Action>()
            {
                { "select_subscription_shared_code", SetupNewSubscriptionBySharedCode },
                { "validate_subscription", GetEntitiesWithPublicSubscription },
            };

            _nextSlideRequestOperations = new Dictionary<string, Func<bool>>()
            {
                { "new_subscription_type", BuildSubscriptionSlideByType },
                { "select_subscription_shared_code", SubscribeBusinessWithSharedCode },
                { "select_subscription", ValidateHasSeletedEntitiesAndSetupNextSlide },
                { "validate_subscription", SubscribeBusinesses }
            };

            ShowDialog(Utils.Localization.Language.Translate(46476), 740, 400);
        }

        /// <summary>
        /// True only when a subscription call has reported success.
        /// </summary>
        public bool Result
        {
            get
            {
                return _isProcessed;
            }
        }

        public override void BarItemRequestPreviousSlide(int index)
        {
            // Back is ignored once a subscription has succeeded; during a public run it cancels
            // the current token, so the later response is discarded.
            if (_isProcessed) return;

            if (_isProcessing)
            {
                // The shared-code run takes no token and clears the source, so Back is refused
                // while it runs; the other runs create their own source.
                if (_cancellationTokenSource == null) return;

                _cancellationTokenSource.Cancel();
            }

            // Drops every slide after the one being returned to, before the base class moves back.
            CleanSlides(index);
            base.BarItemRequestPreviousSlide(index);
        }

        public override void BarItemRequestNextSlide(int index)
        {
            // Refused while a run is busy or after success, so a second Next press cannot start a
            // parallel call.
            if (_isProcessing || _isProcessed) return;

            if (!_nextSlideRequestOperations.ContainsKey(this.Slide.KeyId)) return;

            // The handlers for validate_subscription and select_subscription_shared_code start
            // background work and return true at once, so the wizard advances before the outcome
            // is known.
            if (_nextSlideRequestOperations[this.Slide.KeyId]())
                base.BarItemRequestNextSlide(index);
        }

        public override void SlideLoaded()
        {
            // Slides without an entry (new_subscription_type, select_subscription) need no work on
            // load.
            if (!_loadedSlideOperations.ContainsKey(this.Slide.KeyId)) return;

            _loadedSlideOperations[this.Slide.KeyId]();
        }

        public override bool OnWizarFinish()
        {
            // While a run is busy, finishing is allowed only from validate_subscription; when
            // idle, the base class decides.
            if (_isProcessing)
                return this.Slide.KeyId == "validate_subscription" ? true : false;
            else
                return base.OnWizarFinish();
        }

        public override bool OnClose(bool cancelButton = false)
        {
            // cancelButton is not consulted: closing is refused only while a run is busy on a
            // slide other than validate_subscription.
            return _isProcessing == false || this.Slide.KeyId == "validate_subscription" ? true : false;
        }   

        private void SetupNewSubscriptionBySharedCode()
        {
            // Relabels and shows Next each time the shared-code slide loads.
            this.ButtonNext.Content = Utils.Localization.Language.Translate(46482);
            this.ButtonNext.Visibility = Visibility.Visible;
        }

        private void GetEntitiesWithPublicSubscription()
        {
            // The selection comes from the select_subscription slide's Result, cast to
            // List<Entity>, so that slide must already hold a list when this slide loads.
            var wizardSlide = this.getWizardSlide("select_subscription");
            var selectedEntities = (List<Entity>)wizardSlide.Result;

            // The spinner stays in ExtraPanel until the finally block clears it on the UI thread.
            ExtraPanel.Children.Add(GetSpinner(Utils.Localization.Language.Translate(46492)));

            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            _task = System.Threading.Tasks.Task.Run(() =>
            {
                var businesses = new List<Business>();
                try
                {
                    // Runs off the UI thread; any exception it throws is logged and reported by
                    // the catch below.
                    var entities = _manager.GetEntitiesWithPublicSubscription(selectedEntities, _cancellationTokenSource.Token);

                    // Groups accounts by tax number, one Business per Vat. For example, accounts
                    // A1 and A2 with the same Vat give one Business whose Entities holds {A1:
                    // name, A2: name}.
                    businesses = entities
                        .GroupBy(e => e.Vat)
                        .Select(g => new Business()
                        {
                            Vat = g.Key,
                            Entities = g.ToDictionary(e => e.KeyId, e => e.Name),
                        })
                        .ToList();

                    // The rows are handed to the wizard object on the dispatcher thread because it
                    // feeds WPF bindings.
                    this.Slider.Dispatcher.Invoke(() =>
                    {
                        this.LoadEntitiesWithPublicSubscription(businesses);
                    });

                    // Returning here still runs the finally block, so the spinner is cleared on
                    // success as well.
                    return;
                }
                catch (Exception e)
                {
                    Utils.Log.Write(e);
                    // The error message is raised from the background thread; the spinner cleanup
                    // still follows in finally.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Utils.Localization.Language.Translate(46489), Utils.Localization.Language.Translate(46506));
                }
                finally
                {
                    this.Slider.Dispatcher.Invoke(() =>
                    {
                        // Clearing _task makes _isProcessing read false at once, while the Task
                        // object itself is still running this block.
                        _task = null;
                        ExtraPanel.Children.Clear();
                    });
                }
            });
        }

        private void LoadEntitiesWithPublicSubscription(List<Business> businesses)
        {
            var wizardObject = (ObjectsChooserWizardObject<Business>)this.getWizardObject("validate_subscription");

            wizardObject.Values = businesses;
            // Objects is notified after Values is replaced, so bindings on Objects refresh.
            wizardObject.RaisePropertyChanged(nameof(wizardObject.Objects));

            this.ButtonNext.Content = Utils.Localization.Language.Translate(46482);
            this.ButtonNext.Visibility = Visibility.Visible;
        }
     
        private bool SubscribeBusinesses()
        {
            // Slide.Result holds the ticked Business rows of validate_subscription; a result that
            // is not a list, or an empty list, stops here.
            if (!(this.Slide.Result is List<Business> businesses) || businesses.Count <= 0)
            {
                MessageDispatcher.Show(Utils.Localization.Language.Translate(46484), Utils.Localization.Language.Translate(46489), MessageButton.OK, MessageImage.Warning);
                return false;
            }

            // KeyId is null when a business has several accounts and none was picked in the combo.
            // For example, Entities {A1, A2} with no choice fails, while a single-account business
            // passes through its derived KeyId.
            if (businesses.Exists(x => string.IsNullOrEmpty(x.KeyId)))
            {
                MessageDispatcher.Show(Utils.Localization.Language.Translate(46485), Utils.Localization.Language.Translate(46489), MessageButton.OK, MessageImage.Warning);
                return false;
            }

            bool confirmOperation = true;
            // Confirmation is asked only when the user preference is exactly true; otherwise the
            // run starts without a prompt.
            if (SystemSettings.CurrentUser.Preferences.AskConfirmationWhenIsDirty == true)
            {
                confirmOperation = MessageDispatcher.Show(Utils.Localization.Language.Translate(46486), Utils.Localization.Language.Translate(46489), MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes;
            }

            if (!confirmOperation)
                return false;

            ExtraPanel.Children.Add(GetSpinner(Utils.Localization.Language.Translate(46504)));

            _cancellationTokenSource = new System.Threading.CancellationTokenSource();
            // Errors become entries in response rather than escaping, so the dispatcher callback
            // always runs and restores the idle state.
            _task = System.Threading.Tasks.Task.Run(() =>
            {
                var response = new FunctionResponse();

                try
                {
                    // Sends one KeyId per business: the picked or derived account of each.
                    var keysId =  businesses.Select(x => x.KeyId).ToList();
                    response = _manager.SubscribeBusinesses(keysId, _cancellationTokenSource.Token);
                }
                catch (Exception e)
                {
                    Utils.Log.Write(e);
                    response.AppendError(e);
                }

                this.Slider.Dispatcher.Invoke(() =>
                {
                    this.ValidateSubscribeBusinessesResponse(response);
                });
            });

            // True lets the wizard advance now; success or failure is reported later by
            // ValidateSubscribeBusinessesResponse.
            return true;
        }

        private bool SubscribeBusinessWithSharedCode()
        {
            // The shared-code slide's Result is a (keyId, sharedCode) tuple; both parts must be
            // non-empty before any call is made.
            var result = (Tuple<string, string>)this.Slide.Result;
            var (keyId, sharedCode) = result;

            if (string.IsNullOrEmpty(keyId) || string.IsNullOrEmpty(sharedCode))
            {
                MessageDispatcher.Show(Utils.Localization.Language.Translate(46490), Utils.Localization.Language.Translate(46489));
                return false;
            }

            ExtraPanel.Children.Add(GetSpinner(Utils.Localization.Language.Translate(46504)));

            // The call below takes no token, so the source of an earlier run is cleared: its
            // cancellation can no longer drop this result.
            _cancellationTokenSource = null;
            _task = System.Threading.Tasks.Task.Run(() =>
            {
                var response = new FunctionResponse();

                try
                {
                    // Exceptions are folded into response as in SubscribeBusinesses, so the
                    // callback still runs.
                    response = _manager.SubscribeBusiness(keyId, sharedCode);
                }
                catch (Exception e)
                {
                    Utils.Log.Write(e);
                    response.AppendError(e);
                }

                this.Slider.Dispatcher.Invoke(() =>
                {
                    this.ValidateSubscribeBusinessesResponse(response);
                });
            });

            return true;
        }

        /// <summary>
        /// Runs on the UI thread at the end of both subscribe runs.
        /// </summary>
        private void ValidateSubscribeBusinessesResponse(FunctionResponse result)
        {
            // The idle state and the spinner are reset first, so even a cancelled or failed run
            // leaves Back and Next usable.
            _task = null;
            ExtraPanel.Children.Clear();

            // Cancellation from a Back press drops the result without any message; after the
            // shared-code run the source is null, so this check does not skip.
            if (_cancellationTokenSource?.IsCancellationRequested == true)
                return;

            if (!result.Success)
            {
                MessageDispatcher.Show(result.GetErrorMessage(), Utils.Localization.Language.Translate(46489), MessageButton.OK, MessageImage.Warning);
                return;
            }

            // From here on Back and Next are ignored and Result returns true.
            _isProcessed = true;

            this.ButtonNext.Visibility = Visibility.Hidden;

            MessageDispatcher.Show(Utils.Localization.Language.Translate(46487), Utils.Localization.Language.Translate(46489), MessageButton.OK, MessageImage.Information);
        }

        private bool ValidateHasSeletedEntitiesAndSetupNextSlide()
        {
            // At least one account must be ticked on select_subscription before moving on.
            if (!(this.Slide.Result is List<Entity> selectedEntities) || selectedEntities.Count <= 0)
            {
                MessageDispatcher.Show(Utils.Localization.Language.Translate(46483), Utils.Localization.Language.Translate(46489), MessageButton.OK, MessageImage.Warning);
                return false;
            }

            var slide = (ObjectsChooserWizardObject<Business>)this.getWizardObject("validate_subscription");
            // Gives the validate slide fresh column objects, each with a newly built cell
            // template, every time this slide is left.
            slide.ColumnsToAdd = GetValidateSubscriptionExtraColumns();

            return true;
        }

        private void BuildSlides()
        {
            // The type chooser sits at index 0, which CleanObjects never removes.
            var newSubscriptionTypeWizardObject = new B2bNewSubscriptionTypeWizardObject(
                new WizardBarItem("new_subscription_type", Utils.Localization.Language.Translate(46477), Utils.Localization.Language.Translate(46478))
            );

            this.BarItems.Add(newSubscriptionTypeWizardObject.BarItem);
            this.ObjectsList.Add(newSubscriptionTypeWizardObject);

            // Adds the public path by default, so the wizard has slides after the chooser before
            // any type is picked.
            BuildPublicSubscriptionSlides();
        }

        private bool BuildSubscriptionSlideByType()
        {
            int option;
            // A non-int Result blocks Next; 0 rebuilds the public path, 1 the shared-code path,
            // and any other int keeps the current slides and still advances.
            if (this.Slide.Result is int value)
                option = (int)value;
            else
                return false;

            if (option == 0)
            {
                BuildPublicSubscriptionSlides();
            }
            else if (option == 1)
            {
                BuildSubscriptionWithSharedCodeSlide();
            }

            return true;
        }

        private void BuildPublicSubscriptionSlides()
        {
            var selectSubscriptionWizardObject = new ObjectsChooserWizardObject<Entity>(
                barItem: new WizardBarItem("select_subscription", typeof(Entity).GetClassDisplayName(false), Utils.Localization.Language.Translate(46491)),
                factory: null)
            {
                // Lists the global entity list; ColumnsToShow maps field names to widths, with the
                // unnamed width-0 entry kept as given.
                Caption = Utils.Localization.Language.Translate(46491),
                Values = Utils.GlobalVars.GlobalListEntity,
                ColumnsToShow = new Dictionary<string, int>()
                {
                    {"", 0},
                    {"KeyId", 90},
                    {"Vat", 110},
                    {"Name", 200}
                },
                ShowSearchPanel = true
            };

            // Business rows are filled later by LoadEntitiesWithPublicSubscription; the extra
            // KeyId column lets the user pick one account per tax number.
            var validateSubscriptionWizardObject = new ObjectsChooserWizardObject<Business>(
                barItem: new WizardBarItem("validate_subscription", Utils.Localization.Language.Translate(46479), Utils.Localization.Language.Translate(46480)),
                factory: null)
            {
                Caption = Utils.Localization.Language.Translate(46479),
                ColumnsToShow = new Dictionary<string, int>()
                {
                    {"", 0},
                    {"Vat", 110},
                },
                ColumnsToAdd = GetValidateSubscriptionExtraColumns(),
                ShowSearchPanel = true,
            };

            // Removes everything after the chooser, so choosing a type again does not stack
            // slides.
            this.CleanObjects();

            // BarItems and ObjectsList are appended in the same order to keep their indexes
            // aligned, which CleanObjects relies on.
            this.BarItems.Add(selectSubscriptionWizardObject.BarItem);
            this.BarItems.Add(validateSubscriptionWizardObject.BarItem);

            this.ObjectsList.Add(selectSubscriptionWizardObject);
            this.ObjectsList.Add(validateSubscriptionWizardObject);
        }

        private void BuildSubscriptionWithSharedCodeSlide()
        {
            CleanObjects();

            var wizardObject = new B2bNewSubscriptionBySharedCodeWizardObject(
                barItem: new WizardBarItem("select_subscription_shared_code", typeof(Entity).GetClassDisplayName(true), Utils.Localization.Language.Translate(46481))
            );

            this.BarItems.Add(wizardObject.BarItem);
            this.ObjectsList.Add(wizardObject);
        }

        private void CleanSlides(int index)
        {
            // Walks from the end down to index + 1; for example, with 4 slides and index 1 it
            // removes positions 3 and 2.
            for (int i = this.SlidesList.Count - 1; i > index; i--)
                this.SlidesList.RemoveAt(i);
        }

        private void CleanObjects()
        {
            // Stops at 1 to keep the type chooser; removing from both lists at the same index
            // needs them to be the same length.
            for (int i = this.ObjectsList.Count - 1; i > 0; i--)
            {
                this.ObjectsList.RemoveAt(i);
                this.BarItems.RemoveAt(i);
            }
        }

        private DataTemplate GetNameColumnTemplate()
        {
            // Formats each dropdown item as Key - Value; for example, an entry A1 with value Shop
            // shows as A1 - Shop.
            var multiBinding = new MultiBinding()
            {
                StringFormat = "{0} - {1}"
            };

            multiBinding.Bindings.Add(new Binding("Key")
            {
                Mode = BindingMode.OneWay
            });

            multiBinding.Bindings.Add(new Binding("Value")
            {
                Mode = BindingMode.OneWay
            });

            var textBlock = new FrameworkElementFactory(typeof(TextBlock));
            textBlock.SetBinding(TextBlock.TextProperty, multiBinding);

            // The cell is a non-editable ComboBoxEdit over the row Business's Entities: Key is
            // stored and Value is shown.
            var template = new FrameworkElementFactory(typeof(DevExpress.Xpf.Editors.ComboBoxEdit));
            template.SetValue(DevExpress.Xpf.Editors.LookUpEditBase.ItemTemplateProperty, new DataTemplate()
            {
                VisualTree = textBlock
            });
            template.SetValue(DevExpress.Xpf.Editors.BaseEdit.ShowBorderProperty, false);
            template.SetValue(DevExpress.Xpf.Editors.ButtonEdit.IsTextEditableProperty, false);
            template.SetValue(DevExpress.Xpf.Editors.LookUpEditBase.ValueMemberProperty, "Key");
            template.SetValue(DevExpress.Xpf.Editors.LookUpEditBase.DisplayMemberProperty, "Value");
            template.SetBinding(DevExpress.Xpf.Editors.LookUpEditBase.ItemsSourceProperty, new Binding("RowData.Row.Object.Entities")
            {
                Mode = BindingMode.OneWay
            });
            // TwoWay with PropertyChanged writes the picked key straight into Business.KeyId,
            // taking precedence over the key derived from a single account.
            template.SetBinding(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty, new Binding("RowData.Row.Object.KeyId")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            // The dropdown button appears only when there is more than one account to choose from.
            template.SetBinding(DevExpress.Xpf.Editors.ButtonEdit.AllowDefaultButtonProperty, new Binding("RowData.Row.Object.Entities")
            {
                Mode = BindingMode.OneWay,
                Converter = new HasMoreThanOneConverter()
            });
            // The cell can be edited only on ticked rows.
            template.SetBinding(UIElement.IsEnabledProperty, new Binding("RowData.Row.IsChecked")
            {
                Mode = BindingMode.OneWay
            });

            // Cancels opening when the business has no account or one, or when the row cannot be
            // resolved to a Business.
            template.AddHandler(DevExpress.Xpf.Editors.PopupBaseEdit.PopupOpeningEvent, new DevExpress.Xpf.Editors.OpenPopupEventHandler((sender, e) =>
            {
                var cellData = (sender as DevExpress.Xpf.Editors.ComboBoxEdit)?.DataContext as DevExpress.Xpf.Grid.EditGridCellData;
                var rowData = cellData?.RowData;
                var currentBusiness = (rowData?.Row as Checkable)?.Object as Business;

                if (!(currentBusiness?.Entities?.Count > 1))
                    e.Cancel = true;
            }));

            template.AddHandler(DevExpress.Xpf.Editors.BaseEdit.ValidateEvent, new DevExpress.Xpf.Editors.Validation.ValidateEventHandler((sender, e) => 
            {
                // A null value marks the cell with a warning, for example a multi-account row with
                // no pick.
                if (e.Value is null)
                {
                    e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Warning;
                    e.IsValid = false;
                }
            }));

            return new DataTemplate()
            {
                VisualTree = template
            };
        }

        private FrameworkElement GetSpinner(string message)
        {
            var spinner = new GC.Utils.WaitingDialog.ucSpinnerSwirl();

            // A null or empty message gives the bare spinner; otherwise the text sits to its right
            // with a 5-pixel gap.
            if (string.IsNullOrEmpty(message))
                return spinner;

            return new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Children =
                {
                    spinner,
                    new TextBlock()
                    {
                        Text = message,
                        VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(5, 0, 0, 0)
                    }
                }
            };
        }

        private List<DevExpress.Xpf.Grid.GridColumn> GetValidateSubscriptionExtraColumns()
        {
            // Builds new column objects on each call, since both
            // ValidateHasSeletedEntitiesAndSetupNextSlide and BuildPublicSubscriptionSlides assign
            // the result.
            var extraColumns = new List<DevExpress.Xpf.Grid.GridColumn>();

            extraColumns.Add(new DevExpress.Xpf.Grid.GridColumn()
            {
                FieldName = "KeyId",
                Header = Utils.Localization.Language.Translate(31254),
                Width = 160,
                CellTemplate = GetNameColumnTemplate(),
                AllowSorting = DevExpress.Utils.DefaultBoolean.True
            });

            return extraColumns;
        }

        /// <summary>
        /// One row on the validate slide: a tax number and its accounts as KeyId to Name.
        /// </summary>
        private class Business
        {
            private string _keyId;
            [Utils.DisplayNameLocalized(31256)]
            public string Vat { get; set; }
            /// <summary>
            /// An explicitly set value wins; otherwise the key is derived only when Entities holds
            /// exactly one entry. For example, {A1: name} gives A1, while a null, empty or
            /// two-entry map gives null; setting null brings back the derived value.
            /// </summary>
            public string KeyId
            {
                get
                {
                    if (_keyId is null)
                    {
                        if (Entities is null || Entities.Count != 1)
                            return null;
                        else
                            return Entities.First().Key;
                    }
                    else
                    {
                        return _keyId;
                    }
                }
                set
                {
                    _keyId = value;
                }
            }
            public Dictionary<string, string> Entities { get; set; }
        }

        private class HasMoreThanOneConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // True only for an IDictionary with more than one entry; null or any other type
                // gives false.
                return value is System.Collections.IDictionary dictionary && dictionary.Count > 1;
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The binding that uses this converter is OneWay, so nothing flows back.
                return null;
            }
        }
    }
}
