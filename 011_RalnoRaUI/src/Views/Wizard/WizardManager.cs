using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;

namespace RalnoRa.GC.Views.Wizard
{
    public class WizardManager : BindableBase
    {
        #region Public Methods

        public WizardManager( List<IWizardObject> slides, bool showSlideSequence = false, bool allowSlideSequenceItemLink = true )
            : this( slides, "", showSlideSequence, allowSlideSequenceItemLink )
        {
        }

        public WizardManager( List<IWizardObject> slides, string wizardTitle, bool showSlideSequence = false, bool allowSlideSequenceItemLink = true )
            : this( slides, wizardTitle, true, true, showSlideSequence, allowSlideSequenceItemLink )
        {
        }

        public WizardManager( List<IWizardObject> slides, string wizardTitle, int slideWidth, int slideHeight, bool showSlideSequence = false, bool allowSlideSequenceItemLink = true )
            : this( slides, wizardTitle, slideWidth, slideHeight, true, true, showSlideSequence, allowSlideSequenceItemLink )
        {
        }

        /// <summary>
        /// Sizes are applied only when the chained constructor managed to build the slider.
        /// </summary>
        public WizardManager( List<IWizardObject> slides, string wizardTitle, int slideWidth, int slideHeight, bool showNavigation, bool allowCancel, bool showSlideSequence = false, bool allowSlideSequenceItemLink = true )
            : this( slides, wizardTitle, showNavigation, allowCancel, showSlideSequence, allowSlideSequenceItemLink )
        {
            if( _wizardSlider != null )
                _wizardSlider.SetSlideWidthAndHeight( slideWidth, slideHeight );
        }
        #endregion Public Methods

        #region Protected Constructors

        protected WizardManager() { }

        #endregion Protected Constructors

        #region Protected Methods

