/*
 * Moves database backups and finished documents to an FTP server described by
 * GlobalVars.GlobalFTPRepositoryConfig, and lists, downloads and probes what is stored there.
 * Every upload, download, listing and probe is skipped while a debugger is attached. A document
 * upload first writes the document locally, as a PDF through the supplied printing engine, as JSON
 * in a .xdd file, or both. It then picks a remote name that avoids or replaces an existing one,
 * uploads the file and deletes the local copy. Backup uploads and asynchronous document uploads
 * run on a BackgroundWorker, and errors inside their try blocks are logged rather than thrown.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Interfaces;
using Newtonsoft.Json;
using System;

namespace RalnoRa.Business
{
	public class FTPDocumentManager
	{
        #region Constants

		private const string BackupDirName = "backups";

        #endregion

		#region Attributes

		/// <summary>
		/// Each upload call replaces this field with a new worker; a previous worker is not awaited
		/// and keeps running.
		/// </summary>
		private BackgroundWorker backgroundWorker;

		#endregion

		#region Constructors

		public FTPDocumentManager()
		{
		}

		#endregion

        #region Public Methods

		public void UploadBackup(string backupFile)
        {
            if (Debugger.IsAttached)
                return;
        
			FTPRepositoryConfig ftpRepository = GlobalVars.GlobalFTPRepositoryConfig;

			// Nothing is uploaded unless SaveDatabaseBackup is set; when it is, the work runs on a
			// background worker and the call returns at once.
			if (ftpRepository.SaveDatabaseBackup)
            {
				this.backgroundWorker = new BackgroundWorker();
				this.backgroundWorker.DoWork += (sender, e) =>
                {
					try
					{
						FTPManager ftpManager = new FTPManager(ftpRepository.ServerAddress, BackupDirName, ftpRepository.ServerUser, ftpRepository.ServerPassword);

						ftpManager.MakeDir(BackupDirName);

						ftpManager.UploadFile(backupFile);
					}
					catch (System.Exception ex)
					{
						Log.Write(string.Format("Unable to upload backup file {0}: {1}", backupFile, ex));
					}
				};
				this.backgroundWorker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// Returns at once; the same checks and upload as UploadDocumentSync run on a background
		/// worker.
		/// </summary>
		public void UploadDocument(Entities.Document document, IDocumentPrinter printingEngine)
        {
			this.backgroundWorker = new BackgroundWorker();
			this.backgroundWorker.DoWork += (sender, e) =>
            {
				this.UploadDocumentSync(document, printingEngine);
			};
			this.backgroundWorker.RunWorkerAsync();
		}

		public void UploadDocumentSync(Entities.Document document, IDocumentPrinter printingEngine)
        {
            if (Debugger.IsAttached)
                return;
        
			FTPRepositoryConfig ftpRepository = GlobalVars.GlobalFTPRepositoryConfig;

			if (document == null)
				return;

			// Skip an export if Settings have a filtering for document type and items needs to be excluded

			if (!ftpRepository.ConfigIncludedByDocumentType)
			{
				// With the per-kind flags, type 0 needs IncludeSales, type 1 needs
				// IncludePurchases and a ReceiptDocument needs IncludeReceipts, so a receipt of
				// type 0 needs both; any other document passes.
				if (document.TypeEntity.DocumentType == 0 && !ftpRepository.IncludeSales)
					return;

				if (document.TypeEntity.DocumentType == 1 && !ftpRepository.IncludePurchases)
					return;

				if (document is ReceiptDocument && !ftpRepository.IncludeReceipts)
					return;
			}
			else
            {
				// In list mode, only documents whose type entity id is in the list are sent.
				if (!ftpRepository.IncludedDocumentTypeIdList.Contains(document.TypeEntity.Id))
					return;
			}

            try
            {
				// Manage upload to FTP server

				FTPManager ftpManager = null;

				// With grouping, the document goes into a directory named after the account's
				// KeyId; otherwise the manager is opened with an empty directory.
				if (ftpRepository.GroupDocumentsByKeyId)
                {
					ftpManager = new FTPManager(ftpRepository.ServerAddress, document.Account.KeyId, ftpRepository.ServerUser, ftpRepository.ServerPassword);
					ftpManager.MakeDir(document.Account.KeyId);
				}
				else
					ftpManager = new FTPManager(ftpRepository.ServerAddress, "", ftpRepository.ServerUser, ftpRepository.ServerPassword);

				// Save document as PDF to a temp directory

                string docName = document.DocumentIdentifier.Replace('/', '-').Replace(' ', '_');

                // docName replaces '/' with '-' and spaces with '_', so an identifier such as FT
                // 2/15 becomes FT_2-15. The files are written under that name relative to the
                // current directory.
                if (ftpRepository.SaveDocumentAsPDF)
                {
    				printingEngine.Export(document, null, Path.GetFullPath(docName + ".pdf"));
                }

                // Save document as JSON to a temp directory

                if (ftpRepository.SaveDocumentAsJSON)
                {
                    // A serialization or write error is logged here and does not end the method.
                    try
                    {
                        string jsonFile = Path.GetFullPath(docName + ".xdd");
                        string jsonDoc = JsonConvert.SerializeObject(document);
                        File.WriteAllText(jsonFile, jsonDoc);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(String.Format("Unable to export JSON file for bunker (Document {0}): {1}", document.DocumentIdentifier, ex));
                    }
                }
    
                string documentNamePDF = docName + ".pdf";
                string documentNameJSON = docName + ".xdd";
    
				// When any listed entry contains docName followed by '_' or '.', both target names
				// get a suffix of date and time parts joined by dots, with no zero padding; for
				// example, a time of 9:05:03 ends in .9.5.3.pdf.
				string[] docList = ftpManager.ListFiles();
    
				for (int i = 0; i < docList.Length; i++)
                {
					// Document already exists, so just add a suffix of Year.Month.Day_Time

					if (docList[i].Contains(docName + "_") || docList[i].Contains(docName + "."))
                    {
						DateTime time = DateTime.Now;

						documentNamePDF = docName + "_" + time.Year + "." + time.Month + "." + time.Day + "."
						                              + time.Hour + "." + time.Minute + "." + time.Second + ".pdf";

						documentNameJSON = docName + "_" + time.Year + "." + time.Month + "." + time.Day + "."
						                              + time.Hour + "." + time.Minute + "." + time.Second + ".xdd";

						break;
					}
				}

                if (ftpRepository.SaveDocumentAsPDF)
                {
                    // A changed name means a copy already exists on the server. With history kept,
                    // the local file is renamed to the suffixed name and uploaded beside the old
                    // one. Otherwise the remote docName.pdf is deleted and the local file is
                    // uploaded under the plain name in its place.
                    if (documentNamePDF != docName + ".pdf")
                    {
                        if (ftpRepository.MaintainDocumentHistory)
                        {
                            // Maintain History

                            File.Move(docName + ".pdf", documentNamePDF);

							ftpManager.UploadFile(documentNamePDF);

							// Delete file in device

                            File.Delete(documentNamePDF);
                        }
                        else
                        {
                            // Maintain only last version of file

							ftpManager.DeleteFile(docName + ".pdf");

							ftpManager.UploadFile(docName + ".pdf");

							// Delete file in device

							File.Delete(docName + ".pdf");
                        }
                    }
                    else
                    {
    					ftpManager.UploadFile(documentNamePDF);
    
						// Delete file in device

                        File.Delete(documentNamePDF);
                    }
                }

                if (ftpRepository.SaveDocumentAsJSON)
                {
                    // Same choice as for the PDF, applied to the .xdd file.
                    if (documentNameJSON != docName + ".xdd")
                    {
                        if (ftpRepository.MaintainDocumentHistory)
                        {
                            // Maintain History
    
                            File.Move(docName + ".xdd", documentNameJSON);
    
                            ftpManager.UploadFile(documentNameJSON);
    
							// Delete file in device

                            File.Delete(documentNameJSON);
                        }
                        else
                        {
                            // Maintain only last version of file
    
                            ftpManager.DeleteFile(docName + ".xdd");

							ftpManager.UploadFile(docName + ".xdd");

							// Delete file in device

							File.Delete(docName + ".xdd");
                        }
                    }
                    else
                    {
                        ftpManager.UploadFile(documentNameJSON);

						// Delete file in device

						File.Delete(documentNameJSON);
                    }
                }
			}
			catch (System.Exception ex)
			{
                Log.Write(string.Format("Unable to export file for bunker (Document {0}): {1}", document.DocumentIdentifier, ex));
			}
		}

        /// <summary>
        /// Returns whatever FTPManager.DownloadFile reports, or false under a debugger; errors are
        /// not caught here.
        /// </summary>
        public bool DownloadDocument(string downloadPath, string filename)
        {
            if (Debugger.IsAttached)
                return false;

            FTPRepositoryConfig aws = GlobalVars.GlobalFTPRepositoryConfig;

            FTPManager ftpManager = new FTPManager(aws.ServerAddress, "", aws.ServerUser, aws.ServerPassword);

            return ftpManager.DownloadFile(filename, downloadPath);
        }

		/// <summary>
		/// Defaults to PDF files only.
		/// </summary>
		public List<string> GetDocumentList()
        {
			return this.GetDocumentList(".pdf");
		}

		public List<string> GetDocumentList(params string[] fileExtensions)
        {
            List<string> documentList = new List<string>();
        
            if (Debugger.IsAttached)
                return documentList;
        
			FTPRepositoryConfig ftpRepository = GlobalVars.GlobalFTPRepositoryConfig;
			
            try
            {
				FTPManager ftpManager = new FTPManager(ftpRepository.ServerAddress, "", ftpRepository.ServerUser, ftpRepository.ServerPassword);

				string[] docList = ftpManager.ListFiles();

				if (docList == null)
					return documentList;
				
				for (int i = 0; i < docList.Length; i++)
				{
                    // Each listing line is read as a long-format entry: one starting with 'd' is a
                    // directory, and the name is the text after the last space. Directories other
                    // than backups, '.' and '..' are listed one level deep, and their matches come
                    // back as the subdirectory combined with the file name. Top-level files come
                    // back by name alone.
                    if (docList[i].StartsWith("d")) // Directory
                    {
                        string subDir = docList[i].Substring(docList[i].LastIndexOf(' ') + 1);
                        
                        if (subDir.Equals(BackupDirName) || subDir.Equals(".") || subDir.Equals(".."))
							continue;
                        
						FTPManager ftpManager2 = new FTPManager(ftpRepository.ServerAddress, subDir, ftpRepository.ServerUser, ftpRepository.ServerPassword);

						string[] subDocList = ftpManager2.ListFiles();
                        
						for (int j = 0; j < subDocList.Length; j++)
                        {
				            string fileName = subDocList[j].Substring(subDocList[j].LastIndexOf(' ') + 1);

                            // A file is added once for each extension it matches, so overlapping
                            // extensions such as .pdf and pdf add it twice.
                            foreach (string validExtension in fileExtensions)
                            {
    				            if (fileName.EndsWith(validExtension))
                                {
                                    documentList.Add(Path.Combine(subDir, fileName));
    				            }
                            }
                        }
                    }
                    else // File
                    {
                        string tmp = docList[i];
                        string fileName = tmp.Substring(tmp.LastIndexOf(' ') + 1);

                        foreach (string validExtension in fileExtensions)
                        {
				            if (fileName.EndsWith(validExtension))
                            {
				                documentList.Add(fileName);
				            }
                        }
                    }
				}
			}
			catch (System.Exception ex)
			{
                Log.Write(ex);
			}
            
            return documentList;
		}

        /// <summary>
        /// True only when a root listing comes back non-null without throwing; false under a
        /// debugger or on any exception.
        /// </summary>
        public bool ServerAccessible()
        {
            if (!Debugger.IsAttached)
            {
                FTPRepositoryConfig ftpRepository = GlobalVars.GlobalFTPRepositoryConfig;

                try
                {
                    FTPManager ftpManager = new FTPManager(ftpRepository.ServerAddress, "", ftpRepository.ServerUser, ftpRepository.ServerPassword);

                    return ftpManager.ListFiles() != null;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
