/*
 * Drives a test view that exercises bindings of text, number, checkbox, date, combo, grid and
 * custom widget values. The properties are plain auto-properties that raise nothing themselves, so
 * each command raises change notifications by name right after it assigns a value. The constructor
 * builds two separate lists of ItemDescription, one with two items and one with three, and the
 * commands swap them between the combo and the grid or reset them.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace XRest.ViewModel
{
    public class TestXDBindableViewModel : BindableBase
    {
        public string ViewTitle { get; set; }
        public string Text1 { get; set; }
        public int Int1 { get; set; }
        public bool Check1 { get; set; }
        public bool Check2 { get; set; }

        public bool NotebookButtonSensitive { get; set; }

        public DateTime Date1 { get; set; }

        public List<ItemDescription> Collection { get; set; }
        public ItemDescription Selected { get; set; }

        public List<ItemDescription> GridCollection { get; set; }
        public ItemDescription GridSelected { get; set; }

        public List<Column> Columns { get; set; }

        public string CustomText1 { get; set; }
        public string CustomText2 { get; set; }

        public ICommand<CommandParameter> ShowAllValues { get; set; }
        public ICommand<CommandParameter> ChangeCheck1 { get; set; }
        public ICommand<CommandParameter> ShowSelected { get; set; }
        public ICommand<CommandParameter> ResetCombo { get; set; }
        public ICommand<CommandParameter> FlipCollections { get; set; }
        public ICommand<CommandParameter> SetCustomWidgetValues { get; set; }

        public TestXDBindableViewModel()
        {
            // The two lists hold different instances even for equal keys, so an item selected from
            // one list is never an element of the other.
            var testCollection1 = new List<ItemDescription>
            {
                new ItemDescription {Description = "One", KeyId = "1"},
                new ItemDescription {Description = "Two", KeyId = "2"},
            };
            var testCollection2 = new List<ItemDescription>
            {
                new ItemDescription {Description = "One", KeyId = "1"},
                new ItemDescription {Description = "Two", KeyId = "2"},
                new ItemDescription {Description = "Three", KeyId = "3"},
            };

            // Setting values here raises no notifications; RaiseAll pushes them to the view.
            ViewTitle = "TestBindable";
            Text1 = "Text 1";
            Int1 = 3000;
            Check1 = true;
            Check2 = false;
            // Yesterday, at the current time of day.
            Date1 = DateTime.Now.AddDays(-1);

            Columns = new List<Column>
            {
                new Column("KeyId", "Id")
                {
                    PropertyType = typeof(String),
                },
                new Column("Description", "Descrição")
                {
                    PropertyType = typeof(String),
                }
            };
            Collection = testCollection1;
            GridCollection = testCollection2;
            // Starts with "Two" selected in the combo and "Three" in the grid.
            Selected = testCollection1[1];
            GridSelected = testCollection2[2];

            // Shows all simple values in one message box, then turns NotebookButtonSensitive off;
            // it starts false and only ResetCombo turns it back on.
            ShowAllValues = new DelegateCommand<CommandParameter>(
                "ShowAllValues",
                parameter =>
                {
                    RalnoRa.Framework.MessageDispatcher.Show
                    (
                        "Valores no view model:\n" + ViewTitle + "\n" +
                        Text1 + "\n" +
                        string.Format("{0}\n", Int1) +
                        string.Format("{0}\n", Check1) +
                        string.Format("{0}\n", Check2) +
                        Date1.ToLongDateString()
                        ,
                        "Valores simples"
                    );

                    NotebookButtonSensitive = false;
                    RaisePropertyChanged("NotebookButtonSensitive");
                });
            // Flips Check1 in the view model and raises it so the checkbox follows.
            ChangeCheck1 = new DelegateCommand<CommandParameter>(
                "ChangeCheck1",
                parameter =>
                {
                    Check1 = !Check1;
                    RaisePropertyChanged("Check1");
                }
            );
            ShowSelected = new DelegateCommand<CommandParameter>(
                "ShowSelected",
                parameter =>
                {
                    // Selections are serialized as indented JSON, so every property of the bound
                    // object shows, not just the displayed text.
                    MessageDispatcher.Show("Full selected item is: " + JsonConvert.SerializeObject(this.Selected, Formatting.Indented), "Selected combo item");
                    MessageDispatcher.Show("Full selected item is: " + JsonConvert.SerializeObject(this.GridSelected, Formatting.Indented), "Selected grid item");
                }
            );
            ResetCombo = new DelegateCommand<CommandParameter>(
                "ResetCombo",
                parameter =>
                {
                    // Restores the starting lists, two items in the combo and three in the grid,
                    // selects the first item of each and turns NotebookButtonSensitive back on.
                    Collection = testCollection1;
                    RaisePropertyChanged("Collection");
                    GridCollection = testCollection2;
                    RaisePropertyChanged("GridCollection");

                    // The selection is taken from the newly assigned collection and raised after
                    // it, because the old selected object may belong to the other list.
                    Selected = Collection[0];
                    RaisePropertyChanged("Selected");
                    GridSelected = GridCollection[0];
                    RaisePropertyChanged("GridSelected");

                    NotebookButtonSensitive = true;
                    RaisePropertyChanged("NotebookButtonSensitive");
                }
            );
            FlipCollections = new DelegateCommand<CommandParameter>(
                "FlipCollections",
                parameter =>
                {
                    // Swaps the lists, so the combo shows three items and the grid two; each
                    // selection moves to index 0 of its new list because the old one is an
                    // instance from the other list.
                    Collection = testCollection2;
                    RaisePropertyChanged("Collection");
                    Selected = Collection[0];
                    RaisePropertyChanged("Selected");

                    GridCollection = testCollection1;
                    RaisePropertyChanged("GridCollection");
                    GridSelected = GridCollection[0];
                    RaisePropertyChanged("GridSelected");
                }
            );
            SetCustomWidgetValues = new DelegateCommand<CommandParameter>(
                "SetCustomWidgetValues",
                parameter =>
                {
                    // Each custom text is raised right after it is assigned, so the custom widgets
                    // update.
                    CustomText1 =
                        "This is a custom widget property being filled by the view model";
                    RaisePropertyChanged("CustomText1");

                    CustomText2 = "Also this one. They don't even know who filled them";
                    RaisePropertyChanged("CustomText2");
                }
            );
        }

        /// <summary>
        /// Raises the ten data properties; NotebookButtonSensitive and the custom texts are raised
        /// only by their commands.
        /// </summary>
        public void RaiseAll()
        {
            RaisePropertyChanged("ViewTitle");
            RaisePropertyChanged("Text1");
            RaisePropertyChanged("Int1");
            RaisePropertyChanged("Check1");
            RaisePropertyChanged("Check2");
            RaisePropertyChanged("Date1");
            RaisePropertyChanged("Collection");
            RaisePropertyChanged("Selected");
            RaisePropertyChanged("GridCollection");
            RaisePropertyChanged("GridSelected");
        }
    }
}
