/*
 * Unpacks a zip archive into a directory, reads a file-processing result XML into a
 * FileProcResult, and writes the document codes it holds onto whichever of three header tables
 * contains each document. ExtractFile reports the path of an extracted XML file,
 * ProcessATResponseFile deserializes such a file, and ValidateResponse updates the database
 * through Db.CurrentDatabase and builds a text summary. For a single document,
 * ObtainWebserviceATCodeID can first be gated by CheckShipmentWebservice, then calls
 * TransportationWebService and stores the returned code through _provider. Encrypt and Decrypt are
 * a matching AES pair that share the static IVa bytes and must be given the same salt.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Data.Document;
using RalnoRa.Utils;
using RalnoRa.Data;

using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;

using Ionic.Zip;

using System.Xml;
using System.Xml.Serialization;

namespace RalnoRa.Business
{
	public class TransportationDocumentManager
	{
		/// <summary>
		/// Defaults to a provider on Db.CurrentDatabase; the context constructor or the Provider
		/// setter replaces it. ValidateResponse does not use it and goes to Db.CurrentDatabase
		/// directly.
		/// </summary>
		private TransportationDocumentProvider _provider = new TransportationDocumentProvider();
		/// <summary>
		/// Turned back into a string and used as the password for key derivation in both Encrypt
		/// and Decrypt, so changing it makes earlier ciphertexts undecryptable.
		/// </summary>
		private static readonly byte[] IVa = Encoding.UTF8.GetBytes("ENCRYPTION_PASSWORD_PLACEHOLDER");

		public TransportationDocumentManager()
		{}

		public TransportationDocumentManager(RalnoRa.Data.DbUniversal context)
		{
			_provider = new TransportationDocumentProvider(context);
		}

		public TransportationDocumentProvider Provider
		{
			get { return _provider; }
			set { _provider = value; }
		}

		/// <summary>
		/// Returns false if the zip or the destination is missing, or on any exception, in which
		/// case files already written stay on disk. File.Create overwrites existing files.
		/// destinationFilePath ends as the last file entry passing the xml extension check, for
		/// example "b.XML" after "a.xml", and stays empty if none passes.
		/// </summary>
		public bool ExtractFile(string pathZipFile, string destinationDirectory, out string destinationFilePath)
		{
			destinationFilePath = string.Empty;

			try
			{
				if (File.Exists (pathZipFile) && Directory.Exists (destinationDirectory)) {
					using (ZipInputStream s = new ZipInputStream (File.OpenRead (pathZipFile))) {
						ZipEntry theEntry;
						while ((theEntry = s.GetNextEntry ()) != null) {

							if (theEntry.IsDirectory) {
								string directoryName = Path.Combine (destinationDirectory, theEntry.FileName);
								// Entries whose combined path resolves outside the destination are
								// skipped, both here and for files.
								if (!IsInsideDirectory (destinationDirectory, directoryName)) {
									continue;
								}
								if (!Directory.Exists (directoryName)) {
									Directory.CreateDirectory (directoryName);
								}
							} else {
								if (theEntry.FileName != string.Empty) { // Could have an invalid dir entry.
									string filePath = Path.Combine (destinationDirectory, theEntry.FileName);

									if (!IsInsideDirectory (destinationDirectory, filePath)) {
										continue;
									}

									if (StringUtils.Contains (Path.GetExtension (filePath), "xml", StringComparison.CurrentCultureIgnoreCase)) {
										destinationFilePath = filePath;
									}

									using (FileStream streamWriter = File.Create (filePath)) {
										int size = 2048;
										byte[] data = new byte[2048];
										// Copies the current entry in 2048-byte chunks until Read
										// returns 0, which marks the end of that entry.
										while (true) {
											size = s.Read (data, 0, data.Length);
											if (size > 0) {
												streamWriter.Write (data, 0, size);
											} else {
												break;
											}
										}
										streamWriter.Close ();
									}
								}
							}
						}
						s.Close ();
					}
				} else {
					return false;
				}

				return true;	
			}
			catch (Exception ex)
			{
				return false;
			}
		}

		/// <summary>
		/// Both paths are made absolute, and a trailing separator is added so that base "/out" does
		/// not match "/output/x". For example, base "/tmp/out" with entry "../x" gives "/tmp/x",
		/// which fails. The comparison ignores case.
		/// </summary>
		private static bool IsInsideDirectory(string baseDirectory, string path)
		{
			string basePath = Path.GetFullPath(baseDirectory);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				basePath += Path.DirectorySeparatorChar;
			}

			string fullPath = Path.GetFullPath(path);
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Reads the file as ISO-8859-1 and deserializes it with the given namespace as default.
		/// The DTD is ignored and a null resolver keeps external resources unresolved. There is no
		/// catch, so I/O and XML errors reach the caller.
		/// </summary>
		public FileProcResult ProcessATResponseFile(string filePath)
		{
			using (StreamReader sr = new StreamReader(filePath, Encoding.GetEncoding("ISO-8859-1")))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(FileProcResult), "https://servicos.portaldasfinancas.gov.pt/sgdtpf/fileProcessingResult/");
				XmlReaderSettings settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
				using (XmlReader reader = XmlReader.Create(sr, settings))
				{
					var atResponseResult = (FileProcResult)serializer.Deserialize(reader);

					return atResponseResult;
				}
			}
		}
		
		/// <summary>
		/// DocumentNumber is split on space and slash, so "GT 3/125" gives type "GT", serieId 3 and
		/// serieAno 125, the last being matched against the number column. A parse failure, a type
		/// missing from GlobalListXConfigDocumentsTypes or a database error ends the whole loop.
		/// The exception is logged and "" is returned, while updates already run stay applied.
		/// </summary>
		public string ValidateResponse(FileProcResult atResponseResult)
		{
			try
			{
				string result = String.Empty;


				foreach (AtDocumentInfo document in atResponseResult.DocumentInfo)
				{
					string[] identificadores = document.DocumentNumber.Split(' ', '/');
					string documentType = identificadores[0];
					int serieId = int.Parse(identificadores[1]);
					int serieAno = int.Parse(identificadores[2]);

					int documentTypeId = Utils.GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(d => d.KeyId == documentType).Id;

					// Each branch tags the table holding the document with 'p', 'a' or 'm', and
					// that letter picks the table for the UPDATE below.
					var query = "SELECT " +
					            "    source.sourcebilling as sourcebilling " +
					            "FROM" +
					            "    (SELECT " +
					            "        'p' AS sourcebilling " +
					            "    FROM" +
					            "        documentsheaders " +
					            "    WHERE" +
					            "        number = " + serieAno + " AND serieid = " + serieId +
					            "            AND documenttypeid = " + documentTypeId + " UNION ALL SELECT " +
					            "        'a' AS sourcebilling " +
					            "    FROM" +
					            "        docheaderscanceled " +
					            "    WHERE" +
					            "        number = " + serieAno + " AND serieid = " + serieId +
					            "            AND documenttypeid = " + documentTypeId + " UNION ALL SELECT " +
					            "        'm' AS sourcebilling " +
					            "    FROM" +
					            "        docheadersmanual " +
					            "    WHERE" +
					            "        number = " + serieAno + " AND serieid = " + serieId +
					            "            AND documenttypeid = " + documentTypeId + ") AS source";

					var resultSalesDocument = Db.CurrentDatabase.GetDataRow(query);
				
					if (resultSalesDocument != null && !resultSalesDocument.IsNull("sourcebilling"))
					{
						// The code is put into the UPDATE unquoted, so it is written only when its
						// text is all digits.
						if (IsNumericCode(Convert.ToString(document.ATDocCodeID)))
						{
							switch (resultSalesDocument["sourcebilling"].ToString())
							{
								case "p":
									Db.CurrentDatabase.ExecuteCommand("update documentsheaders set ATDocCodeID = " + document.ATDocCodeID + " WHERE number = " + serieAno + " AND serieid = " + serieId + " AND documenttypeid = " + documentTypeId + ";");
									break;
								case "a":
									Db.CurrentDatabase.ExecuteCommand("update docheaderscanceled set ATDocCodeID = " + document.ATDocCodeID + " WHERE number = " + serieAno + " AND serieid = " + serieId + " AND documenttypeid = " + documentTypeId + ";");
									break;
								case "m":
									Db.CurrentDatabase.ExecuteCommand("update docheadersmanual set ATDocCodeID = " + document.ATDocCodeID + " WHERE number = " + serieAno + " AND serieid = " + serieId + " AND documenttypeid = " + documentTypeId + ";");
									break;
								default:
									break;
							}
						}
						// Appended for every document found, even when its code was not numeric
						// and nothing was written.
						result += "Documento: " + document.DocumentNumber + " Código Atribuído: " + document.ATDocCodeID + "\n";
					}
				}

				// Error lines follow all the document lines.
				foreach (ATErrorBE error in atResponseResult.Error)
				{
					result += "Linha: " + error.LineNumber + " Erro: " + error.ErrorMessage + "\n";
				}

				return result;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return "";
			}
		}

		/// <summary>
		/// Accepts only ASCII digits: "123" is true, while "12a", "-1" and null or empty are false.
		/// </summary>
		private static bool IsNumericCode(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return false;
			}

			foreach (char c in value)
			{
				if (c < '0' || c > '9')
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true only for a new document whose entity VAT is not "999999990" or whose type
		/// is a GlobalDocument, with HoldingTaxType not 1, ClientCountryCode 351,
		/// UseTransportationWS on, a shipment document type, and both AT username and password set.
		/// </summary>
		private bool CheckShipmentWebservice(ItemTransactionDocument document)
		{
			if (document.IsNew)
			{
				if (document.Entity.Vat != "999999990" || document.TypeEntity.GlobalDocument)
				{
					if (document.Entity.HoldingTaxType != 1 &&
					    SolroMex.ClientCountryCode == 351 &&
					    GlobalVars.GlobalXConfigBE.UseTransportationWS &&
					    document.TypeEntity.IsShipmentDocument())
					{
						if (string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.UsernameAT) || string.IsNullOrEmpty(GlobalVars.GlobalXConfigBE.PasswordAT))
						{
							return false;
						}

						return true;
					}
				}
			}

			return false;
		}

		public bool ObtainWebserviceATCodeID(ItemTransactionDocument document, bool validate)
		{
			// With validate false, the checks are skipped and the web service is always called.
			if (validate && !CheckShipmentWebservice(document))
			{
				return false;
			}

			return ObtainWebserviceATCodeID(document);
		}

		/// <summary>
		/// response[0] is the status. On "OK", response[4] is the code; it is copied onto the
		/// document only if the provider stored it, and true is returned either way. A status
		/// starting with TIMEOUT or ERROR is thrown as is, any other status is thrown with
		/// response[2], and every exception is logged and rethrown.
		/// </summary>
		public bool ObtainWebserviceATCodeID(ItemTransactionDocument document)
		{

			try
			{
				var tsWs = new TransportationWebService(document);
				var response = tsWs.ValidaEnvio();

				if (response != null)
				{
					if (response[0] == "OK")
					{
						if (_provider.UpdateATDocCodeID(document.Number, document.Series, document.Type, response[4]))
						{
							document.ATDocCodeId = response[4];
						}

						return true;
					}
					else if (response[0].StartsWith("TIMEOUT") || response[0].StartsWith("ERROR"))
					{
						throw new Exception(response[0]);
					}
					else
					{
						throw new Exception("ERRO: " + response[2]);
					}
				}
				else
				{
					throw new Exception("ERRO: Webservice não retornou resposta.");
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Rfc2898DeriveBytes takes IVa as the password and the salt wrapped between fixed strings,
		/// and its first 16 bytes become an AES-128 key, also used as the IV. Returns Base64, or ""
		/// after logging any error.
		/// </summary>
		public static string Encrypt(string text, string salt)
		{
			try
			{
				using (Aes aes = new AesManaged())
				{
					var rgb = new Rfc2898DeriveBytes(Encoding.UTF8.GetString(IVa, 0, IVa.Length), Encoding.UTF8.GetBytes("SALT_PLACEHOLDER" + salt + "SALT_PLACEHOLDER"));
					aes.Key = rgb.GetBytes(16);
					aes.IV = aes.Key;

					using (MemoryStream ms = new MemoryStream())
					{
						using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
						{
							byte[] buffer = Encoding.UTF8.GetBytes(text);
							cs.Write(buffer, 0, buffer.Length);
							cs.FlushFinalBlock();
						}

						byte[] buffer2 = ms.ToArray();

						string response = Convert.ToBase64String(buffer2);
						return response;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return string.Empty;
			}
		}

		/// <summary>
		/// Derives the same key and IV as Encrypt. Invalid Base64 or a different salt throws, which
		/// yields "", the same result as decrypting an empty plaintext.
		/// </summary>
		public static string Decrypt(string text, string salt)
		{
			try
			{
				using (Aes aes = new AesManaged())
				{
					var rgb = new Rfc2898DeriveBytes(Encoding.UTF8.GetString(IVa, 0, IVa.Length), Encoding.UTF8.GetBytes("SALT_PLACEHOLDER" + salt + "SALT_PLACEHOLDER"));
					aes.Key = rgb.GetBytes(16);
					aes.IV = aes.Key;

					using (MemoryStream ms = new MemoryStream())
					{
						using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
						{
							byte[] buffer = Convert.FromBase64String(text);
							cs.Write(buffer, 0, buffer.Length);
							// Flush does not write the final padded block. Disposing cs at the end
							// of the using does, which is why ms.ToArray is read only after that
							// block.
							cs.Flush();
						}

						byte[] buffer2 = ms.ToArray();

						string response = Encoding.UTF8.GetString(buffer2, 0, buffer2.Length);
						return response;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				return string.Empty;
			}
		}
	}
}
