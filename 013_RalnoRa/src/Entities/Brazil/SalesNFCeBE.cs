/*
 * Stores the fiscal data of a Brazilian sale document, such as receipt number, QR code, dates,
 * issue type and counters, and works out where its XML files live on disk. The path helpers build
 * names under the NFCe, NFe and NFSe folders below the working directory, split by year and month.
 * GetFileNameFrom and GetFileNameBaseFrom first probe names based on the document identifier
 * before falling back to names based on the access key. DeleteUnusedDoc removes one such file and
 * its backup copy, and GetAccessKeyProperty cuts a field out of a 44-character access key.
 */
using System;
using System.IO;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil
{
    public class SalesNFCeBE : BRFiscalDocumentInfo
    {
        /// <summary>
        /// Each value names a field GetAccessKeyProperty can cut from a key; the numbers only
        /// select a field and are not character positions.
        /// </summary>
        public enum AccessKeyProperty
        {
            UFCode = 0,
            AAMM = 1,
            CNPJ = 2,
            DocumentModel = 3,
            SerieId = 4,
            Number = 5,
            EmissionType = 6,
            NumericCode = 7,
            DV = 8
        }

        /// <summary>
        /// Computed once from the current directory when the type is first used, so a later change
        /// of working directory does not move these folders.
        /// </summary>
        public static string NFCePath = Path.Combine(Directory.GetCurrentDirectory(), "NFCe");
        public static string NFePath = Path.Combine(Directory.GetCurrentDirectory(), "NFe");
        public static string NFSePath = Path.Combine(Directory.GetCurrentDirectory(), "NFSe");
        /// <summary>
        /// The layout schemas (XSD) the NF-e and NFC-e messages are checked against before sending.
        /// </summary>
        public static string NFeSchemasPath = Path.Combine(NFePath, "Schemas");
        /// <summary>
        /// Returns the first match of three candidates: an identifier-based name in
        /// NFCePath\&lt;year&gt;\&lt;month&gt;, then an identifier-based name directly in NFCePath.
        /// Failing both, it returns an access-key-based name without checking that it exists. Year
        /// and month are not zero-padded, so month 3 gives the folder "3".
        /// </summary>
        public static String GetFileNameFrom(SalesDocument salesDocument, SalesNFCeBE salesNfce, String fileName)
        {
            string tempFileName = fileName;
            // Both NFe.xml and procNFe.xml map to envio.xml for the identifier-based names, so
            // identifier "A/12" with "procNFe.xml" probes "A-12-envio.xml".
            if(fileName == "NFe.xml" || fileName == "procNFe.xml") { tempFileName = "envio.xml"; }
            string currentPath = System.IO.Path.Combine(NFCePath, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString(), salesDocument.DocumentIdentifier.Replace("/", "-") + "-" + tempFileName);
            // currentPath is already a full path under NFCePath, so Path.Combine returns it
            // unchanged and the probe checks that exact file.
            if (System.IO.File.Exists(System.IO.Path.Combine(NFCePath, currentPath)))
            {
                return currentPath;
            }
            string currentPathLegacy = System.IO.Path.Combine(NFCePath,  salesDocument.DocumentIdentifier.Replace("/", "-") + "-" + tempFileName);
            if (System.IO.File.Exists(System.IO.Path.Combine(NFCePath, currentPathLegacy)))
            {
                return currentPathLegacy;
            }
            // Documents older than the tick cutoff in the comment keep the older key-based naming.
            // NFe.xml and procNFe.xml both become NFe.xml, and anything not NFC-e, NFS-e included,
            // goes under NFePath.
            if (salesDocument.OsDate.Ticks < 636869952000000000L) //ANTES DE 01/03/2019
            {
                if (fileName == "procNFe.xml" || fileName == "NFe.xml") { tempFileName = "NFe.xml"; }
                if(salesNfce.DocumentType == BRDocumentType.NFCe)
                {
                    return System.IO.Path.Combine(NFCePath, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString(), salesNfce.AccessKey + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + "-" + tempFileName);
                }
                else
                {
                    return System.IO.Path.Combine(NFePath, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString(), salesNfce.AccessKey + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + "-" + tempFileName);
                }
            }
            else
            {
                // From the cutoff on, the file name is used as given, without the NFe.xml mapping,
                // and NFS-e gets its own NFSePath folder.
                if (salesNfce.DocumentType == BRDocumentType.NFCe)
                {
                    return System.IO.Path.Combine(NFCePath, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString(), salesNfce.AccessKey + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + "-" + fileName);
                }
                else if(salesNfce.DocumentType == BRDocumentType.NFSe)
                {
                    return System.IO.Path.Combine(NFSePath, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString(), salesNfce.AccessKey + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + "-" + fileName);
                }
                else
                {
                    return System.IO.Path.Combine(NFePath, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString(), salesNfce.AccessKey + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + "-" + fileName);
                }
            }
        }
        /// <summary>
        /// Follows the same order as GetFileNameFrom, but only NFe.xml maps to envio.xml for the
        /// identifier-based probes. Those two results are relative to NFCePath, while the key-based
        /// fallbacks are full paths.
        /// </summary>
        public static String GetFileNameBaseFrom(DocumentHeaderBE docHeader, SalesNFCeBE salesNfce, String fileName)
        {
            string tempFileName = fileName;
            if (fileName == "NFe.xml") { tempFileName = "envio.xml"; }
            string currentPath = System.IO.Path.Combine(docHeader.OsDate.Year.ToString(), docHeader.OsDate.Month.ToString(), docHeader.DocumentIdentifier.Replace("/", "-") + "-" + tempFileName);
            if (System.IO.File.Exists(System.IO.Path.Combine(NFCePath, currentPath)))
            {
                return currentPath;
            }
            string currentPathLegacy = docHeader.DocumentIdentifier.Replace("/", "-") + "-" + tempFileName;
            if (System.IO.File.Exists(System.IO.Path.Combine(NFCePath, currentPathLegacy)))
            {
                return currentPathLegacy;
            }
            if (docHeader.OsDate.Ticks < 636869952000000000L) //ANTES DE 01/03/2019
            {
                if (fileName == "procNFe.xml" || fileName == "NFe.xml") { tempFileName = "NFe.xml"; }
                if (salesNfce.DocumentType == BRDocumentType.NFCe)
                {
                    return System.IO.Path.Combine(NFCePath, docHeader.OsDate.Year.ToString(), docHeader.OsDate.Month.ToString(), salesNfce.AccessKey + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + "-" + tempFileName);
                }
                else
                {
                    return System.IO.Path.Combine(NFePath, docHeader.OsDate.Year.ToString(), docHeader.OsDate.Month.ToString(), salesNfce.AccessKey + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + "-" + tempFileName);
                }
            }
            else
            {
                if (salesNfce.DocumentType == BRDocumentType.NFCe)
                {
                    return System.IO.Path.Combine(NFCePath, docHeader.OsDate.Year.ToString(), docHeader.OsDate.Month.ToString(), salesNfce.AccessKey + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + "-" + fileName);
                }
                else if (salesNfce.DocumentType == BRDocumentType.NFSe)
                {
                    return System.IO.Path.Combine(NFSePath, docHeader.OsDate.Year.ToString(), docHeader.OsDate.Month.ToString(), salesNfce.AccessKey + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + "-" + fileName);
                }
                else
                {
                    return System.IO.Path.Combine(NFePath, docHeader.OsDate.Year.ToString(), docHeader.OsDate.Month.ToString(), salesNfce.AccessKey + (fileName == "procEventoNFe.xml" ? "_110111_01" : "") + "-" + fileName);
                }
            }
        }
        /// <summary>
        /// A file of the NFC-e folder of that year and month, named as given.
        /// </summary>
        public static String GetFileNameFrom(int year, int month, String fileName)
        {
            return System.IO.Path.Combine(NFCePath, year.ToString(), month.ToString(), fileName);
        }
        public static String GetNFeFileNameFrom(int year, int month, String fileName)
        {
            return System.IO.Path.Combine(NFePath, year.ToString(), month.ToString(), fileName);
        }
        /// <summary>
        /// Access-key form of the NFC-e path: key K with "envio.xml" gives
        /// NFCePath\&lt;year&gt;\&lt;month&gt;\K-envio.xml.
        /// </summary>
        public static String GetFileNameFrom(int year, int month, String accesskey, String fileName)
        {
            return System.IO.Path.Combine(NFCePath, year.ToString(), month.ToString(), accesskey + "-" + fileName);
        }
        public static String GetNFeFileNameFrom(int year, int month, String accesskey, String fileName)
        {
            return System.IO.Path.Combine(NFePath, year.ToString(), month.ToString(), accesskey + "-" + fileName);
        }

        /// <summary>
        /// fileName is passed without extension, so "envio" matches "&lt;key&gt;-envio.xml". Model
        /// 65 is searched under NFCePath, model 10 from March 2019 on under NFSePath and every other
        /// model under NFePath. The month folder must
        /// exist, because GetFiles throws otherwise.
        /// </summary>
        public static void DeleteUnusedDoc(SalesDocument salesDocument, SalesNFCeBE salesNfce, String fileName)
        {
            string currentPath;
            DirectoryInfo sourceFolder;
            if (salesNfce.DocumentType == BRDocumentType.NFCe)
            {
                currentPath = System.IO.Path.Combine(NFCePath, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString());
                sourceFolder = new DirectoryInfo(currentPath);
            } else { 
                currentPath = System.IO.Path.Combine((salesNfce.DocumentType == BRDocumentType.NFSe && salesDocument.OsDate.Ticks >= 636869952000000000L) ? NFSePath : NFePath, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString());
                sourceFolder = new DirectoryInfo(currentPath);
            }
            // GetFiles returns an array snapshot, so deleting inside the loop does not disturb the
            // iteration; the name comparison is exact and case-sensitive.
            foreach (var file in sourceFolder.GetFiles())
            {
                if (file.Name == salesNfce.AccessKey + "-" + fileName + ".xml")
                {
                    file.Delete();
                }
            }
            // For every model, the backup copy is searched in BackupLocation\year\month using the
            // NFCe settings. A missing year or month folder under the backup root is skipped.
            if (GlobalVars.GlobalNfceConfig != null && !String.IsNullOrEmpty(GlobalVars.GlobalNfceConfig.BackupLocation) && Directory.Exists(GlobalVars.GlobalNfceConfig.BackupLocation))
            {
                currentPath = System.IO.Path.Combine(GlobalVars.GlobalNfceConfig.BackupLocation, salesDocument.OsDate.Year.ToString(), salesDocument.OsDate.Month.ToString());
                sourceFolder = new DirectoryInfo(currentPath);
                foreach (var file in (sourceFolder.Exists ? sourceFolder.GetFiles() : new FileInfo[0]))
                {
                    if (file.Name == salesNfce.AccessKey + "-" + fileName + ".xml")
                    {
                        file.Delete();
                    }
                }
            }
        }

        public SalesNFCeBE()
        {
            // DeliveryDate starts at a fixed early value parsed from text, while CancelationDate
            // keeps DateTime.MinValue. New objects default to NFC-e and issue type Item1.
            DeliveryDate = Convert.ToDateTime("1900-01-01");
            DocumentType = BRDocumentType.NFCe;
            IssueType = RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4.TNFeInfNFeIdeTpEmis.Item1;
        }

        public static String GetAccessKeyProperty(String accesskey, AccessKeyProperty property)
        {
            // A null key or one shorter than 44 characters gives an empty string for every
            // property. Longer keys are accepted, and only their first 44 characters are read.
            if (accesskey == null || accesskey.Length < 44)
            {
                return "";
            }

            // Character layout of the key: UFCode 0–1, AAMM 2–5, CNPJ 6–19, DocumentModel 20–21,
            // SerieId 22–24, Number 25–33, EmissionType 34, NumericCode 35–42, DV 43. So
            // DocumentModel returns characters 20 and 21.
            switch (property)
            {
                case AccessKeyProperty.UFCode:
                    return accesskey.Substring(0, 2);
                case AccessKeyProperty.AAMM:
                    return accesskey.Substring(2, 4);
                case AccessKeyProperty.CNPJ:
                    return accesskey.Substring(6, 14);
                case AccessKeyProperty.DocumentModel:
                    return accesskey.Substring(20, 2);
                case AccessKeyProperty.SerieId:
                    return accesskey.Substring(22, 3);
                case AccessKeyProperty.Number:
                    return accesskey.Substring(25, 9);
                case AccessKeyProperty.EmissionType:
                    return accesskey.Substring(34, 1);
                case AccessKeyProperty.NumericCode:
                    return accesskey.Substring(35, 8);
                case AccessKeyProperty.DV:
                    return accesskey.Substring(43, 1);
            }
            // Reached only for a value outside the enum, such as a cast integer, and gives an
            // empty string.
            return "";
        }

        public String ReceiptNumber { get; set; }
        public String QRCode { get; set; }
        public DateTime DeliveryDate { get; set; }
        public DateTime CancelationDate { get; set; }

        public TNFeInfNFeIdeTpEmis IssueType { get; set; }

        /// <summary>
        /// TryCount and EventCount are plain counters; nothing in this class changes them.
        /// </summary>
        public int TryCount { get; set; }

        public String AdditionalInfo { get; set; }
        public int EventCount { get; set; }
    }
}
