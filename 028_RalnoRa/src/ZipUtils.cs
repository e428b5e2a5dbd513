namespace RalnoRa
{
	using System.IO;
	using Ionic.Zip;

	public class ZipUtils
	{

		public ZipUtils() { }

		/// <summary>
		/// Zip a file.
		/// </summary>
		/// <returns>The file path of the newly zipped file</returns>
		/// <param name="fullPath">Full path.</param>
		public string ZipFile(string fullPath)
		{
            if (File.Exists(fullPath))
			{
				FileInfo file = new FileInfo(fullPath);
				string zipFilePath = Path.Combine(file.Directory.FullName, Path.ChangeExtension(file.Name, ".zip"));
				using (ZipFile zip = new ZipFile())
				{
					zip.AddFile(fullPath, ".");
                    zip.Save(zipFilePath);
                }

				return zipFilePath;
			}
			else throw new IOException("File not found");
		}


        /// <summary>
        /// Zip multiple files to an ouput file
        /// </summary>
        /// <param name="fileList"></param>
        /// <param name="outputFilePath"></param>
        /// <param name="directoryPathInArchive"></param>
        /// <returns></returns>
        public string ZipFiles(string[] fileList, string outputFilePath, string directoryPathInArchive = ".")
        {

            using (ZipFile zip = new ZipFile())
            {
                zip.AddFiles(fileList, directoryPathInArchive);
                zip.Save(outputFilePath);
            }

            return outputFilePath;
        }


        /// <summary>
        /// Zip the content of a directory (does not include the directory it self)
        /// </summary>
        /// <param name="fullDirectoryPath"></param>
        /// <param name="outputFilePath">Where to save the zipfile. If this parameter is null, the zip file will be in the fullDirectoryPath parent folder</param>
        /// <returns></returns>
        public string ZipDirectory(string fullDirectoryPath, string outputFilePath = null)
        {
            string zipFilePath = outputFilePath;

            if (Directory.Exists(fullDirectoryPath))
            {
                using (ZipFile zip = new ZipFile())
                {
                    zip.AddDirectory(fullDirectoryPath, ".");

                    if (zipFilePath == null) zipFilePath = fullDirectoryPath + ".zip";

                    zip.Save(zipFilePath);
                }

                return zipFilePath;
            }
            else throw new IOException("File not found");            
        }

	}
}
