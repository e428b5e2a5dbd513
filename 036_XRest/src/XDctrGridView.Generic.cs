/*
 * Shows a List<T> of arbitrary objects in a Gtk tree view, reading each column's value through a
 * chain of PropertyDescriptors resolved from the column's dotted Field path. BuildColumns turns
 * each column setting into such a path in _selectedProps, ordered like the view columns and
 * shifted by one when a multiselection checkbox column sits at position 0. SetDataSource then
 * walks every item along those paths to fill one row array per item, appending it to a flat list
 * store or, when a master/detail pair of property names is given, nesting it under its parent row
 * in a tree store. Every lookup from a view row back to an item takes the first index of the data
 * source path as a position in _list, so the store's top-level rows are expected to line up with
 * the list. Cell edits are written back along the same paths by SetSourceCellValue, and the
 * summary methods compute count, sum, average, min, max and checked totals over the rows currently
 * shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Gtk;
using System.Reflection;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;

namespace XRest {
    /// <summary>
    /// Classe "generica" do GridView, devendo ser utilizada para preenchimeto de valores sem Bind na fonte
    /// </summary>
    /// <typeparam name="T">Entidade que deseja exibir no controle</typeparam>
    public class XDctrGridView<T> : XDctrGridView {
        
        /// <summary>
        /// The items shown by the grid; rows are read from it by position, SetSource replaces it,
        /// and RemoveItemAt removes from it and from the data source together.
        /// </summary>
        List<T> _list;
        /// <summary>
        /// Framework column definitions are turned into view column settings by
        /// FromFrameWorkColumns before reaching the private constructor; no master/detail pair is
        /// set.
        /// </summary>
        public XDctrGridView(List<T> list, settings settings = null, List<RalnoRa.Framework.Column> columns = null, bool showKeyboard=false, bool multiselection =false) : this(list, settings, XDctrGridViewColumn.Settings.FromFrameWorkColumns(columns), null, showKeyboard, multiselection) {}
        /// <summary>
        /// Same as the framework-column overload but with view column settings given directly; a
        /// null list of settings makes BuildColumns create one column per public property of T.
        /// </summary>
        public XDctrGridView(List<T> items, settings settings = null, List<XDctrGridViewColumn.Settings> viewColumnSettingList = null, bool showKeyboard=false, bool multiselection=false) : this(items, settings, viewColumnSettingList, null, showKeyboard, multiselection) {}
        /// <summary>An empty grid of these columns; its rows are set later (SetSource).</summary>
        public XDctrGridView(List<XDctrGridViewColumn.Settings> columns) : this(null, null, columns, null, false, false) {}
        /// <summary>
        /// Master/detail overload: masterDetail.Item1 names the item's id property and Item2 its
        /// parent id property; multiselection is always off here.
        /// </summary>
        public XDctrGridView(List<T> list, settings settings, List<XDctrGridViewColumn.Settings> columns, Tuple<string, string> masterDetail, bool showKeyboard = false) : this(list, settings, columns, masterDetail, showKeyboard, false) { }
        /// <summary>
        /// Every public constructor ends here; exceptions from building are logged and written to
        /// the console rather than rethrown, so the constructor returns even when building fails.
        /// </summary>
        private XDctrGridView(List<T> list, settings settings, List<XDctrGridViewColumn.Settings> columns, Tuple<string, string> masterDetail, bool showKeyboard, bool multiselection) : base(settings, columns, showKeyboard, multiselection) {
            try {
                _listType = typeof(T);
                // The list is stored both in _list, used by this class, and in the base field dqa.
                dqa = _list = list;
                _masterDetail = masterDetail;
                BuildBase();
                Init();
            } catch (Exception e) {
                Log.Write(e);
                Console.WriteLine(e);
            }
        }
        
        /// <summary>
        /// One property path per visible data column, in view column order; entry 0 of each path is
        /// a property of T and every later entry is a property of the previous entry's declared
        /// type. Rebuilt on each BuildColumns call.
        /// </summary>
        List<List<PropertyDescriptor>> _selectedProps;        

        /// <summary>
        /// The property path of a data column: its ColumnId, less one when the multiselection
        /// checkbox occupies column 0.
        /// </summary>
        private List<PropertyDescriptor> GetSelectedProps(XDctrGridViewColumn column) {
            // For example, with multiselection on, a data column with ColumnId 1 reads entry 0;
            // with it off, ColumnId 1 reads entry 1.
            return this._selectedProps[this._multiSelection ? column.ColumnId - 1 : column.ColumnId];
        }

        #region overrides
        /// <summary>
        /// With no column settings, every property of T becomes a visible column and _allColumns is
        /// created from them; otherwise each setting is resolved by its Field path. Settings whose
        /// path breaks after the first segment are removed from _allColumns, and resolved but
        /// hidden settings get neither a view column nor a _selectedProps entry, which keeps
        /// _selectedProps aligned with the data columns.
        /// </summary>
        protected override void BuildColumns() {
            // On a rebuild the old view columns are taken off the tree before _columns is
            // replaced, so they do not stay displayed next to the new ones.
            if (_classInitialized) {
                _columns.ForEach(x => _tree.RemoveColumn(x));
            }
            _columns = new List<XDctrGridViewColumn>();
            if (_multiSelection) {
                // The checkbox column takes position 0; its width is the header height plus 50
                // scaled units when filtering is enabled, or 25 otherwise.
                this.AppendColumn(0, typeof(bool), new XDctrGridViewColumn.MultiSelectionColumn(this.MultiSelectionHeaderViewChanged) {
                    FixedWidth = _settings.HeaderHeight + (this._settings.CanFilter ? ViewUtils.scale(50) : ViewUtils.scale(25))
                });
            }
            _selectedProps = new List<List<PropertyDescriptor>>();
            if(_allColumns == null) {
                var props = TypeDescriptor.GetProperties(typeof(T));
                _allColumns = new List<XDctrGridViewColumn.Settings>();
                for(int i = 0; i < props.Count; i++) {
                    // j is the view position of property i: with multiselection on, property 0
                    // goes to position 1 because the checkbox holds 0.
                    int j = i;
                    if (this._multiSelection) {
                        j++;
                    }
                    _selectedProps.Add(new List<PropertyDescriptor> { props[i] });
                    // The setting is named after the property so that later rebuilds can resolve
                    // it again through the Field path branch.
                    _allColumns.Add(new XDctrGridViewColumn.Settings(props[i].Name, props[i].PropertyType, true, false));
                    this.AppendColumn(j, props[i].PropertyType, _allColumns[i]);
                }
            } else {
                // i is the next free view position and only advances when a column is actually
                // appended.
                int i = 0;
                if (_multiSelection) {
                    i++;
                }
                var removeList = new List<XDctrGridViewColumn.Settings>();
                var props = TypeDescriptor.GetProperties(typeof(T));
                foreach(var col in _allColumns) {
                    var go = true;
                    // A field such as "Customer.Address.City" splits into three segments; the
                    // first is looked up on T ignoring case, the following ones on the previous
                    // property's declared type with case-sensitive matching.
                    var arr = col.Field.Split('.');
                    var selectedProps = new List<PropertyDescriptor>();
                    // A setting with an empty first segment or an unknown first property is
                    // skipped with continue, so unlike a broken later segment it stays in
                    // _allColumns.
                    if (arr.Length == 0 || string.IsNullOrEmpty(arr[0])) {
                        continue;
                    }
                    var propDescriptor = props.Find(arr[0], true);
                    if (propDescriptor == null) {
                        continue;
                    }
                    selectedProps.Add(propDescriptor);
                    for(int j = 1; j < arr.Length; j++) {                        
                        // Lookup uses the declared PropertyType, so properties that only exist on
                        // a runtime subtype are not found and the setting is removed.
                        propDescriptor = TypeDescriptor.GetProperties(propDescriptor.PropertyType).Find(arr[j], false);
                        if (propDescriptor != null) {
                            selectedProps.Add(propDescriptor);
                            continue;
                        }
                        go = false;
                        break;
                    }
                    if (go) {
                        if (col.Visible) {
                            _selectedProps.Add(selectedProps);
                            Type type = selectedProps[selectedProps.Count-1].PropertyType;
                            // A single-level, editable bool property is shown through a
                            // SelectionColumn, which gets the same header handler as the
                            // multiselection checkbox column.
                            if(selectedProps.Count == 1 && col.CanEdit && typeof(bool).Equals(type)) {
                                this.AppendColumn(i++, selectedProps[selectedProps.Count-1].PropertyType, new XDctrGridViewColumn.SelectionColumn(col, this.MultiSelectionHeaderViewChanged));
                            } else {
                                this.AppendColumn(i++, selectedProps[selectedProps.Count-1].PropertyType, col);
                            }
                        }
                        // DataType is filled from the leaf property only when the setting left it
                        // null, and this happens for hidden columns too.
                        if (col.DataType == null) {
                            col.DataType = selectedProps[selectedProps.Count - 1].PropertyType;
                        }
                    } else {
                        removeList.Add(col);
                    }
                }
                // Removal happens after the loop because removing from _allColumns inside the
                // foreach would invalidate the enumerator.
                removeList.ForEach(x => this._allColumns.Remove(x));
            }
        }

        /// <summary>
        /// Prenche os dados do gird, caso exista BindableSource.
        /// </summary>
        protected override void SetDataSource() {
            // Store column types follow _columns order: bitwise combo columns hold Int32, every
            // other column its DataType.
            this.SetDataSource((from x in this._columns select ((x.Cell is XDctrGridViewColumn.XDCellRendererComboBitwise) ? typeof(Int32) : x.DataType)).ToArray<Type>());
            // With a null list the store is created with its column types but no rows.
            if (this._list != null) {
                bool masterDetailAppend = false;
                // Maps each master id to the row added for it, so later items can be nested under
                // that row; a parent must come before its children in the list, otherwise the
                // child is added at top level.
                Dictionary<object, TreeIter> masterIds = new Dictionary<object, TreeIter>();
                foreach(T item in this._list) {
                    object[] arr;
                    // Slot 0 holds the checkbox value, which starts unchecked, and the data values
                    // fill slots 1 and up.
                    if (this._multiSelection) {
                        arr = new object[_selectedProps.Count + 1];
                        arr[0] = false;
                    } else {
                        arr = new object[_selectedProps.Count];
                    }
                    for(int i = 0; i < _selectedProps.Count; i++) {
                        int j = i;
                        if (this._multiSelection) {
                            j++;
                        }
                        // Each path is walked from the item; a null intermediate object stops the
                        // walk and the cell gets null.
                        object obj = _selectedProps[i][0].GetValue(item);
                        if (_selectedProps[i].Count > 1) {
                            for (int k = 1; k < _selectedProps[i].Count; k++) {
                                obj = _selectedProps[i][k].GetValue(obj);
                                if (obj == null) {
                                    break;
                                }
                            }
                        }
                        // Bitwise combo values are cast to Int32, bool columns with a BoolAction
                        // get its result computed from the value and the whole item, and other
                        // values go through Convert.ChangeType.
                        if (obj != null && _columns[j].DataType != null) {
                            try {
                                if (_columns[j].Cell is XDctrGridViewColumn.XDCellRendererComboBitwise) {
                                    arr[j] = (Int32) obj;
                                } else if (_columns[j].DataType.Equals(typeof(bool)) && _columns[j].BoolAction != null) {
                                    arr[j] = _columns[j].BoolAction(obj, item);
                                } else {
                                    arr[j] = Convert.ChangeType(obj, _columns[j].DataType);
                                }
                            } catch {
                                // On a failed conversion the column's DataType is cleared, so the
                                // cell stays unset here and every later row stores null for this
                                // column through the else branch.
                                _columns[j].DataType = null;
                            }
                        } else {
                            arr[j] = null;
                        }
                    }
                    if (this._masterDetail != null) {
                        var masterId = item.GetPropertyValue(_masterDetail.Item1);
                        // An item whose master id was already added is dropped; for example, with
                        // two items of id 7 only the first gets a row, and a flag is set for the
                        // message after the loop.
                        if (masterIds.ContainsKey(masterId)) {
                            masterDetailAppend = true;
                            continue;
                        }
                        var parentMasterId = item.GetPropertyValue(_masterDetail.Item2);
                        // An item with no parent id, or whose parent id has not been added yet,
                        // becomes a top-level row.
                        if (parentMasterId == null || !masterIds.ContainsKey(parentMasterId)){
                             
                            masterIds.Add(masterId, (this._treeSource).AppendValues(arr));
                        } else {
                            masterIds.Add(masterId, (this._treeSource).AppendValues(masterIds[parentMasterId], arr));
                        }
                        
                    } else {
                        _listSource.AppendValues(arr);
                    }
                    
                }
                // One translated message is shown and one log entry written however many items
                // were dropped.
                if (masterDetailAppend) {
                    MessageDispatcher.Show(Language.Translate(44492), Language.Translate(32275));    
                    Log.Write("Repeated Id in GridViewMasterDetail");
                }
            }
        }
        #endregion


        /// <summary>
        /// Maps the selected view row to its data source row and uses the first path index as the
        /// position in _list; for a nested row this is the index of its top-level ancestor. Any
        /// exception, or no selection, yields default(T).
        /// </summary>
        public T SelectedItem {
            get {
                try {
                    if (this._tree.Selection.GetSelected(out TreeIter ti)) {
                        return this._list[this._dataSource.GetPath(GetDataSourceIterByViewIter(ti)).Indices[0]];
                    }
                } catch {}
                return default(T);
            }
            // A null value only clears the selection and returns without raising the event; a
            // value equal (by Equals) to the current item does nothing.
            set {
                T actual = this.SelectedItem;
                bool changeSelectedItem = false;
                if (value == null) {
                    if (actual != null) {
                        this._tree.Selection.UnselectAll();
                    }
                } else if (!value.Equals(actual)) {
                    changeSelectedItem = true;
                }
                if (!changeSelectedItem) {
                    return;
                }
                    
                // The selection is cleared and reapplied with _canFireSelectionChanged off, then
                // RaiseSelectedItemChanged is called once at the end.
                this._canFireSelectionChanged = false;
                this._tree.Selection.UnselectAll();
                // A value found neither in _dt rows nor in _list leaves the selection empty, yet
                // the change event is still raised.
                if (value != null && ((this._dt != null && this._dt.Rows.Contains(value)) || (this._list != null && this._list.Contains(value)))) {
                    this.SetRow(value);
                }
                this._canFireSelectionChanged = true;
                this.RaiseSelectedItemChanged();
            }
        }

        /// <summary>
        /// Retorna os itens selecionados do gridViewTree (a coluna selected precisa ser mula, verificar
        /// isso na chamada do construtor, para dar o acesso atraves da propriedade)
        /// </summary>
        public List<T> SelectedItems {
            // With multiselection on and at least one row, every visible row whose source column 0
            // is true is returned; otherwise the single selected item, or an empty list, is
            // returned.
            get {
                if (this._multiSelection && this._tree.Model.GetIterFirst(out TreeIter ti)) {
                    List < T > selectedItems = new List<T>();
                    this.AnalizeVisibleRowsOrNodes(ti, (actualIter) => {
                        var realIter = this.GetDataSourceIterByViewIter(actualIter);
                        // Column 0 of the data source is the checkbox column added by BuildColumns
                        // when multiselection is on.
                        var val = this._dataSource.GetValue(realIter, 0);
                        if (val != null && val is bool && (bool) val) {
                            selectedItems.Add(this._list[this._dataSource.GetPath(realIter).Indices[0]]);
                        }
                    });
                    return selectedItems; 
                } else if (this.SelectedItem != null) {
                    return new List<T> { this.SelectedItem };
                }
                return new List<T>();
            }            
        }

        /// <summary>
        /// Only top-level rows are walked, in view order, since IterNext moves between siblings; if
        /// an exception occurs the rows gathered so far are returned.
        /// </summary>
        public List<T> VisibleRows {
            get {
                List<T> ret = new List<T>();
                try {
                    if (this._tree.Model.GetIterFirst (out TreeIter ti)){
                         do{
                            ret.Add (this._list[this._dataSource.GetPath(this.GetDataSourceIterByViewIter(ti)).Indices[0]]);
                         }
                         while (this._tree.Model.IterNext (ref ti));
                     }
                }catch {}
                return ret;
            }            
        }

        /// <summary>
        /// Retorna a tabela/lista que essa sendo usada como fonte de dados no gridViewTree, so poderia ser 
        /// chamada pelo designer, nunca pelo codigo
        /// </summary>
        public List<T> BindableSource {
            // The getter returns the list object itself, and a null value passed to the setter
            // reaches SetSource where it changes nothing.
            get { return this._list;}
            set { this.SetSource(value); }
        }

        /// <summary>
        /// A non-null list replaces _list and dqa; new columns, when given, go through
        /// VerifyColumns before BuildBase rebuilds the grid, and SourceChanged is raised after the
        /// rebuild. With both arguments null nothing happens.
        /// </summary>
        public void SetSource(List<T> list = null, List<XDctrGridViewColumn.Settings> columns = null) {
            if (list != null){
                this.dqa = this._list = list;
                if (columns != null) {
                    this.VerifyColumns(columns);
                }
                this.BuildBase();
                if (this.SourceChanged != null) {
                    this.SourceChanged(this, new EventArgs());
                }             
            } else if (columns != null) {
                this.VerifyColumns(columns);
                this.BuildBase();
                if (this.SourceChanged != null) {
                    this.SourceChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// An item not in the list gives IndexOf -1, which RemoveItemAt ignores.
        /// </summary>
        public void RemoveItem(T item) {
            this.RemoveItemAt(this._list.IndexOf(item));
        }

        public void RemoveItemAt(int index) {
            try {
                // The index becomes a path string such as "3" for the fourth top-level row; the
                // row leaves the data source before the item leaves _list so that positions stay
                // matched, and exceptions are swallowed.
                if (index > -1 && index < this._list.Count && this._dataSource.GetIterFromString(out TreeIter ti, index.ToString())) {
                    this.DataSourceRemove(ref ti);
                    this._list.RemoveAt(index);
                }
            } catch {}
            
        }

        /// <summary>
        /// Retorna o totalizador das colunas
        /// </summary>
        /// <param name="columns">Lista de colunas a ser ser feito os agrupamentos</param>
        /// <returns>Dictionary: Key[string]: Titulo da coluna(Caption), Value[Dicitcionary Key(string): Label do sumario, Value(string): Valor do sumario]</returns>
        public override Dictionary<string, Dictionary<string, string>> GetSummariesFromColumns(List<XDctrGridViewColumn.Settings> columns) {
            // Visible top-level rows are collected first, then each column with summaries is
            // routed by DataType: types in _canSum get sum statistics, types in _canMinAndMax get
            // min and max, bool gets checked counts, and anything else a plain count. Null is
            // returned when the list is null, no columns are given, the view is empty or any step
            // throws.
            try {
                if (this._list != null && columns != null && columns.Count > 0 && this._tree.Model.GetIterFirst(out TreeIter ti)) {
                    var visibleRows = new List<T>();
                    do {
                        visibleRows.Add(this._list[this._dataSource.GetPath(this.GetDataSourceIterByViewIter(ti)).Indices[0]]);
                    } while(this._tree.Model.IterNext(ref ti));
                    Dictionary<string, Dictionary<string, string>> ret = new Dictionary<string, Dictionary<string, string>>();
                    foreach (var column in columns) {
                        if (column.Summaries != XDctrGridViewColumn.Summary.none) {
                            HashSet<XDctrGridViewColumn.Summary> summaryTypes = new HashSet<XDctrGridViewColumn.Summary>();
                            foreach (XDctrGridViewColumn.Summary enumValue in Enum.GetValues(typeof(XDctrGridViewColumn.Summary))) {
                                // Splits the flag value into single flags; for example, Summaries
                                // = count | sum yields a set holding count and sum.
                                if (enumValue != XDctrGridViewColumn.Summary.none && (column.Summaries & enumValue) == enumValue) {
                                    summaryTypes.Add(enumValue);
                                }
                            }
                            if (summaryTypes.Count > 0) {
                                Dictionary<string, string> columnResult = null;
                                if (_canSum.Contains(column.DataType)) {
                                    columnResult = this.SummarySum(visibleRows, column, summaryTypes);
                                } else if (_canMinAndMax.Contains(column.DataType)) {
                                    columnResult = this.SummaryMinAndMax(visibleRows, column, summaryTypes);
                                } else if (typeof(bool).Equals(column.DataType)) {
                                    columnResult = this.SummaryCheckAndUncheck(visibleRows, column, summaryTypes);
                                } else {
                                    columnResult = this.SummaryCount(visibleRows, column, summaryTypes);
                                }
                                // Results are keyed by Caption; two columns with the same caption
                                // make Add throw, and the outer catch then returns null for the
                                // whole call.
                                if (columnResult != null && columnResult.Count > 0) {
                                    ret.Add(column.Caption, columnResult);
                                }
                            }
                        }
                    }
                    return ret;
                }
            } catch {}
            return null;
        }

        /// <summary>
        /// Verifica, em multiselecao, se existe alguma linha pai que nao esta visivel no grid
        /// </summary>
        /// <returns>true caso exista alguma linha pai oculta</returns>
        public override bool HasSelectedHiddenRows() {
            // Compares every top-level data source row with VisibleRows and returns true at the
            // first item that is not shown; the checkbox state is not read, and Contains compares
            // items with Equals.
            try {
                if (this._multiSelection) {
                    var visibleRows = VisibleRows;
                    if(visibleRows != null && this._dataSource.GetIterFirst(out TreeIter ti)) {
                        do{
                            TreePath tp = this._dataSource.GetPath(ti);
                            if (tp.Depth == 1 && !visibleRows.Contains(this._list[tp.Indices[0]])) {
                               return true;
                            }
                        } while(this._dataSource.IterNext(ref ti));
                    }  
                }
            } catch {}
            return false;
        }

        /// <summary>
        /// Chamado quando o valor da celula (SetCellDataFunc) da coluna e mudado (por interação do usuario no grid), 
        /// so e chamado quando o tipo de valor e compativel com o tipo da coluna e não implementa o evento do GridCellRenderer
        /// </summary>
        /// <param name="column">Coluna que a celula faz parte</param>
        /// <param name="iter">Iterador da linha, da celula</param>
        /// <param name="value">Valor deseja setar</param>
        /// <returns>Type: O tipo do valor que irá atribuir na fonte de dados, null caso não seja atualizada</returns>
        protected override Type SetSourceCellValue(XDctrGridViewColumn column, TreeIter iter, object value) {
            try {
                // The multiselection checkbox value is not written to any item, since it exists
                // only in the store; returning bool still reports the type to store.
                if (this._multiSelection && column != null && column.ColumnId == 0 && column.Widget is CheckBoxNullableXD) {
                    return typeof(bool);
                }
                if (this._list != null && _selectedProps != null && this._dataSource != null && column != null && value != null) {
                    // ColumnId, less one when the checkbox column sits at 0, indexes _selectedProps,
                    // and all intermediate objects on the path are read so that the last property
                    // is set on the innermost object. A null value is never written.
                    var selectedProps = GetSelectedProps(column);
                    var path = this._dataSource.GetPath(iter);
                    if (path != null && path.Indices.Any()) {
                        PropertyDescriptor propDescriptor = selectedProps[0];
                        object obj = this._list[path.Indices[0]];
                        // For a path [Customer, Address, City], obj becomes item.Customer and then
                        // item.Customer.Address, and City is the property set on it.
                        for(int i = 0; i < selectedProps.Count - 1; i++) {
                            obj = propDescriptor.GetValue(obj);
                            propDescriptor = selectedProps[i + 1];
                        }
                        // An Int32 for an enum property is passed as is, because
                        // Convert.ChangeType does not produce enum values.
                        if (propDescriptor.PropertyType.IsEnum && value is Int32) {
                            propDescriptor.SetValue(obj, value);
                        } else {
                            propDescriptor.SetValue(obj, Convert.ChangeType(value, propDescriptor.PropertyType));
                        }
                        // The leaf property type is returned, and null is returned when any input
                        // is null, no row path is found or setting throws.
                        return propDescriptor.PropertyType;
                    }
                }
            } catch {}
            return null;

        }


        #region Sumary

        /// <summary>
        /// Faz a soma de uma Dictionary com o label e valor, o valor sempre e em string, convertendo do tipo
        /// para string conforme o necessário
        /// </summary>
        /// <param name="list">lista de itens que deseja somar os valores da coluna informada</param>
        /// <param name="column">Configurações da coluna</param>
        /// <param name="summaryTypes">Quais valores deseja retornar</param>
        /// <returns>Dictionary[string, string]: o KEY e o Label do sumario, o valor o sumario formatado em string</returns>
        Dictionary<string, string> SummarySum(List<T> list, XDctrGridViewColumn.Settings column, HashSet<XDctrGridViewColumn.Summary> summaryTypes) {
            // Finds the view column matching the setting by FieldAlias, or by Field when there is
            // no alias, reads each item's value along its path and converts it to decimal. One
            // value that fails to convert makes the whole summary null.
            try {
                int count = 0;
                decimal aux = 0;
                decimal sum = 0;
                decimal min = 0;
                decimal max = 0;
                IComparable obj;
                XDctrGridViewColumn col = null;
                if (string.IsNullOrEmpty(column.FieldAlias)) {
                    col = this._columns.FirstOrDefault(x => x.Field == column.Field);    
                } else {
                    col = this._columns.FirstOrDefault(x => x.FieldAlias == column.FieldAlias);
                }
                if (col == null) {
                        return null;
                    }

                // GetSelectedProps is given the view column, since its ColumnId determines the
                // path entry.
                var selectedProps = GetSelectedProps(col);
                if (selectedProps.Count == 0) {
                    return null;
                }
                foreach (var t in list) {
                    count++;
                    object value = selectedProps[0].GetValue(t);                        
                    for (int i = 1; i < selectedProps.Count; i++) {
                        value = selectedProps[i].GetValue(value);
                    }
                    if (ObjectConverter.TryParse(value as IComparable, typeof(decimal), out obj)) {
                        aux = (decimal) obj;
                        sum += aux;
                        // The first row seeds min and max so that the initial 0 does not win; for
                        // values 5 and 8, min is 5 rather than 0.
                        if (count == 1 || aux < min) {
                            min = aux;
                        }
                        if (count == 1 || aux > max) {
                            max = aux;
                        }
                    } else {
                        return null;
                    }
                }
                var ret = new Dictionary<string, string>();
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.count)) {
                    ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.count], count.ToString());
                }
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.sum)) {
                    ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.sum], 
                        SummaryValueFormat(sum, column.DataType, column.Format));
                }
                // Int32 columns are averaged in decimal with two places, so 3 and 4 give 3.50;
                // with no rows, dividing by a zero count throws and the catch returns null.
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.average)) {
                    if (typeof(Int32).Equals(column.DataType)) {
                        ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.average],
                            SummaryValueFormat(sum / count, typeof(decimal), "0.00"));
                    } else {
                        ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.average],
                            SummaryValueFormat(sum / count, column.DataType, column.Format));
                    }
                }
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.min)) {
                    ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.min], SummaryValueFormat(min, column.DataType, column.Format));
                }
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.max)) {
                    ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.max], SummaryValueFormat(max, column.DataType, column.Format));
                }
                return ret;
            } catch {}
            return null;
        }

        /// <summary>
        /// Handles only String, DateTime and TimeSpan columns, matched by type name; any other
        /// type, or a null DataType, ends in null.
        /// </summary>
        Dictionary<string, string> SummaryMinAndMax(List<T> list, XDctrGridViewColumn.Settings column, HashSet<XDctrGridViewColumn.Summary> summaryTypes) {
            try {
                int count = 0;
                IComparable obj;
                XDctrGridViewColumn col = null;
                if (string.IsNullOrEmpty(column.FieldAlias)) {
                    col = this._columns.FirstOrDefault(x => x.Field == column.Field);    
                } else {
                    col = this._columns.FirstOrDefault(x => x.FieldAlias == column.FieldAlias);
                }
                if (col == null) {
                    return null;
                }

                var selectedProps = GetSelectedProps(col);
                if (selectedProps.Count == 0) {
                    return null;
                }
                switch (column.DataType.Name) {
                    case "String": {
                        // The empty string marks "no value yet", so empty values are counted but
                        // never become min or max, and an all-empty column reports empty min and
                        // max.
                        string aux = string.Empty;
                        string min = aux;
                        string max = aux;
                        foreach (var t in list) {
                            count++;
                            object value = selectedProps[0].GetValue(t);                        
                            for (int i = 1; i < selectedProps.Count; i++) {
                                value = selectedProps[i].GetValue(value);
                            }
                            if (ObjectConverter.TryParse(value as IComparable, typeof(String), out obj)) {
                                aux = (String) obj;                                
                                if (!string.IsNullOrEmpty(aux)) {
                                    if (string.IsNullOrEmpty(min)) {
                                        min = aux;
                                    } else if (Compare(aux, min) < 0) {
                                        min = aux;
                                    }
                                    if (string.IsNullOrEmpty(max)) {
                                        max = aux;
                                    } else if (Compare(aux, max) > 0) {
                                        max = aux;
                                    }
                                }
                            } else {
                                return null;
                            }
                        }
                        var ret = new Dictionary<string, string>();
                        if (summaryTypes.Contains(XDctrGridViewColumn.Summary.count)) {
                            ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.count], count.ToString());
                        }
                        if (summaryTypes.Contains(XDctrGridViewColumn.Summary.min)) {
                            ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.min], SummaryValueFormat(min, column.DataType, column.Format));
                        }
                        if (summaryTypes.Contains(XDctrGridViewColumn.Summary.max)) {
                            ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.max], SummaryValueFormat(max, column.DataType, column.Format));
                        }
                        return ret; 
                    }
                    case "DateTime": {
                        // Null marks "no value yet"; rows without a date are counted but do not
                        // affect min or max.
                        DateTime? aux = default(DateTime?);
                        DateTime? min = default(DateTime?);
                        DateTime? max = default(DateTime?);
                        foreach (var t in list) {
                            count++;
                            object value = selectedProps[0].GetValue(t);                        
                            for (int i = 1; i < selectedProps.Count; i++) {
                                value = selectedProps[i].GetValue(value);
                            }
                            if (ObjectConverter.TryParse(value as IComparable, typeof(DateTime), out obj)) {
                                aux = (DateTime?) obj;
                                if(aux.HasValue) {
                                    if(!min.HasValue) {
                                        min = aux;
                                    } else if (aux < min) {
                                        min = aux;
                                    }
                                    if (!max.HasValue) {
                                        max = aux;
                                    } else if (aux > max) {
                                        max = aux;
                                    }
                                }
                            } else {
                                return null;
                            }
                        }
                        var  ret = new Dictionary<string, string>();
                        if (summaryTypes.Contains(XDctrGridViewColumn.Summary.count)) {
                            ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.count], count.ToString());
                        }
                                
                        if (summaryTypes.Contains(XDctrGridViewColumn.Summary.min)) {
                            ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.min], SummaryValueFormat(min, column.DataType, column.Format));
                        }
                        if (summaryTypes.Contains(XDctrGridViewColumn.Summary.max)) {
                            ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.max], SummaryValueFormat(max, column.DataType, column.Format));
                        }
                        return ret;                            
                    }
                    case "TimeSpan": {
                        // Same scheme as the DateTime case, with null TimeSpan values counted but
                        // ignored for min and max.
                        TimeSpan? aux = default(TimeSpan?);
                        TimeSpan? min = default(TimeSpan?);
                        TimeSpan? max = default(TimeSpan?);
                        foreach (var t in list) {
                            count++;
                            object value = selectedProps[0].GetValue(t);                        
                            for (int i = 1; i < selectedProps.Count; i++) {
                                value = selectedProps[i].GetValue(value);
                            }
                            if (ObjectConverter.TryParse(value as IComparable, typeof(TimeSpan), out obj)) {
                                aux = (TimeSpan?) obj;
                                if (aux.HasValue) {
                                    if (!min.HasValue) {
                                        min = aux;
                                    } else if (aux < min) {
                                        min = aux;
                                    }
                                    if (!max.HasValue) {
                                        max = aux;
                                    } else if (aux > max) {
                                        max = aux;
                                    }
                                }
                            } else {
                                return null;
                            }
                        }
                        var ret = new Dictionary<string, string>();
                        if (summaryTypes.Contains(XDctrGridViewColumn.Summary.count)) {
                            ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.count], count.ToString());
                        }
                                
                        if (summaryTypes.Contains(XDctrGridViewColumn.Summary.min)) {
                            ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.min], SummaryValueFormat(min, column.DataType, column.Format));
                        }
                        if (summaryTypes.Contains(XDctrGridViewColumn.Summary.max)) {
                            ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.max], SummaryValueFormat(max, column.DataType, column.Format));
                        }
                        return ret;                            
                    }
                }
            } catch {
            }
            return null;
        }

        /// <summary>
        /// Counts the rows whose value converts to bool and how many of them are true; unchecked is
        /// the difference, so 5 rows with 2 true give 2 checked and 3 unchecked. A value that fails
        /// to convert makes the result null.
        /// </summary>
        Dictionary<string, string> SummaryCheckAndUncheck(List<T> list, XDctrGridViewColumn.Settings column, HashSet<XDctrGridViewColumn.Summary> summaryTypes) {
            try {
                int count = 0;
                int aux = 0;
                IComparable obj;
                XDctrGridViewColumn col = null;
                if (string.IsNullOrEmpty(column.FieldAlias)) {
                    col = this._columns.FirstOrDefault(x => x.Field == column.Field);    
                } else {
                    col = this._columns.FirstOrDefault(x => x.FieldAlias == column.FieldAlias);
                }
                if (col == null) {
                    return null;
                }

                var selectedProps = GetSelectedProps(col);
                if (selectedProps.Count == 0) {
                    return null;
                }
                foreach (var t in list) {
                    object value = selectedProps[0].GetValue(t);
                    for (int i = 1; i < selectedProps.Count; i++) {
                        value = selectedProps[i].GetValue(value);
                    }
                    
                    if (ObjectConverter.TryParse(value as IComparable, typeof(bool), out obj)) {
                        count++;
                        if ((bool)obj) {
                            aux++;
                        }
                    } else {
                        return null;
                    }
                }
                var ret = new Dictionary<string, string>();
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.count)) {
                    ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.count], count.ToString());
                }
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.countChecked)) {
                    ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.countChecked], aux.ToString());
                }
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.countUnchecked)) {
                    ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.countUnchecked], (count - aux).ToString());
                }
                return ret;
            } catch {}
            return null;
        }

        /// <summary>
        /// Apenas faz a contagem de registros, no entanto apenas o count funciona nesse tipo de sumario
        /// </summary>
        /// <param name="list">Lista de registros</param>
        /// <param name="column">Configuração da coluna</param>
        /// <param name="summaryTypes">os tipos de sumarios, count funciona</param>
        /// <returns>Dictionary[string, string]: o KEY e o Label do sumario, o valor o sumario formatado em string</returns>
        Dictionary<string, string> SummaryCount(List<T> list, XDctrGridViewColumn.Settings column, HashSet<XDctrGridViewColumn.Summary> summaryTypes) { 
            // No values are read: count is the number of rows passed in, and any other requested
            // summary is ignored, which can leave an empty dictionary that the caller then drops.
            try {
                var ret = new Dictionary<string, string>();
                if (summaryTypes.Contains(XDctrGridViewColumn.Summary.count)) {                    
                    ret.Add(XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.count], list.Count.ToString());
                }
                return ret;
            } catch {}
            return null;
        }
        #endregion
    }
}
