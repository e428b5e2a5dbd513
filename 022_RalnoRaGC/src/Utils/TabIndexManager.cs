/*
 * Lets the user set a custom tab order for the controls in a container, per document type, and
 * stores it as JSON through a ConfigProvider. On construction it records each control's TabIndex
 * and loads saved orders. While adorners are shown, clicks number the elements in sequence. Saving
 * stores those numbers under the current document Id, applies them offset by the first tab index,
 * and focuses the first control. Changing Document restores the original indexes and applies that
 * document's order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using RalnoRa.GC.Utils.Adorners;
using System.Windows.Controls;
using RalnoRa;
using System.Windows.Media.Animation;
using RalnoRa.Entities;
using RalnoRa.Data;
using static RalnoRa.Utils.Localization;
using Newtonsoft.Json;

namespace RalnoRa.GC.Utils
{
    public class TabIndexManager : AdornerManager, IConfig
    {
        #region Nested

        /// <summary>
        /// One saved entry: a control's Name and its position in the custom order, which is always
        /// 1 or more.
        /// </summary>
        private class tabOrderElement
        {
            public string Name;
            public int Index;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Number the next clicked adorner receives, one above the highest number given so far.
        /// </summary>
        private int _currentIndex;
        private XConfigDocumentsTypesBE _document;
        /// <summary>
        /// Added to each saved position to get the TabIndex, so the custom order starts right after
        /// this value.
        /// </summary>
        private int _firstTabIndex;
        /// <summary>
        /// Controls in the container with the TabIndex each had when recorded; saved entries are
        /// matched to them by Name.
        /// </summary>
        private List<KeyValuePair<Control, int>> _originalIndexes;
        private ConfigProvider _provider = new ConfigProvider();
        /// <summary>
        /// Saved orders keyed by document Id, which is what Serialize and Deserialize turn into and
        /// from JSON.
        /// </summary>
        private Dictionary<int, List<tabOrderElement>> _documentTabOrders = new Dictionary<int, List<tabOrderElement>>();

        #endregion

        #region Constructors

        public TabIndexManager(UIElement window, UIElement container, int firstTabIndex)
            : base(window, container)
        {
            _firstTabIndex = firstTabIndex;
            GetOriginalIndexes();
            _provider.Get(this);
        }

        #endregion

        #region Properties

        public override AdornerBackground.Settings AdornerBackgroundSettings
        {
            get { return new AdornerBackground.Settings(Language.Translate(33932)); }
        }

        /// <summary>
        /// Konktrol ktory bedzie focused na start ak jeste nie je predefinovane pre aktualny dokument
        /// </summary>
        public Control FirstFocusControl { get; set; }

        /// <summary>
        /// Assigning a different document runs Refresh; assigning the same one does nothing.
        /// </summary>
        public XConfigDocumentsTypesBE Document { get { return _document; } set { if (_document != value) { _document = value; Refresh(); } } }

        #endregion

        #region Methods

        private void GetOriginalIndexes()
        {
            _originalIndexes = new List<KeyValuePair<Control, int>>();
            var list = CircleAdorner.GetAllElementsInScope(Container, true);
            for (int i = 0; i < list.Count; i++)
            {
                var c = (list[i] as Control);
                if (c != null)
                {
                    _originalIndexes.Add(new KeyValuePair<Control, int>(c, c.TabIndex));
                }
            }
        }

        public void SetupTabIndexes()
        {
            // Restoring every original value first means controls outside the saved order keep
            // their own TabIndex. Example: with firstTabIndex 100 and entries A=1, B=2, A gets
            // 101, B gets 102, and the rest stay unchanged.
            for (int i = 0; i < _originalIndexes.Count; i++)
            {
                _originalIndexes[i].Key.TabIndex = _originalIndexes[i].Value;
            }

            if (_documentTabOrders.ContainsKey(_document.Id))
            {
                var tabsOrder = _documentTabOrders[_document.Id];
                // The sort is in place, so afterwards the stored list itself runs from the lowest
                // number, which FocusFirst relies on.
                tabsOrder.Sort((X, Y) => X.Index.CompareTo(Y.Index));
                for (int i = 0; i < tabsOrder.Count; i++)
                {
                    // A name with no match yields a default pair with a null Key, which is
                    // skipped; with duplicate names, only the first control is changed.
                    var control = _originalIndexes.FirstOrDefault(x => x.Key.Name.Equals(tabsOrder[i].Name));
                    if (control.Key != null)
                    {
                        control.Key.TabIndex = _firstTabIndex + tabsOrder[i].Index;
                    }
                }
            }
        }

        public void Refresh()
        {
            // Originals are put back before the rescan, so it records the real originals rather
            // than custom values applied earlier.
            for (int i = 0; i < _originalIndexes.Count; i++)
            {
                _originalIndexes[i].Key.TabIndex = _originalIndexes[i].Value;
            }
            GetOriginalIndexes();
            SetupTabIndexes();
        }

        #endregion

        #region AdornerManager overrides

        protected override void OnShow()
        {           
            SetParentContainer(null, true);
        }

        protected override void SetupAdorners()
        {

            var maxIndex = 0;
            var list = new List<tabOrderElement>();
            if (_documentTabOrders.ContainsKey(_document.Id))
            {
                list = _documentTabOrders[_document.Id];
            }

            // Every element in scope gets an adorner, numbered from the saved entry with its name,
            // or 0 when it has none or is not a FrameworkElement.
            var elements = CircleAdorner.GetAllElementsInScope(Container, false);
            for (int i = 0; i < elements.Count; i++)
            {
                var a = elements[i];

                var fe = a as FrameworkElement;
                int order = 0;
                if (fe != null)
                {
                    var t = list.FirstOrDefault(x => x.Name.Equals(fe.Name));
                    
                    if (t != null)
                    {
                        order = t.Index;
                        if (order > maxIndex)
                        {
                            maxIndex = order;
                        }
                    }
                }

                AddElement(a, new TabIndexAdorner(a, order));
            }

            // Example: saved numbers 1, 2 and 4 give maxIndex 4, so the next click gets 5.
            _currentIndex = maxIndex + 1;
        }

        protected override void AdornerClick(CircleAdorner adorner)
        {
            var adr = adorner as TabIndexAdorner;
            if (adr == null) return;

            // Numbering stops once the numbers reach the adorner count: with 5 adorners, a click
            // is ignored when _currentIndex is 6.
            if (_currentIndex > Adorners.Count) return;

            // An unnumbered adorner gets the next number. Clicking a numbered one keeps its
            // number, clears every higher one and continues after it. Example: with 1, 2 and 3
            // set, clicking 2 clears 3, and the next click gets 3.
            if (adr.Index == 0)
            {
                adr.Index = _currentIndex;
                _currentIndex++;
            }
            else
            {
                _currentIndex = adr.Index;
                for (int i = 0; i < Adorners.Count; i++)
                {
                    var a = (TabIndexAdorner)Adorners[i];
                    if (a.Index > _currentIndex) a.Index = 0;
                }
                _currentIndex++;
            }
        }

        protected override void ResetAdorners()
        {            
            for (int i = 0; i < Adorners.Count; i++)
            {
                ((TabIndexAdorner)Adorners[i]).Index = 0;
            }  
            // After a reset, numbering starts again at 1.
            _currentIndex = 1;
        }

        protected override void SaveSetting()
        {
            var newTabOrderList = new List<tabOrderElement>();
            for (int i = 0; i < Adorners.Count; i++)
            {
                var a = (TabIndexAdorner)Adorners[i];
                // Unnumbered adorners and elements that are not Controls are left out, so those
                // controls keep their original TabIndex.
                if (a.Index != 0)
                {
                    var c = a.AdornedElement as Control;
                    if (c != null)
                    {
                        newTabOrderList.Add(new tabOrderElement() { Name = c.Name, Index = a.Index});
                    }
                }
            }

            // The whole list for the document is replaced, so controls not numbered in this
            // session lose their saved place.
            if (_documentTabOrders.ContainsKey(_document.Id))
            {
                _documentTabOrders[_document.Id] = newTabOrderList;
            }
            else
            {
                _documentTabOrders.Add(_document.Id, newTabOrderList);
            }

            // The order is saved before it is applied; reapplying then sorts the new list, so
            // FocusFirst picks number 1.
            _provider.Save(this);

            SetupTabIndexes();
            FocusFirst();
        }

        #endregion

        #region Ostatne

        public Control FocusFirst()
        {
            // Returns null without moving focus when no controls were recorded.
            if (_originalIndexes == null || _originalIndexes.Count == 0) return null;

            if (_documentTabOrders.ContainsKey(_document.Id) && _documentTabOrders[_document.Id].Count > 0)
            {
                var control = _originalIndexes.FirstOrDefault(x => x.Key.Name.Equals(_documentTabOrders[_document.Id][0].Name));
                if (control.Key != null) { control.Key.Focus(); return control.Key; }
            }
            else if (FirstFocusControl != null)
            {
                var control = _originalIndexes.FirstOrDefault(x => x.Key == FirstFocusControl);
                if (control.Key != null) { control.Key.Focus(); return control.Key; }
            }

            // Fallback: the first control in recorded scope order, also used when the saved first
            // name matches nothing.
            _originalIndexes[0].Key.Focus();
            return _originalIndexes[0].Key;
        }

        #endregion


        /// <summary>
        /// The provider's key for this setting is this fixed id together with the SalesDocument
        /// type name.
        /// </summary>
        string IConfig.Id
        {
            get { return "TabIndexOrder"; }
        }

        string IConfig.SecondaryId
        {
            get { return typeof(SalesDocument).Name; }
        }

        string IConfig.Serialize()
        {
            return JsonConvert.SerializeObject(_documentTabOrders);
        }

        bool IConfig.Deserialize(string objectString)
        {
            // JSON that fails to parse leaves an empty dictionary, and the method still reports
            // success.
            try
            {
                _documentTabOrders = JsonConvert.DeserializeObject<Dictionary<int, List<tabOrderElement>>>(objectString);
            }
            catch
            {
                _documentTabOrders = new Dictionary<int, List<tabOrderElement>>();
            }
            return true;
        }
    }
}
