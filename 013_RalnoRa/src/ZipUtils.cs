/*
 * Creates and extracts zip archives with the Ionic.Zip library: a single file, a list of files or
 * a whole directory can be packed, and an archive can be unpacked into a chosen or derived folder.
 * The packing methods return the path of the archive they wrote.
 */
using System;
using System.IO;
using Ionic.Zip;

namespace RalnoRa
{
    public class ZipUtils
    {
        public ZipUtils()
        {

        }

        public string ZipFile(string fullPath)
        {
            if (File.Exists(fullPath))
            {
                FileInfo fileInfo = new FileInfo(fullPath);

                // The archive goes beside the source with only the extension changed, e.g.
                // C:\logs\report.txt becomes C:\logs\report.zip.
                string zipedFile = Path.Combine(fileInfo.Directory.FullName, Path.ChangeExtension(fileInfo.Name, ".zip"));

                using(Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddFile(fullPath, ".");
                    zip.Save(zipedFile);
                }

                return zipedFile;
            }
            else {
                // A missing source file raises IOException instead of producing an archive.
                throw new IOException("File not found");
            }
        }

        /// <summary>
        /// The list goes to AddFiles as given, and the return value is simply outputFilePath.
        /// </summary>
        public string ZipFiles(string[] fileList, string outputFilePath, string directoryPathInArchive = ".")
        {
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
            {
                zip.AddFiles(fileList, directoryPathInArchive);
                zip.Save(outputFilePath);
            }

            return outputFilePath;
        }

        public string ZipDirectory(string fullDirectoryPath, string outputFilePath = null)
        {   
            string outputFile = outputFilePath;

            if (Directory.Exists(fullDirectoryPath))
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile())
                {
                    zip.AddDirectory(fullDirectoryPath, ".");
                    if (outputFile == null)
                    {
                        // Without an output path, the archive is named after the directory, e.g.
                        // C:\data\logs produces C:\data\logs.zip.
                        outputFile = fullDirectoryPath + ".zip";
                    }
                    zip.Save(outputFile);
                }

                return outputFile;
            }
            else
            {
                throw new IOException("File not found");
            }
        }

        public void UnZip(string zipFilePath, string outputDirectoryPath = null)
        {
            using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(zipFilePath))
            {
                if (outputDirectoryPath == null)
                {
                    // The archive's extension is removed, e.g. C:\out\data.zip extracts into
                    // C:\out\data.
                    zip.ExtractAll(Path.ChangeExtension(zipFilePath, null), ExtractExistingFileAction.OverwriteSilently);
                }
                else
                {
                    // OverwriteSilently replaces files that already exist in the target folder
                    // without raising an error.
                    zip.ExtractAll(outputDirectoryPath, ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }
    }
}
