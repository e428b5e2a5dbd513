/*
 * Holds the path of the chosen language file and the PhraseController built for it, and drives
 * startup. The constructor opens FileSelection, which later sets LangFile and calls
 * InitiateMainWindow. Setting LangFile rebuilds the phrase list from the file and writes it
 * straight back.
 */
using System;
using System.Collections.Generic;

namespace DalnoTo
{
	public class MainController
	{
		private string _langFile;
		private PhraseController _phrasesController;
		
		public MainController ()
		{
			_langFile = "";
			
			InitiateGui();
		}
		#region Properties	
		
		public PhraseController PhrasesController {
			get {
				return _phrasesController;
			}
			set {
				_phrasesController = value;
			}
		}
		
		public string LangFile {
			get {
				return _langFile;
			}
			set {
				_langFile = value;
				// Every assignment, even of the same path, creates a fresh PhraseController and
				// rereads the file.
				ResetLanguageStructure();
			}
		}
		#endregion
		#region Procedures
		public void InitiateGui ()
		{
			FileSelection fileSelection = new FileSelection(this);
			fileSelection.Show();
		}
		
		public void ResetLanguageStructure()
		{
			_phrasesController = new PhraseController(_langFile);
			// Loading and then saving at once rewrites the file in the writer's indented format,
			// with all five language elements on every phrase and empty text where the file had
			// none.
			_phrasesController.LoadPhrasesFromFile();
			_phrasesController.SavePhrasesToFile();
		}
		
		/// <summary>
		/// Reads brazil.csv from the user's desktop and splits each line on commas, with no
		/// handling of quotes. On any error it prints "error" and returns the rows read so far.
		/// </summary>
		public List<string[]> parseCSV() {
			List<string[]> parsedData = new List<string[]>();

		    try
		    {
		        using (System.IO.StreamReader readFile = new System.IO.StreamReader(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "brazil.csv")))
		        {
		            string line;
		            while ((line = readFile.ReadLine()) != null)
		            {
		                string[] row = line.Split(new char[]{','});
		                parsedData.Add(row);
		            }
		        }
		    }
		    catch(Exception)
		    {
		        System.Console.WriteLine("error");
		    }
			
			return parsedData;
		}	
		
		public void SaveLanguageStructure()
		{
			_phrasesController.SavePhrasesToFile();
		}
		#endregion
		#region Fucntions
		
		public List<PhraseModel> GetLanguageStructure ()
		{
			return PhrasesController.ListPhrases;
		}
		
		#endregion
		
		public void InitiateMainWindow ()
		{
			MainWindow mainWindow = new MainWindow(this);
		}
	}
}
