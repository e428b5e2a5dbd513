/*
 * Builds a plain Gtk.ComboBox from a collection and a selected-item property in the data context.
 * The store has one column typed as the selected item. The text of each row comes from
 * DisplayMember or ToString. Collection changes rebuild the store through GenerateListStore.
 * Selection changes on the model side move the active row through SetActiveIter, and user changes
 * go back through PropagateUiChange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Widget.Bindable.WidgetGenerator
{
    class ComboBoxGenerator : BaseWidgetGenerator
    {
        public override Widget Generate(BaseWidgetSettings settings)
        {
            if (!(settings is ComboBoxSettings comboSettings))
            {
                throw new System.ArgumentNullException("settings");
            }
            var combo = new ComboBox();
            BuildComboBoxDynamically(BindingControl, combo, comboSettings.BindCollectionTo, comboSettings.BindSelectedTo, comboSettings.DisplayMember);
            return combo;
        }

        /// <summary>
        /// The store is filled once here from the current collection value. Later collection
        /// changes arrive through the Model binding instead. The collection property must hold an
        /// enumerable value at build time.
        /// </summary>
        private void BuildComboBoxDynamically(IBindingControl dataBindingControl, Gtk.ComboBox combo, string dataPropCollectionName, string dataPropSelectedName, string dataPropDisplayName)
        {
            var viewModel = dataBindingControl.GetDataContext();
            var comboSelectedItemType = viewModel.GetType().GetProperty(dataPropSelectedName)?.PropertyType;
            // The column type comes from the selected-item property. The collection's elements
            // must therefore fit that type.
            var comboStore = new Gtk.ListStore(comboSelectedItemType);
            dynamic collection = dataBindingControl.GetPropertyValue(dataPropCollectionName);

            var comboModelProperty = combo.GetType().GetProperty("Model");
            Func<IEnumerable, ListStore> convertIEnumerableToListStore = GenerateListStore;
            Action<ComboBox, object> setSelectedIndex = SetActiveIter;

            // The bindings are set up before the store is attached and before the initial row is
            // activated.
            dataBindingControl.BindWidgetPropertyWithFunc(combo, comboModelProperty, dataPropCollectionName, convertIEnumerableToListStore);
            dataBindingControl.BindWidgetWithAction(combo, dataPropSelectedName, setSelectedIndex);

            // append to store
            foreach (object graph in collection)
            {
                comboStore.AppendValues(graph);
            }

            var cell = new CellRendererText();
            combo.PackStart(cell, true);

            // Each row is rendered by reading its column-0 object. When the item has a property
            // named DisplayMember, that property's value is shown. Otherwise the item's ToString
            // is shown. This includes the default "", because GetProperty("") finds nothing.
            combo.SetCellDataFunc(cell, (layout, renderer, model, iter) =>
            {
                object item = model.GetValue(iter, 0);
                cell.Text = item.GetType().GetProperty(dataPropDisplayName) == null ? item.ToString()
                            : item.GetType().GetProperty(dataPropDisplayName)?.GetValue(item).ToString();
            });

            combo.Model = comboStore;

            combo.Changed += (a, b) => {
                // A Changed event with no active row, for example after the model is replaced, is
                // ignored rather than propagated as null.
                if (!combo.GetActiveIter(out var selected))
                {
                    return;
                }

                var raisedObject = combo.Model.GetValue(selected,0); // just get first of store as the UI gets the full store independently from IEnumerable<ModelType>, a new conversion for Model is raised
                dataBindingControl.PropagateUiChange(dataPropSelectedName, raisedObject);
            };
            WidgetHandlers.Register(combo, "Changed", BindingControl);
            // Activates the row matching the current selection, or the first row when nothing is
            // selected; with an empty store the iterator is invalid.
            var currentSelected = dataBindingControl.GetPropertyValue(dataPropSelectedName);
            if (currentSelected != null)
            {
                SetActiveIter(combo, currentSelected);
            }
            else
            {
                comboStore.IterChildren(out var selectedIter);
                combo.SetActiveIter(selectedIter);
            }
        }
        /// <summary>
        /// Called by the Model binding for each new collection value. For example, Customer[] gives
        /// a Customer column, List&lt;Customer&gt; gives Customer, and a non-generic ArrayList
        /// gives object.
        /// </summary>
        private ListStore GenerateListStore(IEnumerable raisedObject)
        {
            // Column type is the array element type or the collection's first generic argument,
            // otherwise object.
            var comboStore = new ListStore(raisedObject.GetType().GetElementType() ?? raisedObject.GetType().GetGenericArguments().FirstOrDefault() ?? typeof(object));
            foreach(var item in raisedObject)
            {
                comboStore.AppendValues(item);
            }
            comboStore.IterChildren(out var selectedIter);
            return comboStore;
        }

        /// <summary>
        /// Walks the rows from the first row and activates the first one whose column-0 value
        /// Equals the given object. This uses the item's own Equals, which is reference equality
        /// unless overridden. When nothing matches, or the store is empty, the current selection is
        /// left unchanged.
        /// </summary>
        private void SetActiveIter(ComboBox combo, object raisedObject)
        {
            for (var listExists = combo.Model.IterChildren(out var selectedIter); listExists; listExists = combo.Model.IterNext(ref selectedIter))
            {

                if (combo.Model.GetValue(selectedIter, 0).Equals(raisedObject))
                {
                    combo.SetActiveIter(selectedIter);
                    return;
                }
            }
        }
    }
}
