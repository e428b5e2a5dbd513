/*
 * Prints a document with a given layout, or exports it to a destination file path.
 */
using RalnoRa.Entities;
using RalnoRa.Utils.Printing;

namespace RalnoRa.Interfaces
{
	public interface IDocumentPrinter
	{
		void Print(Document doc, Layout layout);
		string Export(Document doc, Layout layout, string destinationFilePath);
	}
}
