/*
 * Renders an NF-e XML file as a DANFE PDF using the DanfeSharp library. Generate parses the XML
 * into a view model, builds and renders the document, then calls Save. Save writes the PDF into a
 * DANFE subfolder of the destination and returns its path in the response. Save reads the document
 * and directory fields that Generate sets, so it depends on Generate running first.
 */
using System;
using RalnoRa.Entities.Brazil;
using System.IO;

namespace XRest.Util
{
	public class DANFEPDFGenerator : BaseBRExtractPDFGenerator
	{
		private BRExtractBE _selectedDocument;
		private DanfeSharp.Danfe _danfeDocument;
		private string _nfeDirectoryPath;

		public override RalnoRa.Entities.Brazil.BRDocumentType DocumentType
		{
			get
			{
				return RalnoRa.Entities.Brazil.BRDocumentType.DANFE;
			}
		}

		public override RalnoRa.Business.Brazil.BRExtractXMLPathFinderResponse Generate(BRExtractBE brExtract, String xmlPath, string destinationPath)
		{
			this._nfeDirectoryPath = destinationPath;
			this._selectedDocument = brExtract;
			RalnoRa.Business.Brazil.BRExtractXMLPathFinderResponse response = new RalnoRa.Business.Brazil.BRExtractXMLPathFinderResponse(true);

			DanfeSharp.Modelo.DanfeViewModel danfeViewModel = DanfeSharp.Modelo.DanfeViewModelCreator.CriarDeArquivoXml(xmlPath);

			this._danfeDocument = new DanfeSharp.Danfe(danfeViewModel);
			this._danfeDocument.Gerar();
			string danfePath = Save(this._nfeDirectoryPath);
			response.ResponseData = danfePath;
			response.Document = this._selectedDocument;
			return response;
		}
		private string Save(string saveLocationPath)
		{
			if (!saveLocationPath.EndsWith("\\"))
			{
				saveLocationPath = saveLocationPath + "\\";
			}

			saveLocationPath = saveLocationPath + "\\DANFE";

			// The file name is derived from AccessKey: a key "NFe123" becomes "DANFE-123.pdf".
			string saveFilePath = saveLocationPath + "\\" + this._selectedDocument.AccessKey.Replace("NFe", "DANFE-") + ".pdf";
			// Creates the DANFE folder on first use, so Salvar can write into it.
			if (!Directory.Exists(saveLocationPath))
			{
				Directory.CreateDirectory(saveLocationPath);
			}
			this._danfeDocument.Salvar(saveFilePath);
			return saveFilePath;
		}
	}
}
