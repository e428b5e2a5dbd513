/*
 * Holds the print settings for one document: layouts, printer, copy count and output flags,
 * serialized with Newtonsoft.Json. ChekedInstances has one checkable entry per copy. Setting
 * NumCopiesControl, which JSON ignores, resizes that list through UpdateCheckedInstances. Setting
 * NumCopies changes the count without touching the list, so the two can disagree after loading.
 * Clone makes a shallow copy that shares the same collection.
 */
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
	public class DocPrintConfig
	{
		private Guid _guid;
		private int _docId;
		private Guid _layoutId;
		private string _layoutName;
		private string _printer;
		private int _numCopies;
		private bool _asksConfirmation;
		private bool _showScreen;
		private bool _printToPrinter;
		private bool _sendEmail;
		private Guid _layoutHTMLId;
		private string _layoutHTMLName;
		private bool _exportPDF;
		private ObservableCollection<CheckHelper> _chekedInstances;

		public DocPrintConfig ()
		{
			// Each new config gets a fresh Guid, and Clone keeps it.
			_guid = Guid.NewGuid();
			_chekedInstances = new ObservableCollection<CheckHelper>();
		}

		public Guid Guid {
			get {
				return _guid;
			}
			set {
				_guid = value;
			}
		}

		public int DocId {
			get {
				return _docId;
			}
			set {
				_docId = value;
			}
		}

		public Guid LayoutId {
			get {
				return _layoutId;
			}
			set {
				_layoutId = value;
			}
		}

		public string LayoutName {
			get {
				return _layoutName;
			}
			set {
				_layoutName = value;
			}
		}

		public string Printer {
			get {
				return _printer;
			}
			set {
				_printer = value;
			}
		}
		
		public string PrinterHolder
		{
			get
			{
				// If no printer is set, a localized text is shown in its place.
				if(!string.IsNullOrEmpty(_printer))
					return _printer;
				return Language.Translate(38108);
			}
		}

		public int NumCopies {
			get {
				return _numCopies;
			}
			set {
				_numCopies = value;
			}
		}

		/// <summary>
		/// JsonIgnore keeps serialization on NumCopies, so loading a config never rebuilds the copy
		/// list.
		/// </summary>
		[JsonIgnore]
		public int NumCopiesControl {
			get {
				return _numCopies;
			}
			set {
				_numCopies = value;
				UpdateCheckedInstances ();
			}
		}

		public bool AsksConfirmation {
			get {
				return _asksConfirmation;
			}
			set {
				_asksConfirmation = value;
			}
		}
		
		public bool ShowScreen {
			get {
				return _showScreen;
			}
			set {
				_showScreen = value;
			}
		}
		
		public bool PrintToPrinter {
			get {
				return _printToPrinter;
			}
			set {
				_printToPrinter = value;
			}
		}
		
		public bool SendEmail {
			get {
				return _sendEmail;
			}
			set {
				_sendEmail = value;
			}
		}
		
		public Guid LayoutHTMLId {
			get {
				return _layoutHTMLId;
			}
			set {
				_layoutHTMLId = value;
			}
		}
		
		public string LayoutHTMLName {
			get {
				return _layoutHTMLName;
			}
			set {
				_layoutHTMLName = value;
			}
		}
		
		public bool ExportPDF {
			get {
				return _exportPDF;
			}
			set {
				_exportPDF = value;
			}
		}

		public ObservableCollection<CheckHelper> ChekedInstances {
			get {
				return _chekedInstances;
			}
			set {
				_chekedInstances = value;
			}
		}

		private void UpdateCheckedInstances() {
			// Surplus entries are removed from the end. Missing copies are appended, numbered from
			// Count+1, each already checked. Example: with 1 entry and _numCopies 3, copies 2 and
			// 3 are added as "Duplicado" and "Triplicado". With 0 copies, every entry is removed.
			if (_numCopies < _chekedInstances.Count) {
				for (int i = _chekedInstances.Count - 1; i >= _numCopies; i--) {
					_chekedInstances.RemoveAt (i);
				}
			} else if (_numCopies > _chekedInstances.Count) {
				for (int i = _chekedInstances.Count + 1; i <= _numCopies; i++) {
					_chekedInstances.Add (new CheckHelper{IsChecked = true, Description = getDescription(i)});
				}
			}
		}
		
		/// <summary>
		/// Turns a 1-based copy number into a label. Numbers above 9 become, for example, "10ª
		/// Cópia". Zero or a negative number gives null.
		/// </summary>
		private string getDescription(int i) {
			string result = null;
			switch (i) {
				case 1:
					result = "Original";
					break;
				case 2:
					result = "Duplicado";
					break;
				case 3:
					result = "Triplicado";
					break;
				case 4:
					result = "Quadruplicado";
					break;
				case 5:
					result = "Quintuplicado";
					break;
				case 6:
					result = "Sextuplicado";
					break;
				case 7:
					result = "Septuplicado";
					break;
				case 8:
					result = "Octuplicado";
					break;
				case 9:
					result = "Nonuplicado";
					break;
				default:
					if(i > 9) 
					{
						result = i + "ª Cópia";
					}
					break;
			}
			
			return result;
		}
	
		/// <summary>
		/// A copy of the settings (with the same Guid).
		/// </summary>
		public DocPrintConfig Clone ()
		{
			// MemberwiseClone is shallow, so the clone and the original share one ChekedInstances
			// collection.
			return (DocPrintConfig)MemberwiseClone ();
		}
	}
}
