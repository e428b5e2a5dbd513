/*
 * A DevExpress text editor with a search button that looks up a record by the key typed into it
 * and shows that record's description. Three modes are chosen in this order: SearchExtraTable,
 * then SearchDynamicReport, then plain entity lookup. Each mode has a search method, a validate
 * method and a describe method, and the dispatchers EventSearchClick, ValidateValue and
 * SetDescription pick among them with that same precedence. A search is started by the button, by
 * Enter on an empty or zero value, or by Ctrl+Enter for a search filtered by the current text.
 * Results land in ReturnEntity, ReturnEntityList, Text or EditValue, and EntityDescription. Losing
 * focus validates the value and refreshes the description, and most steps first reload their bound
 * inputs through UpdateBindings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using Clipboard = System.Windows.Clipboard;
using DataFormats = System.Windows.DataFormats;
using IDataObject = System.Windows.IDataObject;
using Keyboard = System.Windows.Input.Keyboard;

namespace RalnoRa.GC.Utils
{
    public class TextButtonBoxSearch : TextButtonBox
    {
        /// <summary>
        /// Name of the key property read by reflection from a found record. Its value, as a string,
        /// is written to Text and compared against Text during validation and description lookup.
        /// Entity search does nothing while this is null.
        /// </summary>
        public static DependencyProperty EntityFieldProperty = DependencyProperty.Register( "EntityField", typeof( string ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Name of the property whose value fills EntityDescription. While it is null, entity
        /// validation is skipped and SetEntityDescription only clears the description.
        /// </summary>
        public static DependencyProperty EntityDescriptionFieldProperty = DependencyProperty.Register( "EntityDescriptionField", typeof( string ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Output shown as the description. Searches, validation and the describe methods write it,
        /// and most failed lookups clear it.
        /// </summary>
        public static DependencyProperty EntityDescriptionProperty = DependencyProperty.Register( "EntityDescription", typeof( string ), typeof( TextButtonBoxSearch ) );
        public static DependencyProperty CurrentEntityProperty = DependencyProperty.Register( "CurrentEntity", typeof( object ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Fallback record source, used when Presenter is null. The runtime type of its first item
        /// decides which properties are looked up.
        /// </summary>
        public static DependencyProperty GlobalListProperty = DependencyProperty.Register( "GlobalList", typeof( IEnumerable<object> ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Record source for entity mode, through BaseType and GetAll, and for extra-table mode
        /// when it is an ExtraFieldsRegistryPresenter. It takes priority over GlobalList.
        /// </summary>
        public static DependencyProperty PresenterProperty = DependencyProperty.Register( "Presenter", typeof( PresenterBase ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Forwarded to Search.FindMultiple only on the Presenter path, not for GlobalList
        /// searches.
        /// </summary>
        public static DependencyProperty CachedProperty = DependencyProperty.Register( "Cached", typeof( Boolean ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Forwarded to Search.FindMultiple on both entity-search paths.
        /// </summary>
        public static DependencyProperty NewEntityButtonVisibleProperty = DependencyProperty.Register( "NewEntityButtonVisible", typeof( Boolean ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Bubbling event. The constructor subscribes ValidateEntity to it, so raising it on this
        /// control runs VerifyEntityValue.
        /// </summary>
        public static readonly RoutedEvent ValidateEntityEventProperty = EventManager.RegisterRoutedEvent( "ValidateEntityEvent", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Record chosen by the last search or resolved by validation or description lookup.
        /// SetEntityDescription reuses it while its key still matches, and the extra-table search
        /// uses it to preselect an item.
        /// </summary>
        public static DependencyProperty ReturnEntityProperty = DependencyProperty.Register( "ReturnEntity", typeof( object ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Full result list of the last entity search. Only SearchEntityEvent sets it, and it
        /// clears it at the start of each such search.
        /// </summary>
        public static DependencyProperty ReturnEntityListProperty = DependencyProperty.Register( "ReturnEntityList", typeof( IList ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Defaults to true through its metadata. When false, Ctrl+Enter falls through to the plain
        /// Enter handling.
        /// </summary>
        public static DependencyProperty AllowFilteredSearchProperty = DependencyProperty.Register( "AllowFilteredSearch", typeof( bool ), typeof( TextButtonBoxSearch ), new PropertyMetadata( true ) );
        /// <summary>
        /// Lets a text of "0" open the search on Enter even when the mask is not numeric. It also
        /// lets "0" pass extra-table validation when there is no presenter.
        /// </summary>
        public static DependencyProperty SearchWhenZeroProperty = DependencyProperty.Register( "SearchWhenZero", typeof( bool ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Mode flag checked before SearchDynamicReport in every dispatcher: search, validate and
        /// describe.
        /// </summary>
        public static DependencyProperty SearchExtraTableProperty = DependencyProperty.Register( "SearchExtraTable", typeof( bool ), typeof( TextButtonBoxSearch ) );
        public static DependencyProperty SearchDynamicReportProperty = DependencyProperty.Register( "SearchDynamicReport", typeof( bool ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Key passed to DynamicReportPresenter.Get to load the report definition for a
        /// dynamic-report search.
        /// </summary>
        public static DependencyProperty DynamicReportGuidProperty = DependencyProperty.Register( "DynamicReportGuid", typeof( string ), typeof( TextButtonBoxSearch ) );
        /// <summary>
        /// Allows the search to open on Enter when the text is empty.
        /// </summary>
        public static DependencyProperty SearchWhenNullProperty = DependencyProperty.Register( "SearchWhenNull", typeof( bool ), typeof( TextButtonBoxSearch ) );

        public TextButtonBoxSearch()
        {
            // Wires the base button click to an unfiltered search, since its sender is not a bool.
            // Every EditValue change goes to the active mode's description refresh, and
            // ValidateEntityEvent goes to entity validation.
            EventButtonClick += EventSearchClick;
            EditValueChanged += SetDescription;
            ValidateEntityEvent += ValidateEntity;
            // Set as a local value here, overriding the registered default of false. Empty-text
            // Enter therefore searches unless markup or code turns it off.
            SearchWhenNull = true;
        }

        public string EntityField
        {
            get
            {
                return (string)GetValue( EntityFieldProperty );
            }
            set
            {
                SetValue( EntityFieldProperty, value );
            }
        }

        public string EntityDescriptionField
        {
            get
            {
                return (string)GetValue( EntityDescriptionFieldProperty );
            }
            set
            {
                SetValue( EntityDescriptionFieldProperty, value );
            }
        }

        public string EntityDescription
        {
            get
            {
                return (string)GetValue( EntityDescriptionProperty );
            }
            set
            {
                SetValue( EntityDescriptionProperty, value );
            }
        }

        public object CurrentEntity
        {
            get
            {
                return GetValue( CurrentEntityProperty );
            }
            set
            {
                SetValue( CurrentEntityProperty, value );
            }
        }

        public IEnumerable<object> GlobalList
        {
            get
            {
                return (IEnumerable<object>)GetValue( GlobalListProperty );
            }
            set
            {
                SetValue( GlobalListProperty, value );
            }
        }

        public PresenterBase Presenter
        {
            get
            {
                return (PresenterBase)GetValue( PresenterProperty );
            }
            set
            {
                SetValue( PresenterProperty, value );
            }
        }

        public bool Cached
        {
            get
            {
                return (bool)GetValue( CachedProperty );
            }
            set
            {
                SetValue( CachedProperty, value );
            }
        }

        public bool NewEntityButtonVisible
        {
            get
            {
                return (bool)GetValue( NewEntityButtonVisibleProperty );
            }
            set
            {
                SetValue( NewEntityButtonVisibleProperty, value );
            }
        }

        public event RoutedEventHandler ValidateEntityEvent
        {
            add => AddHandler( ValidateEntityEventProperty, value );
            remove => RemoveHandler( ValidateEntityEventProperty, value );
        }

        public object ReturnEntity
        {
            get
            {
                return GetValue( ReturnEntityProperty );
            }
            set
            {
                SetValue( ReturnEntityProperty, value );
            }
        }

        public IList ReturnEntityList
        {
            get
            {
                return (IList)GetValue( ReturnEntityListProperty );
            }
            set
            {
                SetValue( ReturnEntityListProperty, value );
            }
        }

        public bool AllowFilteredSearch
        {
            get
            {
                return (bool)GetValue( AllowFilteredSearchProperty );
            }
            set
            {
                SetValue( AllowFilteredSearchProperty, value );
            }
        }

        public bool SearchWhenZero
        {
            get
            {
                return (bool)GetValue( SearchWhenZeroProperty );
            }
            set
            {
                SetValue( SearchWhenZeroProperty, value );
            }
        }

        public bool SearchExtraTable
        {
            get
            {
                return (bool)GetValue( SearchExtraTableProperty );
            }
            set
            {
                SetValue( SearchExtraTableProperty, value );
            }
        }

        public bool SearchDynamicReport
        {
            get
            {
                return (bool)GetValue( SearchDynamicReportProperty );
            }
            set
            {
                SetValue( SearchDynamicReportProperty, value );
            }
        }

        public string DynamicReportGuid
        {
            get
            {
                return (string)GetValue( DynamicReportGuidProperty );
            }
            set
            {
                SetValue( DynamicReportGuidProperty, value );
            }
        }

        public bool SearchWhenNull
        {
            get
            {
                return (bool)GetValue( SearchWhenNullProperty );
            }
            set
            {
                SetValue( SearchWhenNullProperty, value );
            }
        }

        protected override void OnTextChanged( string oldText, string text )
        {
            base.OnTextChanged( oldText, text );
        }

        protected override void OnLostKeyboardFocus( KeyboardFocusChangedEventArgs e )
        {
            // Checa se valor está correto e atualiza descrição
            base.OnLostKeyboardFocus( e );
            String error;
            // Only a value that passes the active mode's check refreshes the description; on
            // failure the old description stays. SetEntityDescription resolves nothing while
            // keyboard focus is within the control, which is why the refresh is triggered here.
            if ( ValidateValue( out error ) )
            {
                SetDescription( this, null );
            }
        }

        protected override void OnPreviewKeyDown( KeyEventArgs e )
        {
            // Ctrl+Enter, with Control as the only modifier, runs a search filtered by Text when
            // there is text and AllowFilteredSearch is set. Passing true as the sender is how
            // EventSearchClick tells this apart from an unfiltered request. With empty text, or
            // with Shift also held, the key goes to the plain Enter branch below.
            if ( e.Key == Key.Return && Keyboard.Modifiers == ModifierKeys.Control && !String.IsNullOrEmpty( Text ) && AllowFilteredSearch )
            {
                e.Handled = true;
                EventSearchClick( true, null );
                return;
            }
            else if ( e.Key == Key.Return )
            {
                // Plain Enter opens an unfiltered search for empty text when SearchWhenNull is
                // set, or for "0" under a numeric mask or with SearchWhenZero. Example: Text "0"
                // with a non-numeric mask and SearchWhenZero false opens no search, so focus moves
                // on unless IgnoreEnterKey is set.
                if ( (String.IsNullOrEmpty( Text ) && SearchWhenNull) || (Text == "0" && (MaskType == MaskType.Numeric || SearchWhenZero)) )
                {
                    e.Handled = true;
                    EventSearchClick( null, e );
                }
                else if ( !IgnoreEnterKey )
                {
                    e.Handled = true;
                    Utils.FocusNext();
                }
                // After either path, a still-missing description triggers the entity description
                // lookup, whatever mode is active.
                if ( EntityDescription == null )
                {
                    SetEntityDescription();
                }
            }
        }

        /// <summary>
        /// Pulls the current source values of seven properties into this control before they are
        /// read, so a search or check uses what the bindings hold now. Properties without a binding
        /// are skipped. ReturnEntity, ReturnEntityList and the mode flags are not refreshed here.
        /// </summary>
        void UpdateBindings()
        {
            BindingExpression be = GetBindingExpression( EntityFieldProperty );

            if ( be != null )
            {
                be.UpdateTarget();
            }

            be = GetBindingExpression( EntityDescriptionFieldProperty );

            if ( be != null )
            {
                be.UpdateTarget();
            }

            be = GetBindingExpression( EntityDescriptionProperty );

            if ( be != null )
            {
                be.UpdateTarget();
            }

            be = GetBindingExpression( PresenterProperty );

            if ( be != null )
            {
                be.UpdateTarget();
            }

            be = GetBindingExpression( CachedProperty );

            if ( be != null )
            {
                be.UpdateTarget();
            }

            be = GetBindingExpression( CurrentEntityProperty );

            if ( be != null )
            {
                be.UpdateTarget();
            }

            be = GetBindingExpression( GlobalListProperty );

            if ( be != null )
            {
                be.UpdateTarget();
            }
        }

        /// <summary>
        /// Starts an unfiltered search from code. The search may move focus, for example through
        /// FocusNext, so the element focused beforehand is captured and focused again afterwards.
        /// Text is pushed to its source between those two steps.
        /// </summary>
        public void OnButtonClick()
        {
            IInputElement focusedElement = Keyboard.FocusedElement;
            EventSearchClick( null, null );
            //Atualiza aqui o biding se for não atualizado em tempo real
            BindingExpression be = GetBindingExpression( TextEdit.TextProperty );

            if ( be != null )
            {
                be.UpdateSource();
            }

            if ( focusedElement != null )
            {
                focusedElement.Focus();
            }
        }

        void EventSearchClick( object sender, RoutedEventArgs e )
        {
            // The sender doubles as a flag. Only a boxed true requests a search filtered by Text;
            // the button's own sender, or null, gives an unfiltered search with no search string.
            if ( sender != null && sender is bool && (bool)sender )
            {
                if ( SearchExtraTable )
                {
                    SearchExtraTableEvent( Text );
                }
                else if ( SearchDynamicReport )
                {
                    SearchDynamicReportEvent( Text );
                }
                else
                {
                    SearchEntityEvent( Text );
                }
            }
            else
            {
                if ( SearchExtraTable )
                {
                    SearchExtraTableEvent();
                }
                else if ( SearchDynamicReport )
                {
                    SearchDynamicReportEvent();
                }
                else
                {
                    SearchEntityEvent();
                }
            }
        }

        void SearchEntityEvent( String searchString = null )
        {
            UpdateBindings();

            // Results of an earlier search are cleared first, so a search that finds nothing
            // leaves both outputs null.
            ReturnEntity = null;
            ReturnEntityList = null;

            if ( EntityField != null )
            {
                Type t = null;
                IList list = null;

                // Presenter wins over GlobalList. The element type comes from Presenter.BaseType,
                // or from the runtime type of the first GlobalList item.
                if ( Presenter != null )
                {
                    t = Presenter.BaseType;
                    list = Search.FindMultiple( Presenter, searchString, NewEntityButtonVisible, Cached );
                }
                else if ( GlobalList != null && GlobalList.Count() > 0 )
                {
                    t = GlobalList.First().GetType();
                    list = Search.FindMultiple( GlobalList, searchString, NewEntityButtonVisible );
                }

                // Only the first item of a non-empty result is taken as the choice. If EntityField
                // is not a property of the element type, nothing is set at all.
                if ( t != null && list != null && list.Count > 0 )
                {
                    PropertyInfo pi = t.GetProperty( EntityField );

                    if ( pi != null )
                    {
                        ReturnEntity = list[ 0 ];
                        if ( ReturnEntity != null )
                        {
                            var val = pi.GetValue( ReturnEntity, null );

                            // Example: with EntityField "Code" and EntityDescriptionField "Name",
                            // a chosen item with Code 12 and Name "Blue" sets Text to "12" and
                            // EntityDescription to "Blue". Focus then moves on unless
                            // IgnoreEnterKey is set. A null key leaves Text and the description
                            // unchanged, but ReturnEntity and ReturnEntityList are still set.
                            if ( val != null )
                            {
                                Text = val.ToString();

                                if ( EntityDescriptionField != null )
                                {
                                    PropertyInfo pid = t.GetProperty( EntityDescriptionField );
                                    // If the description property does not exist,
                                    // EntityDescription keeps its previous value; a null property
                                    // value clears it.
                                    if ( pid != null )
                                    {
                                        var valid = pid.GetValue( ReturnEntity, null );
                                        if ( valid != null )
                                        {
                                            EntityDescription = valid.ToString();
                                        }
                                        else
                                        {
                                            EntityDescription = null;
                                        }
                                    }
                                }

                                if ( !IgnoreEnterKey )
                                {
                                    Utils.FocusNext();
                                }
                            }
                        }

                        if ( list != null )
                        {
                            ReturnEntityList = list;
                        }
                    }
                }
            }

        }

        void SearchExtraTableEvent( String searchString = null )
        {
            UpdateBindings();

            // Extra-table mode needs an ExtraFieldsRegistryPresenter. Any other presenter, or
            // none, only shows a warning with translated texts. If GetEntity returns false,
            // nothing happens.
            if ( Presenter != null && Presenter is ExtraFieldsRegistryPresenter )
            {
                ExtraFieldsRegistryPresenter efrp = (ExtraFieldsRegistryPresenter)Presenter;
                Object entity;
                Type type;
                if ( efrp.GetEntity( out entity, out type ) )
                {
                    // Only a type whose immediate base is XDfreeBE takes this branch. The branch
                    // always returns, so the generic table lookup below never runs for such a
                    // type.
                    if ( type.BaseType.Equals( typeof( XDfreeBE ) ) )
                    {
                        XDfreePresenter xfp = new XDfreePresenter( type.Name );
                        XDfreeBE itemFocused = null;
                        // The previous pick is preselected only if it is an ExtraFieldsRegistry
                        // for the same field name with a positive Id. Otherwise a new item from
                        // XDfreeBE.CreateNew is the starting point.
                        if ( ReturnEntity != null && ReturnEntity is ExtraFieldsRegistry && ((ExtraFieldsRegistry)ReturnEntity).FieldName == type.Name && ((ExtraFieldsRegistry)ReturnEntity).Id > 0 )
                        {
                            itemFocused = xfp.GetXDfreeById( ((ExtraFieldsRegistry)ReturnEntity).Id );
                        }
                        if ( itemFocused == null )
                        {
                            itemFocused = XDfreeBE.CreateNew( type.Name );
                        }

                        var result = Search.FindEntity( xfp, itemFocused, true, searchString );

                        // The pick is wrapped as an ExtraFieldsRegistry marked IsXDfree, carrying
                        // only the Id and the field name. Text is not changed here, and a null
                        // result keeps the previous ReturnEntity.
                        if ( result != null )
                        {
                            XDfreeBE value = (XDfreeBE)result;
                            ReturnEntity = new ExtraFieldsRegistry
                            {
                                Id = value.Id,
                                IsXDfree = true,
                                FieldName = type.Name
                            };
                            EntityDescription = value.Name;
                            return;
                        }
                        else
                        {
                            return;
                        }
                    }

                    // For other tables the key names come from the type. When an entity exists,
                    // its current key values are passed along to GetValues as well.
                    String[] keys = type.GetKeys().ToArray();
                    Object[] values = null;
                    if ( entity != null )
                    {
                        values = type.GetKeysValues( entity );
                    }

                    var value1 = efrp.GetValues( keys, values );
                    IEnumerable<Column> columns = efrp.GetColumns( type );

                    // Rows are offered with the columns from GetColumns and converted by
                    // DataRowViewToExtraFieldsRegistry. Only a non-null result replaces
                    // ReturnEntity, and Text is left as it is.
                    var result1 = Search.GetRegistry( value1, typeof( ExtraFieldsRegistry ), columns, new DataRowViewToExtraFieldsRegistry(), searchString );
                    if ( result1 != null )
                    {
                        ReturnEntity = result1;
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage( ViewMessageImage.Warning, Language.Translate( 33860 ), Language.Translate( 33862 ) );
            }
        }

        void SearchDynamicReportEvent( String searchString = null )
        {
            UpdateBindings();

            // The report definition is loaded by DynamicReportGuid and refreshed before the
            // search, so its rows are current. A missing definition ends the search with no
            // message.
            DynamicReportData value1 = new DynamicReportPresenter().Get( DynamicReportGuid );
            if ( value1 != null )
            {
                var report = new DynamicReport( value1 );
                if ( report != null )
                {
                    report.Refresh();
                    var result1 = Search.GetRegistry( report, searchString );
                    if ( result1 != null )
                    {
                        // Unlike the other modes, the pick goes to EditValue. When that value
                        // changes it raises EditValueChanged and so SetDescription, which in this
                        // mode clears EntityDescription.
                        EditValue = result1;
                    }
                }
            }
        }

        bool ValidateValue( out String error )
        {
            // Uses the same mode precedence as EventSearchClick and SetDescription. A control with
            // both mode flags set therefore searches, validates and describes as an extra table.
            if ( SearchExtraTable )
            {
                return VerifyExtraTableValue( out error );
            }
            else if ( SearchDynamicReport )
            {
                return VerifyDynamicReportValue( out error );
            }
            else
            {
                return VerifyEntityValue( out error );
            }
        }

        /// <summary>
        /// Always runs the entity check, whatever mode is set, and drops both the result and the
        /// error. Only its side effects on ReturnEntity, EntityDescription and the Text source
        /// remain.
        /// </summary>
        void ValidateEntity( object sender, RoutedEventArgs e )
        {
            String error;
            VerifyEntityValue( out error );
        }

        /// <summary>
        /// Returns true when the check does not apply (EntityField, Presenter,
        /// EntityDescriptionField or GlobalList missing). Matching is by string equality of the key property
        /// against Text, and only against GlobalList. With no match, the text binding is pushed to
        /// its source and the method returns false. A list item with a null key never matches.
        /// </summary>
        bool VerifyEntityValue( out String error )
        {
            // error is never set to anything else, so callers get null on every path.
            error = null;

            if ( EntityField != null && Presenter != null && EntityDescriptionField != null )
            {
                UpdateBindings();
                // Example: with EntityField "Code" and Text "7", an item whose Code is 7 matches
                // because both sides compare as the string "7"; Text "07" does not. The key
                // property is looked up on Presenter.BaseType, while the items come from
                // GlobalList. If the property is missing while GlobalList is set, the method
                // returns false without pushing Text.
                PropertyInfo pi = Presenter.BaseType.GetProperty( EntityField );
                if ( pi != null && GlobalList != null )
                {
                    var br = GlobalList.FirstOrDefault( x => pi.GetValue( x, null )?.ToString() == Text );
                    if ( br != null )
                    {
                        ReturnEntity = br;
                        if ( EntityDescriptionField != null )
                        {
                            var piDesc = Presenter.BaseType.GetProperty( EntityDescriptionField );
                            if ( piDesc != null )
                            {
                                EntityDescription = piDesc.GetValue( br, null )?.ToString();
                            }
                        }
                        return true;
                    }
                    var be = GetBindingExpression( TextEdit.TextProperty );

                    if ( be != null )
                    {
                        be.UpdateSource();
                    }
                }
                else if ( GlobalList == null )
                {
                    return true;
                }
            }
            else
            {
                return true;
            }
            return false;
        }

        bool VerifyExtraTableValue( out String error )
        {
            error = null;
            UpdateBindings();

            // Without a presenter, any non-empty text fails with a warning, except "0" when the
            // mask is numeric or SearchWhenZero is set. Example: "5" fails; "0" with a numeric
            // mask passes and reaches the final true branch. Empty text passes too.
            if ( Presenter == null )
            {
                if ( !String.IsNullOrEmpty( Text ) )
                {
                    if ( Text != "0" || (MaskType != MaskType.Numeric && !SearchWhenZero) )
                    {
                        error = Language.Translate( 33862 );
                        MessageDispatcher.ViewMessage( ViewMessageImage.Warning, Language.Translate( 33860 ), error );
                        return false;
                    }
                }
            }

            // A null presenter, or any presenter other than an ExtraFieldsRegistryPresenter, is
            // accepted here without checks. GetEntity returning false fails validation.
            if ( Presenter != null && Presenter is ExtraFieldsRegistryPresenter )
            {
                ExtraFieldsRegistryPresenter efrp = (ExtraFieldsRegistryPresenter)Presenter;
                Object entity;
                Type type = null;
                if ( efrp.GetEntity( out entity, out type ) )
                {
                    // Here the entity instance, not its type, decides. The text must be an integer
                    // Id that XDfreePresenter finds for type.Name. The error is set from a
                    // translation id, but no message is shown.
                    if ( entity is XDfreeBE )
                    {
                        int entityId = 0;
                        if ( Int32.TryParse( Text, out entityId ) && new XDfreePresenter( type.Name ).GetXDfreeById( entityId ) != null )
                        {
                            return true;
                        }
                        else
                        {
                            error = Language.Translate( 43592 );
                            return false;
                        }
                    }

                    String[] keys = type.GetKeys().ToArray();
                    Object[] values = null;
                    if ( entity != null )
                    {
                        values = type.GetKeysValues( entity );
                    }

                    var value = efrp.GetValues( keys, values );
                    if ( value != null )
                    {
                        // A row matches when its first column, as a string, equals Text. The match
                        // is rebuilt into an ExtraFieldsRegistry from the column names and row
                        // values and stored as ReturnEntity. A null table, or no matching row,
                        // fails.
                        foreach ( DataRow row in value.Rows )
                        {
                            if ( row[ 0 ].ToString() == Text )
                            {
                                ExtraFieldsRegistry efr;
                                ExtraFieldsRegistry.TryParse( row.Table.Columns.Cast<DataColumn>().Select( dc => dc.ColumnName ).ToArray(), row.ItemArray, out efr );
                                ReturnEntity = efr;
                                return true;
                            }
                        }
                    }
                }
            }
            else
            {
                return true;
            }

            return false;
        }

        bool VerifyDynamicReportValue( out String error )
        {
            // Dynamic-report values are accepted as they are. The result is always true with no
            // error, so losing focus in this mode always leads to SetDynamicReportDescription.
            error = null;
            return true;
        }

        void SetDescription( object sender, EditValueChangedEventArgs e )
        {
            // Handles EditValueChanged and is also called directly on focus loss with null args.
            // It uses the same mode precedence as the search.
            if ( SearchExtraTable )
            {
                SetExtraTableDescription();
            }
            else if ( SearchDynamicReport )
            {
                SetDynamicReportDescription();
            }
            else
            {
                SetEntityDescription();
            }
        }

        /// <summary>
        /// The description is resolved only once focus has left the control, so it is not
        /// recomputed on each keystroke. A cached ReturnEntity is reused when its key string equals
        /// EditValue; otherwise the entity is found again by a linear scan of
        /// Presenter.GetAll(false) or of GlobalList, where an item with a null key never matches.
        /// </summary>
        public void SetEntityDescription()
        {
            UpdateBindings();

            // While focus is still inside, or without a description field, the description is
            // simply cleared by the final else.
            if ( !IsKeyboardFocusWithin && EntityDescriptionField != null )
            {
                if ( EntityDescriptionField != null )
                {
                    if ( ReturnEntity != null )
                    {
                        PropertyInfo pi = ReturnEntity.GetType().GetProperty( EntityField );

                        String val = null;
                        if ( pi != null )
                        {
                            val = pi.GetValue( ReturnEntity, null )?.ToString();
                        }
                        // The cached key string is compared with EditValue through
                        // string.Equals(object), so it matches only when EditValue is a string
                        // with the same characters. An EditValue of boxed int 12 does not equal
                        // "12", so the cache is dropped and the record is searched again.
                        if ( val != null && val.Equals( EditValue ) )
                        {
                            PropertyInfo piDesc = ReturnEntity.GetType().GetProperty( EntityDescriptionField );
                            if ( piDesc != null )
                            {
                                EntityDescription = piDesc.GetValue( ReturnEntity, null )?.ToString();
                            }
                        }
                        else
                        {
                            ReturnEntity = null;
                            EntityDescription = null;
                        }
                    }
                    if ( ReturnEntity == null )
                    {
                        // Presenter is preferred over GlobalList, as in SearchEntityEvent. The
                        // scan compares keys against Text, not EditValue. A key or description
                        // property missing on BaseType leaves both outputs as they are.
                        if ( Presenter != null )
                        {
                            PropertyInfo pi = Presenter.BaseType.GetProperty( EntityField );
                            PropertyInfo pid = Presenter.BaseType.GetProperty( EntityDescriptionField );

                            if ( pi != null && pid != null )
                            {
                                Object result = null;

                                // Records from GetAll(false) are checked in order, and the first
                                // whose key string equals Text wins. No match clears both
                                // ReturnEntity and EntityDescription.
                                IList list = Presenter.GetAll( false );

                                if ( list != null )
                                {
                                    foreach ( var br in list )
                                    {
                                        string entityValor = pi.GetValue( br, null )?.ToString();
                                        if ( entityValor == Text )
                                        {
                                            result = br;
                                            break;
                                        }
                                    }
                                }

                                if ( result != null )
                                {
                                    ReturnEntity = result;
                                    EntityDescription = pid.GetValue( result, null )?.ToString();
                                }
                                else
                                {
                                    ReturnEntity = null;
                                    EntityDescription = null;
                                }
                            }
                        }
                        else if ( GlobalList != null && GlobalList.Count() > 0 )
                        {
                            // Property lookups use the first item's runtime type and are then
                            // applied to every item in the list.
                            Type t = GlobalList.First().GetType();

                            if ( t != null )
                            {
                                PropertyInfo pi = t.GetProperty( EntityField );
                                PropertyInfo pid = t.GetProperty( EntityDescriptionField );
                                if ( pi != null && pid != null )
                                {
                                    Object result = null;

                                    foreach ( var br in GlobalList )
                                    {
                                        string entityValor = pi.GetValue( br, null )?.ToString();
                                        if ( entityValor == Text )
                                        {
                                            result = br;
                                            break;
                                        }
                                    }

                                    if ( result != null )
                                    {
                                        ReturnEntity = result;
                                        EntityDescription = pid.GetValue( result, null )?.ToString();
                                    }
                                    else
                                    {
                                        ReturnEntity = null;
                                        EntityDescription = null;
                                    }
                                }
                            }
                        }


                    }
                }
            }
            else
            {
                EntityDescription = null;
            }
        }

        void SetExtraTableDescription()
        {
            UpdateBindings();

            if ( Presenter != null && Presenter is ExtraFieldsRegistryPresenter )
            {
                ExtraFieldsRegistryPresenter efrp = (ExtraFieldsRegistryPresenter)Presenter;
                Object entity = null;
                Type type = null;
                // Nothing is looked up unless the presenter yields both an entity and a type and
                // Text is non-empty. Otherwise the description is cleared.
                if ( efrp.GetEntity( out entity, out type ) && entity != null && type != null && !String.IsNullOrEmpty( Text ) )
                {
                    // For XDfreeBE-derived tables, Text must parse as an integer Id. The item's
                    // Name becomes the description; a missing item, an empty name or unparsable
                    // text clears it.
                    if ( type.InheritsFrom( typeof( XDfreeBE ) ) )
                    {
                        Int32 xdfreeId = 0;
                        if ( Int32.TryParse( Text, out xdfreeId ) )
                        {
                            var xdfree = new XDfreePresenter( type.Name ).GetEntity( xdfreeId );
                            if ( xdfree != null && !String.IsNullOrEmpty( xdfree.Name ) )
                            {
                                EntityDescription = xdfree.Name;
                            }
                            else
                            {
                                EntityDescription = null;
                            }
                        }
                        else
                        {
                            EntityDescription = null;
                        }
                    }
                    else
                    {
                        // Other tables: Text is parsed as a registry Id, and the second entry of
                        // the registry's Values is shown. Example: Values holding an id and then
                        // "Blue" gives "Blue"; a non-string second value gives null through as. A
                        // missing registry, or one with a single value, leaves the description
                        // unchanged.
                        Int32 registryId = 0;
                        if ( Int32.TryParse( Text, out registryId ) )
                        {
                            ExtraFieldsRegistry registry = efrp.Get( registryId );
                            if ( registry != null && registry.Values.Count > 1 )
                            {
                                EntityDescription = registry.Values.ElementAt(1).Value as String;
                            }
                        }
                        else
                        {
                            EntityDescription = null;
                        }
                    }
                }
                else
                {
                    EntityDescription = null;
                }
            }
            else
            {
                EntityDescription = null;
            }
        }

        void SetDynamicReportDescription()
        {
            // Dynamic-report mode shows no description. It is cleared on every value change and
            // every focus loss.
            EntityDescription = null;
        }
    }
}
