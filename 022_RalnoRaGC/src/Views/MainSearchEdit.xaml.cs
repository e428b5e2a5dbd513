/*
 * Search box with a drop-down of results that waits for a pause in typing before searching. Each
 * text change restarts a one-shot 800 ms timer; when it fires, Refrhes runs the search on the UI
 * thread, keeps every hit in _allResults, shows the hits matching the selected type filter in
 * SearchResults, rebuilds one filter entry per result type, and the popup is opened. The filter
 * command re-filters _allResults without searching again. Picking a result hands it to its card
 * factory or the command broker, and closing the popup clears the text, the filter and all lists.
 */
using DevExpress.Xpf.Editors;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using RalnoRa.Framework;
using RalnoRa.Framework.Search;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for MainSearchEdit.xaml
    /// </summary>
    public partial class MainSearchEdit : ComboBoxEdit
    {
        private Timer _timer;
        private int _waitTime = 800; // Timer Waittime in miliseconds
        private bool _isTimerRuning;
        /// <summary>
        /// Unfiltered hits of the last search; SearchResults holds a subset of them, so changing
        /// the type filter needs no new search.
        /// </summary>
        private List<SearchResult> _allResults;
        
        public static DependencyProperty SearchResultsProperty = DependencyProperty.Register("SearcResults", 
            typeof(ObservableCollection<SearchResult>), typeof(MainSearchEdit));

        public ObservableCollection<SearchResult> SearchResults
        {
            get { return (ObservableCollection<SearchResult>)GetValue(SearchResultsProperty); }
            set { SetValue(SearchResultsProperty, value); }
        }

        public static DependencyProperty SearchResultTypesProperty = DependencyProperty.Register("SearchResultTypes",
          typeof(ObservableCollection<SearchResultFilter>), typeof(MainSearchEdit));
       
        public ObservableCollection<SearchResultFilter> SearchResultFilter
        {
            get { return (ObservableCollection<SearchResultFilter>)GetValue(SearchResultTypesProperty); }
            set { SetValue(SearchResultTypesProperty, value); }
        }

        public DelegateCommand<CommandParameter> FilterByTypeCommand { get; set; }

        private SearchResultFilter _selectedFilter;
        public SearchResultFilter SelectedFilter
        {
            get { return _selectedFilter; }
            set
            {
                _selectedFilter = value;
            }
        }



        /// <summary>
        /// Search Control on the Main Window ribbon in full version
        /// </summary>
        public MainSearchEdit()
        {
            FilterByTypeCommand = new DelegateCommand<CommandParameter>("SearchResulFilterByTypeCommand", OnFilterByTypeCommand);

            ItemTemplateSelector = new SearchEditItemTemplateSelector();

            EditValueChanged += OnEditValueChanged;
            Unloaded += OnUnloaded;
            SelectedIndexChanged += OnSelectedIndexChanged;
            // Closing the popup resets the filter, both result lists, the filter entries and the
            // typed text, so the next search starts unfiltered.
            PopupClosed += (a, b) =>
            {
                _selectedFilter = null;
                _allResults.Clear();
                SearchResults.Clear();
                if (SearchResultFilter != null) SearchResultFilter.Clear();
                Clear();
            };

            var key = "TopArearTemplate";

            if (App.Current.Resources.Contains(key))
            {
                PopupTopAreaTemplate = App.Current.Resources[key] as System.Windows.Controls.ControlTemplate;
            }

            // AutoReset false makes the timer fire once per start; Elapsed is raised on a
            // thread-pool thread, hence the dispatcher calls in the handlers.
            _timer = new Timer();
            _timer.Interval = _waitTime;
            _timer.AutoReset = false;
            _timer.Elapsed += OnTimerElapsed;

            // Binds SearchResults two-way to the control's ItemsSource, so the collection filled
            // by the search is what the drop-down lists.
            SetBinding(SearchResultsProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath("ItemsSource"),
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                Mode = BindingMode.TwoWay
            });

            InitializeComponent();
            
            

            // Assigned after InitializeComponent; through the binding above it becomes the
            // ItemsSource.
            SearchResults = new ObservableCollection<SearchResult>();
            _allResults = new List<SearchResult>();

            

        }

        /// <summary>
        /// Acts only on SearchResult items whose result type has a card factory; items without one
        /// are ignored.
        /// </summary>
        private void OnSelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            if (SelectedItem is SearchResult)
            {
                var model = SelectedItem as SearchResult;

                //Allow the card factory to handle the click/action.
                var cardFactory = Services.SearchItemCardFactoryService.GetService(model.ResultType);

                if (cardFactory != null)
                {
                    //We have special treatment for SearchableCommands as we can short circuit this way
                    if (model.ResultType == typeof(SearchableCommand))
                    {
                        // A SearchableCommand result is run through CommandBroker with its Id and
                        // Parameter, bypassing the factory's command.
                        var command = model.Result as SearchableCommand;
                        CommandBroker.Execute(command.Id, command.Parameter);
                    }
                    else
                    {
                        var command = cardFactory.GetDelegateCommand();

                        if (command != null)
                        {
                            // Clearing the text and results is queued on the dispatcher, so it
                            // runs after this handler has returned.
                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                Clear();
                                SearchResults.Clear();
                            }));
                            
                            // The parameter carries the result type, with the found object in
                            // ExtraData.
                            var par = new CommandParameter(model.ResultType);
                            par.ExtraData = model.Result;
                            command.Execute(par);
                        }
                    }

                    
                }
            }

        }

        /// <summary>
        /// Stops the timer if a search is pending and disposes it, then detaches the text-change
        /// and unload handlers.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            if (_isTimerRuning)
            {
                _timer.Stop();
            }
            _timer.Dispose();

            Unloaded -= OnUnloaded;
            EditValueChanged -= OnEditValueChanged;
        }

        /// <summary>
        /// Null or blank text starts no search, though a pending one keeps running. Stop then Start
        /// restarts the 800 ms wait, so typing "a", "ab", "abc" with short pauses runs a single
        /// search, 800 ms after the last key.
        /// </summary>
        private void OnEditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (e.NewValue == null) return;
            if (string.IsNullOrWhiteSpace(e.NewValue.ToString())) return;

            _timer.Stop();
            _timer.Start();
            _isTimerRuning = true;
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Runs on the timer thread; Refrhes queues its work on the dispatcher and the popup
            // opening is queued behind it, so the popup opens after the results are filled.
            _isTimerRuning = false;
            Refrhes();
            Dispatcher.BeginInvoke((Action)(() => { if (!IsPopupOpen)
                    OpenPopupCommand.Execute(null); }));

           
        }

        /// <summary>
        /// Queues the search on the UI thread and reads EditValue there; blank text leaves the
        /// previous results in place. Missing collections are created and existing ones cleared
        /// before refilling.
        /// </summary>
        public void Refrhes()
        {
            Dispatcher.BeginInvoke((Action)(() =>
           {
               if (EditValue == null) return;
               if (string.IsNullOrWhiteSpace(EditValue.ToString())) return;
               if (_allResults == null) _allResults = new List<SearchResult>();
               if (_allResults.Count > 0) _allResults.Clear();

               if (SearchResults == null) SearchResults = new ObservableCollection<SearchResult>();
               if (SearchResults.Count > 0) SearchResults.Clear();

               if (SearchResultFilter == null) SearchResultFilter = new ObservableCollection<SearchResultFilter>();
               if (SearchResultFilter.Count > 0) SearchResultFilter.Clear();

               var searchResults = SearchEngineManager.Search(EditValue.ToString());

               // Every hit goes into _allResults; SearchResults gets all of them when no filter is
               // selected, otherwise only hits whose ResultType equals the filter's Type.
               for (int i = 0; i < searchResults.Count; i++)
               {
                   _allResults.Add(searchResults[i]);

                   if (_selectedFilter != null)
                   {
                       if (searchResults[i].ResultType == _selectedFilter.Type) SearchResults.Add(searchResults[i]);
                   }
                   else
                   {
                       SearchResults.Add(searchResults[i]);
                   }
               }


               // Filter entries come from all hits, not just the shown ones. Example: hits of
               // types A, A, B with filter B give three in _allResults, one in SearchResults, and
               // entries A with IsCurrenFilter false and B with true; with no filter both flags
               // stay null.
               foreach (var type in _allResults.Select(x => x.ResultType).Distinct().ToList())
               {
                   var filter = new SearchResultFilter();
                   filter.Type = type;

                   if (_selectedFilter != null)
                   {
                       filter.IsCurrenFilter = _selectedFilter.Type == type;
                   }

                   // The display name is the ClassTranslation attribute's PluralName, looked up
                   // with inheritance, else the type's full name.
                   var valuedom = type.GetCustomAttributes(typeof(ClassTranslation), true).FirstOrDefault() as ClassTranslation;
                   if (valuedom != null)
                   {
                       filter.Name = valuedom.PluralName;
                   }
                   else
                   {
                       filter.Name = type.ToString();
                   }
                   SearchResultFilter.Add(filter);
               }
           }));
        }

        /// <summary>
        /// A parameter whose ExtraData is a SearchResultFilter selects that type; anything else,
        /// including null, removes the filter. The chosen filter also applies to the next Refrhes.
        /// </summary>
        private void OnFilterByTypeCommand(CommandParameter obj)
        {
            if (obj != null && obj.ExtraData is SearchResultFilter)
            {
                _selectedFilter = obj.ExtraData as SearchResultFilter;

                Dispatcher.BeginInvoke((Action)(() =>
                {
                    SearchResults.Clear();

                    foreach (var item in _allResults)
                    {
                        if (item.ResultType == _selectedFilter.Type) SearchResults.Add(item);
                    }
                }));
            }
            else
            {
                _selectedFilter = null;

                Dispatcher.BeginInvoke((Action)(() =>
                    {
                        SearchResults.Clear();

                        foreach (var item in _allResults)
                        {
                            SearchResults.Add(item);
                        }
                    }));
            }
        }



    }
}
