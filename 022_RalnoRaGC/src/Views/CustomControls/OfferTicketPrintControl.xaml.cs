/*
 * Lets the user split an offer ticket document into several tickets for printing, moving line
 * quantities between the document and each ticket. SetOfferTicketPrintArgs must run first: it
 * stores the args that every property reads through, makes the control its own DataContext, points
 * the details grid at Details and appends two clones of the document as tickets. MoveDetail shifts
 * a quantity from one detail collection to another, both named in a button's Tag, and merges it
 * into any line with the same ItemKeyId and AttributeCode. RemoveTicket gives a ticket's
 * quantities back to the document's Details before dropping the ticket. PropertyChanged tells
 * bindings to re-read values taken from the shared args.
 */
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Lógica interna para OfferTicketPrintControl.xaml
    /// </summary>
    public partial class OfferTicketPrintControl : UserControl, INotifyPropertyChanged
    {
        public OfferTicketPrintControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the print arguments that every property getter dereferences; it is null until
        /// SetOfferTicketPrintArgs runs, so that call must come before any binding reads the
        /// properties.
        /// </summary>
        OfferTicketPrintArgs _e;

        #region Loading

        public void SetOfferTicketPrintArgs(OfferTicketPrintArgs args)
        {
            _e = args;

            // The converter resource gets the second printer list as well as the first, before the
            // printer bindings are refreshed below.
            if (this.FindResource("PrinterDescriptionConverter") is PrinterDescriptionConverter converter)
            {
                converter.SetPrinters(_e.PrintOpt.PrintersList, _e.PrintOpt.CupponPrintersList);
            }

            // Clearing before rebinding means a repeated call replaces the bindings instead of
            // adding more; binding DataContext to the control lets the XAML resolve Details,
            // Tickets, Layout and the other properties on this class.
            BindingOperations.ClearAllBindings(this);

            BindingOperations.ClearAllBindings(DetailsGrid);
            BindingOperations.SetBinding(this, DataContextProperty, new Binding { Source = this });
            BindingOperations.SetBinding(DetailsGrid, DataControlBase.ItemsSourceProperty, new Binding("Details") { Source = this });

            // Tickets is not cleared here, unlike in the Document setter, so each call appends two
            // more clones to whatever the args already hold.
            _e.Tickets.Add(_e.Document.Clone(keepEntityId: false)); //add one copy of the document to _e.Tickets
            _e.Tickets.Add(_e.Document.Clone(keepEntityId: false)); //add one copy of the document to _e.Tickets

            // Every property is read through _e, so each one is announced as changed once the new
            // args are in place.
            RaisePropertyChanged("Details");
            RaisePropertyChanged("Tickets");
            RaisePropertyChanged("LayoutsList");
            RaisePropertyChanged("PrintersList");
            RaisePropertyChanged("Layout");
            RaisePropertyChanged("Printer");
        }

        #endregion

        #region Properties

        public ObservableCollection<Layout> LayoutsList => _e.PrintOpt.LayoutsList;

        public ObservableCollection<string> PrintersList => _e.PrintOpt.PrintersToShow;

        /// <summary>
        /// Setting a new document rebinds the grid and resets Tickets to exactly two fresh clones,
        /// discarding any split already made.
        /// </summary>
        public OfferTicketDocument Document
        {
            get { return _e.Document; }
            set
            {
                _e.Document = value;

                BindingOperations.ClearAllBindings(DetailsGrid);
                BindingOperations.SetBinding(DetailsGrid, DataControlBase.ItemsSourceProperty, new Binding("Details") { Source = this });

                Tickets.Clear();
                Tickets.Add(_e.Document.Clone(keepEntityId: false)); //add one copy of the document to _e.Tickets
                Tickets.Add(_e.Document.Clone(keepEntityId: false)); //add one copy of the document to _e.Tickets

                RaisePropertyChanged("Details");
                RaisePropertyChanged("Tickets");
            }
        }

        /// <summary>
        /// The grid edits the document's own detail lines, so quantities moved out of this grid
        /// change _e.Document directly.
        /// </summary>
        public ObservableCollection<OfferTicketDocumentDetail> Details => _e.Document.Details;

        public ObservableCollection<OfferTicketDocument> Tickets => _e.Tickets;

        /// <summary>
        /// Changing the layout re-announces PrintersList and Printer so their bindings read
        /// PrintOpt again.
        /// </summary>
        public Layout Layout
        {
            get { return _e.PrintOpt.Layout; }
            set
            {
                _e.PrintOpt.Layout = value;
                RaisePropertyChanged("PrintersList");
                RaisePropertyChanged("Printer");
            }
        }

        /// <summary>
        /// The setter raises no notification, so only bindings that write the value see it change.
        /// </summary>
        public string Printer
        {
            get { return _e.PrintOpt.Printer; }
            set { _e.PrintOpt.Printer = value; }
        }

        public OfferTicketPrintArgs Settings
        {
            get { return _e; }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region UI interaction

        /// <summary>
        /// The new ticket is cloned from the document as it stands now, including any quantities
        /// already moved out of it.
        /// </summary>
        private void AddTicket(object sender, RoutedEventArgs e)
        {
            Tickets.Add(_e.Document.Clone(keepEntityId: false));
            RaisePropertyChanged("Tickets");

            // The first ScrollViewer inside TicketsList is scrolled to the bottom so the new
            // ticket, added last, comes into view; nothing scrolls if none is found.
            ScrollViewer ticketsScroll = GetFrameworkElementByName<ScrollViewer>(TicketsList);
            if (ticketsScroll != null)
            {
                ticketsScroll.ScrollToBottom();
            }
        }

        /// <summary>
        /// The ticket to remove comes from the Tag of the close button that was clicked; senders of
        /// any other type, or tickets not in Tickets, are ignored.
        /// </summary>
        private void RemoveTicket(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is ButtonClose)
            {
                var closeButton = (ButtonClose)sender;

                if (closeButton.Tag != null && closeButton.Tag is OfferTicketDocument)
                {
                    var document = (OfferTicketDocument)closeButton.Tag;

                    if (Tickets.Contains(document))
                    {
                        int i;
                        // Each ticket line returns to the document, matched by ItemKeyId and
                        // AttributeCode. Example: Details holds item A with quantity 3 and the
                        // ticket holds A with 2, so A becomes 5 at the same row; a line with no
                        // match is appended as the ticket's own detail object.
                        foreach (var otdd in document.Details)
                        {
                            var detail = Details.FirstOrDefault(x => x.ItemKeyId == otdd.ItemKeyId && x.AttributeCode == otdd.AttributeCode);
                            if (detail != null)
                            {
                                // Removing and reinserting at the same index raises collection
                                // change events so the grid shows the new quantity and keeps the
                                // row in place.
                                i = Details.IndexOf(detail);
                                Details.RemoveAt(i);

                                detail.Quantity += otdd.Quantity;
                                Details.Insert(i, detail);
                            }
                            else
                            {
                                Details.Add(otdd);
                            }
                        }

                        Tickets.Remove(document);
                        RaisePropertyChanged("Tickets");
                    }
                }
            }
        }

        /// <summary>
        /// Nothing moves unless the detail is still in Source, the quantity is positive and does
        /// not exceed the detail's own quantity.
        /// </summary>
        private void MoveDetail(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is ButtonEdit)
            {
                var button = (ButtonEdit)sender;

                if (button.Tag != null && button.Tag is OfferTicketDetailMovement)
                {
                    var movement = (OfferTicketDetailMovement)button.Tag;

                    if (movement.Source.Contains(movement.Detail) &&
                        movement.Quantity > 0 &&
                        movement.Detail.Quantity >= movement.Quantity)
                    {
                        int i;
                        // Moving the full quantity drops the line from Source. Moving part of it
                        // lowers the line in place: 5 units moving 2 leaves 3 in Source.
                        if (movement.Detail.Quantity == movement.Quantity)
                        {
                            movement.Source.Remove(movement.Detail);
                        }
                        else if (movement.Detail.Quantity > movement.Quantity)
                        {
                            i = movement.Source.IndexOf(movement.Detail);

                            movement.Source.RemoveAt(i);
                            movement.Detail.Quantity -= movement.Quantity;
                            movement.Source.Insert(i, movement.Detail);
                        }

                        // Target lines merge by ItemKeyId and AttributeCode. Without a match, a
                        // clone carrying only the moved quantity is added, so Source and Target
                        // never share the same detail object.
                        var target = movement.Target.FirstOrDefault(x => x.ItemKeyId == movement.Detail.ItemKeyId && x.AttributeCode == movement.Detail.AttributeCode);
                        if (target != null)
                        {
                            i = movement.Target.IndexOf(target);

                            movement.Target.RemoveAt(i);
                            target.Quantity += movement.Quantity;
                            movement.Target.Insert(i, target);
                        }
                        else
                        {
                            target = (OfferTicketDocumentDetail)movement.Detail.Clone();
                            target.Quantity = movement.Quantity;

                            movement.Target.Add(target);
                        }

                        button.Tag = movement;
                    }
                }
            }
        }

        #endregion

        #region Visual Helpers

        /// <summary>
        /// Depth-first search of the visual tree under referenceElement that returns the first
        /// element whose exact runtime type is T. Subclasses of T do not match, and null comes back
        /// when nothing matches.
        /// </summary>
        private T GetFrameworkElementByName<T>(FrameworkElement referenceElement) where T : FrameworkElement
        {
            FrameworkElement child = null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(referenceElement); i++)
            {
                child = VisualTreeHelper.GetChild(referenceElement, i) as FrameworkElement;

                if (child != null && child.GetType() == typeof(T))
                    break;
                else if (child != null)
                {
                    child = GetFrameworkElementByName<T>(child);

                    if (child != null && child.GetType() == typeof(T))
                    {
                        break;
                    }
                }
            }
            return child as T;
        }

        #endregion

    }

    /// <summary>
    /// Immutable bundle put in a button's Tag that tells MoveDetail which detail to move, how many
    /// units, and from which collection to which.
    /// </summary>
    public class OfferTicketDetailMovement
    {
        public OfferTicketDetailMovement(ObservableCollection<OfferTicketDocumentDetail> source, ObservableCollection<OfferTicketDocumentDetail> target,
            OfferTicketDocumentDetail detail, int quantity)
        {
            this.Source = source;
            this.Target = target;
            this.Detail = detail;
            this.Quantity = quantity;
        }

        public ObservableCollection<OfferTicketDocumentDetail> Source { get; private set; }
        public ObservableCollection<OfferTicketDocumentDetail> Target { get; private set; }
        public OfferTicketDocumentDetail Detail { get; private set; }
        public int Quantity { get; private set; }
    }
}