        public WizardManager( List<IWizardObject> slides, string wizardTitle, bool showNavigation, bool allowCancel, bool showSlideSequence, bool allowSlideSequenceItemLink )
        {
            if( slides.Count > 0 )
            {
                _slidesToCreate = slides;

                // The sequence bar is all or nothing: one slide without a BarItem, KeyId or Title
                // clears every item collected so far and no bar is shown.
                if( showSlideSequence )
                {
                    foreach( IWizardObject slide in _slidesToCreate )
                    {
                        if( slide.BarItem != null &&
                            !string.IsNullOrEmpty( slide.BarItem.KeyId ) &&
                            !string.IsNullOrEmpty( slide.BarItem.Title ) )
                        {
                            _barItems.Add( slide.BarItem );
                        }
                        else
                        {
                            _barItems.Clear();
                            break;
                        }
                    }
                }

                // In this constructor _slide is always null on entry; the first page is created
                // eagerly so the dialog opens on it.
                if( _slide == null )
                    _slide = _slidesToCreate[ 0 ].CreateNew();

                // An empty list, or a first page that is not a FrameworkElement, leaves
                // _wizardSlider null, so Results returns null and the Button properties would
                // throw.
                if( _slide != null && _slide is FrameworkElement )
                {
                    _slidesCreated.Add( _slide );

                    // A single-page wizard shows Finish at once, with no Next button.
                    if( _slidesToCreate.Count > 1 )
                    {
                        ButtonNextVisibility = Visibility.Visible;
                        ButtonFinishVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ButtonNextVisibility = Visibility.Collapsed;
                        ButtonFinishVisibility = Visibility.Visible;
                    }

                    _wizardSlider = new WizardSlider( this, wizardTitle, showNavigation, allowCancel, _barItems, allowSlideSequenceItemLink );

                    // The first bar item is enabled and selected even when the bar is empty;
                    // SelectBarItem then receives an item that is not in _barItems.
                    if( _slidesToCreate[ 0 ].BarItem != null )
                    {
                        _slidesToCreate[ 0 ].BarItem.IsEnabled = true;
                        _wizardSlider.SelectBarItem( _slidesToCreate[ 0 ].BarItem );
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the constructor setup for a wizard built through the protected constructor, then
        /// opens the dialog modally. _barItems is never filled on this path, so no sequence bar is
        /// shown.
        /// </summary>
        protected void ShowDialog( string wizardTitle, int slideWidth = 0, int slideHeight = 0, bool showNavigation = true, bool allowCancel = true, bool allowSlideSequenceItemLink = true )
        {
            if( _slidesToCreate != null && _slidesToCreate.Count > 0 )
            {
                if( _slide == null )
                    _slide = _slidesToCreate[ 0 ].CreateNew();

                if( _slide != null && _slide is FrameworkElement )
                {
                    _slidesCreated.Add( _slide );

                    if( _slidesToCreate.Count > 1 )
                    {
                        ButtonNextVisibility = Visibility.Visible;
                        ButtonFinishVisibility = Visibility.Collapsed;
                    }
                    else
                    {
                        ButtonNextVisibility = Visibility.Collapsed;
                        ButtonFinishVisibility = Visibility.Visible;
                    }

                    _wizardSlider = new WizardSlider( this, wizardTitle, showNavigation, allowCancel, _barItems, allowSlideSequenceItemLink );
                    _wizardSlider.SetSlideWidthAndHeight( slideWidth, slideHeight );
                    _wizardSlider.ShowDialog();
                }
            }
        }

        /// <summary>PreviousSlide with the argument names some wizards give the three buttons' flags (same order).</summary>
        protected void PreviousSlide( int previous, bool back, bool completed, bool validate )
        {
            PreviousSlide( previous, back, completed, validate, null );
        }

        protected void PreviousSlide( int previous, bool showPreviousButton = true, bool showNextButton = true, bool showFinishButton = false, string keyId = null )
        {
            int current = _slidesCreated.IndexOf( _slide );
            IWizardSlide slide = null;

            if( !string.IsNullOrEmpty( keyId ) )
                slide = _slidesCreated.FirstOrDefault( x => x.KeyId == keyId );

            if( slide == null && previous >= 0 && previous < _slidesCreated.Count )
                slide = _slidesCreated[ previous ];

            if( slide != null )
            {
                _slide = slide;

                // Same rollback as NextSlide: a refused transition puts back the slide that was
                // shown before.
                if( !_wizardSlider.PreviousSlide() )
                {
                    _slide = _slidesCreated[ current ];
                    return;
                }

                ButtonPreviousVisibility = showPreviousButton ? Visibility.Visible : Visibility.Collapsed;
                ButtonNextVisibility = showNextButton ? Visibility.Visible : Visibility.Collapsed;
                ButtonFinishVisibility = showFinishButton ? Visibility.Visible : Visibility.Collapsed;

                if( _barItems.Count > 0 )
                {
                    // Going back can leave later bar items pointing at slides that no longer exist
                    // in SlidesList; those are disabled before the selection changes.
                    verifyVisualBarItems();

                    WizardBarItem barItem = getWizardBarItem( _slide.KeyId );

                    if( barItem != null )
                        _wizardSlider.SelectBarItem( barItem );
                }
            }
        }

        /// <summary>NextSlide with the argument names some wizards give the three buttons' flags (same order).</summary>
        protected void NextSlide( int next, bool back, bool async, bool validate )
        {
            NextSlide( next, back, async, validate, null );
        }

        protected void NextSlide( int next, bool showNextButton = true, bool showFinishButton = false, bool showPreviousButton = true, string keyId = null )
        {
            int current = _slidesCreated.IndexOf( _slide );
            IWizardSlide slide = null;

            // se informou um KeyId, verifica se existe no slidesCreated. Se não existir, instancia o objeto na lista de IWizardObject.
            if( !string.IsNullOrEmpty( keyId ) )
            {
                slide = _slidesCreated.FirstOrDefault( x => x.KeyId == keyId );

                if( slide == null )
                {
                    IWizardObject wizardObject = _slidesToCreate.FirstOrDefault( x => x.KeyId == keyId );

                    if( wizardObject != null )
                    {
                        slide = wizardObject.CreateNew();

                        // remove da lista todos itens que vieram em seguida do item atual.
                        for( int i = _slidesCreated.Count - 1; i > current; i-- )
                            _slidesCreated.RemoveAt( i );

                        // adicionar o slide ao final da lista
                        _slidesCreated.Add( slide );
                    }
                }
            }

            // encontrado o slide.
            if( slide != null )
            {
                _slide = slide;
                // A slide found by keyId may sit anywhere in _slidesToCreate, so next is
                // recomputed from its position; the bar item selection below depends on it.
                next = _slidesToCreate.IndexOf( getWizardObject( slide.KeyId ) );
            }
            else if( next >= 0 && next < _slidesToCreate.Count )
            {
                //verifica se o item já não foi criado antes
                if( next < _slidesCreated.Count )
                {
                    //se é do mesmo tipo, usa o objeto existente
                    if( _slidesToCreate[ next ].GetSlideType() == _slidesCreated[ next ].GetType() )
                        _slide = _slidesCreated[ next ];
                    else
                    {
                        //recria um novo item, pois o tipo não é o mesmo
                        _slide = _slidesToCreate[ next ].CreateNew();

                        // remove da lista todos itens que vieram em seguida do item atual.
                        for( int i = _slidesCreated.Count - 1; i > current; i-- )
                            _slidesCreated.RemoveAt( i );

                        // adicionar o slide ao final da lista
                        if( _slide != null && _slide is FrameworkElement )
                            _slidesCreated.Add( _slide );
                        else
                            _slide = _slidesCreated[ current ];
                    }
                }
                else
                {
                    //cria um novo item e adiciona ao fim da lista
                    _slide = _slidesToCreate[ next ].CreateNew();

                    if( _slide != null && _slide is FrameworkElement )
                        _slidesCreated.Add( _slide );
                    else
                        _slide = _slidesCreated[ current ];
                }
            }

            // Only navigate when a different slide was resolved; an unknown keyId or an
            // out-of-range index leaves _slide unchanged and nothing happens.
            if( _slide != _slidesCreated[ current ] )
            {
                // If the slider refuses the transition, restore the slide that was current so
                // _slide and the visible page stay in agreement.
                if( !_wizardSlider.NextSlide() )
                {
                    _slide = _slidesCreated[ current ];
                    return;
                }

                ButtonPreviousVisibility = showPreviousButton ? Visibility.Visible : Visibility.Collapsed;
                ButtonNextVisibility = showNextButton ? Visibility.Visible : Visibility.Collapsed;
                ButtonFinishVisibility = showFinishButton ? Visibility.Visible : Visibility.Collapsed;

                // next is -1 when a slide found by keyId has no matching definition, and indexing
                // with it would throw here.
                if( _barItems.Count > 0 && _slidesToCreate[ next ].BarItem != null )
                    _wizardSlider.SelectBarItem( _slidesToCreate[ next ].BarItem );
            }
        }

        /// <summary>
        /// Waits on a worker thread for the current slide animation to finish, then moves forward;
        /// RunWorkerCompleted runs RequestNextSlide on the thread that started the worker, normally
        /// the UI thread.
        /// </summary>
        protected void GotoNextSlide()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += ( object sender, DoWorkEventArgs e ) =>
                {
                    Slider.WaitForSliding();
                };
            bw.RunWorkerCompleted += ( object sender, RunWorkerCompletedEventArgs e ) =>
                {
                    RequestNextSlide();
                };
            bw.RunWorkerAsync();
        }

        #region WizardBarItem Methods

        protected WizardBarItem getWizardBarItem( string keyId )
        {
            return _barItems.FirstOrDefault( x => x.KeyId == keyId );
        }

        #endregion WizardBarItem Methods

        #region IWizardObject Methods

        protected IWizardObject getWizardObject( string keyId )
        {
            return _slidesToCreate.FirstOrDefault( x => x.KeyId == keyId );
        }

        #endregion IWizardObject Methods

        #region IWizardSlide Methods

        protected IWizardSlide getWizardSlide( string keyId )
        {
            return _slidesCreated.FirstOrDefault( x => x.KeyId == keyId );
        }

        #endregion IWizardSlide Methods

        #endregion Protected Methods

        #region Public Properties

        public IWizardSlide Slide
        {
            get { return _slide; }
        }

        public Visibility ButtonPreviousVisibility { get; set; }

        public Visibility ButtonNextVisibility { get; set; }

        public Visibility ButtonFinishVisibility { get; set; }

        public Button ButtonPrevious
        {
            get { return _wizardSlider.ButtonPrevious; }
        }

        public Button ButtonNext
        {
            get { return _wizardSlider.ButtonNext; }
        }

        public Button ButtonFinish
        {
            get { return _wizardSlider.ButtonFinish; }
        }

        public Button ButtonCancel
        {
            get { return _wizardSlider.ButtonCancel; }
        }
        public List<IWizardSlide> SlidesList
        {
            get { return _slidesCreated; }
        }
        public List<IWizardObject> ObjectsList
        {
            get { return _slidesToCreate; }
        }

        #endregion Public Properties

        #region Protected Properties

        protected WizardSlider Slider
        {
            get { return _wizardSlider; }
        }

        protected ObservableCollection<WizardBarItem> BarItems
        {
            get { return _barItems; }
        }

        protected IWizardSlide SetSlide
        {
            set { _slide = value; }
        }

        protected StackPanel NavigationPanel
        {
            get { return _wizardSlider.NavigationPanel; }
        }
        protected StackPanel ExtraPanel
        {
            get { return _wizardSlider.ExtraPanel; }
        }

        #endregion Protected Properties

        #region Public Methods

        /// <summary>
        /// Opens the dialog modally and returns one result per created slide when it is confirmed;
        /// returns null when it is cancelled, the slider was never built, or showing the dialog
        /// throws, in which case the window is closed as well as possible.
        /// </summary>
        public List<object> Results()
        {
            if( _wizardSlider != null )
            {
                try
                {
                    _wizardSlider.ShowDialog();

                    if( _wizardSlider.DialogResult.GetValueOrDefault() )
                    {
                        return GetResults();
                    }
                }
                catch( Exception )
                {
                    try
                    {
                        if( _wizardSlider != null )
                        {
                            _wizardSlider.Close();
                        }
                    }
                    catch { }
                }
            }

            return null;
        }

        /// <summary>
        /// Results follow the order of SlidesList, the path actually visited, not the order of
        /// ObjectsList. For example, with definitions A,B,C and a jump from A to C by keyId, the
        /// result holds A and C.
        /// </summary>
        public List<object> GetResults()
        {
            List<object> results = null;

            if( _wizardSlider != null && _slidesCreated != null )
            {
                if( _wizardSlider.DialogResult.GetValueOrDefault() )
                {
                    results = new List<object>();

                    foreach( IWizardSlide slide in _slidesCreated )
                    {
                        results.Add( slide.Result );
                    }
                }
            }

            return results;
        }

        public virtual void RequestPreviousSlide()
        {
            // Back means the previous entry in SlidesList, not in ObjectsList; on the first slide
            // this gives -1 and PreviousSlide does nothing.
            BarItemRequestPreviousSlide( _slidesCreated.IndexOf( _slide ) - 1 );
        }

        public virtual void BarItemRequestPreviousSlide( int index )
        {
            // The Previous button is hidden only when the target is the first slide.
            bool showPreviousButton = index != 0;

            PreviousSlide( index, showPreviousButton );
        }

        public virtual void RequestNextSlide()
        {
            // Forward is based on the current slide's position in ObjectsList; if the current
            // KeyId is not found, IndexOf gives -1 and the target becomes 0.
            BarItemRequestNextSlide( _slidesToCreate.IndexOf( getWizardObject( _slide.KeyId ) ) + 1 );
        }

        public virtual void BarItemRequestNextSlide( int index )
        {
            // For example, with 4 definitions, index 3 shows Finish in place of Next.
            bool showFinishButton = index == _slidesToCreate.Count - 1;
            bool showNextButton = !showFinishButton;

            NextSlide( index, showNextButton, showFinishButton, true );
        }

        public virtual void SlideLoaded() { }

        public virtual void WizardStarted() { }

        public virtual bool OnWizarFinish()
        {
            return true;
        }

        public virtual bool OnClose( bool cancelButton = false )
        {
            return true;
        }

        #endregion Public Methods

        #region Private Fields

        private WizardSlider _wizardSlider;
        private ObservableCollection<WizardBarItem> _barItems = new ObservableCollection<WizardBarItem>();
        private List<IWizardObject> _slidesToCreate = new List<IWizardObject>();
        private List<IWizardSlide> _slidesCreated = new List<IWizardSlide>();
        private IWizardSlide _slide;
        private bool _showPreviousButton;
        private bool _showNextButton;
        private bool _showFinishButton;

        #endregion Private Fields

        #region Private Methods

        /// <summary>
        /// Disables bar items whose slide is no longer in SlidesList; it never enables items again,
        /// that happens elsewhere when an item is selected.
        /// </summary>
        protected void verifyVisualBarItems()
        {
            if( _barItems != null && _barItems.Count > 0 )
            {
                for( int i = 0; i < _barItems.Count; i++ )
                {
                    if( getWizardSlide( _barItems[ i ].KeyId ) == null )
                        _barItems[ i ].IsEnabled = false;
                }
            }
        }

        #endregion Private Methods
    }
}
