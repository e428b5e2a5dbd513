using System;
using System.Net;
using System.IO;
using System.Text;

namespace RalnoRa.Business
{
    /// <summary>
    /// Class that implements the FTP Protocol
    /// </summary>
    public class FTPManager
    {
        /// <summary>
        /// Holds the remote size read by DownloadFile, so progress is only meaningful when one
        /// download runs at a time on this instance.
        /// </summary>
        private int dataLength;
        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="server">location of the ftp server</param>
        /// <param name="username">Username of the account. Use "anonymous" for anonymous accounts.</param>
        /// <param name="password">Password of the account. Use "" for anonymous accounts.</param>
        public FTPManager(string server, string folder, string username, string password)
        {
            Server = server;
            Folder = folder;
            Username = username;
            Password = password;
        }

        /// <summary>
        /// Ceiling announced through SetProgressCounter; DownloadFile always sets it to 100, so
        /// progress values are percentages.
        /// </summary>
        private int maxProgress = 0;
        
        public class IncrementedProgressArgs : EventArgs
        {
            public int Progress { get; set; }
        }

        public class SetProgressCounterArgs : EventArgs
        {
            public int Count { get; set; }
        }

        /// <summary>
        /// Both events are static, so every FTPManager instance raises them to the same
        /// subscribers; a handler cannot tell two concurrent transfers apart except by sender.
        /// </summary>
        public static event EventHandler<IncrementedProgressArgs> IncrementedProgress;
        public static event EventHandler<SetProgressCounterArgs> SetProgressCounter;
        public void OnSetProgressCounter(object sender, SetProgressCounterArgs args)
        {
            if (SetProgressCounter != null)
            {
                SetProgressCounter(sender, args);
            }
        }

        public void OnIncrementedProgress(object sender, IncrementedProgressArgs args)
        {
            if (IncrementedProgress != null)
            {
                IncrementedProgress(sender, args);
            }
        }


        /// <summary>
        /// Method to create sub directories under ftp server folder from the specified path .
        /// <param name="pathToCreate">path to create at the server</param>
        /// </summary>
        public Boolean MakeDir(String pathToCreate)
        {
            // Builds each segment from the server root, under the segment before it, so "a/b"
            // creates "b" inside "a". Callers pass Folder itself as the path.
            FtpWebRequest reqFTP = null;
            Stream ftpStream = null;

            string[] subDirs = pathToCreate.Split('/');
            string currentDir = this.Server;

            // An empty segment from a leading, trailing or doubled slash still sends a request,
            // and any failure, including a directory that already exists, returns false at once
            // and leaves later segments uncreated.
            foreach (string subDir in subDirs)
            {
                try
                {
                    currentDir = currentDir + "/" + subDir;
                    reqFTP = (FtpWebRequest)FtpWebRequest.Create(currentDir);
                    reqFTP.Method = WebRequestMethods.Ftp.MakeDirectory;
                    reqFTP.UseBinary = true;
                    reqFTP.Credentials = new NetworkCredential(Username, Password);
                    FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                    ftpStream = response.GetResponseStream();
                    ftpStream.Close();
                    response.Close();
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    return false;
                }
            }
            return true;
        }

        #region Properties
        /// <summary>
        /// Location of the server.
        /// </summary>
        public string Server { get; set; }
        /// <summary>
        /// Name of the specific folder on the server
        /// </summary>
        public string Folder { get; set; }
        /// <summary>
        /// Username for the ftp account
        /// </summary>
        public string Username { get; set; }
        /// <summary>
        /// Password for the ftp account
        /// </summary>
        public string Password { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Downloads a specified file to the current directory on the local computer, or to the given download path
        /// </summary>
        /// <param name="filename">The name of the file to be downloaded</param>
        		public bool DownloadFile(string filename, string downloadPath = null)
        {
            string fullServerPath = "";
            // Progress is reported as a percentage, so the counter is fixed at 100 before the
            // first increment.
            maxProgress = 100;
            SetProgressCounterArgs setProgressCounterargs = new SetProgressCounterArgs();
            setProgressCounterargs.Count = maxProgress;
            OnSetProgressCounter(this, setProgressCounterargs);
            fullServerPath = (this.Server + "/" + this.Folder);
            try
            {
                // get the file size to download
                FtpWebRequest fwr = (System.Net.FtpWebRequest)WebRequest.Create(fullServerPath + "/" + filename);
                fwr.Method = WebRequestMethods.Ftp.GetFileSize;
                fwr.Credentials = new NetworkCredential(Username, Password);
                fwr.UsePassive = true;
                fwr.UseBinary = true;
                fwr.KeepAlive = true;
                fwr.ReadWriteTimeout = 10000;
                // A separate SIZE request runs first because the download stream gives no length;
                // a file of 2 GB or more overflows the int cast, and a size of zero makes the
                // percentage infinite.
                using (WebResponse sizeResponse = fwr.GetResponse())
                    dataLength = (int)sizeResponse.ContentLength;

                FtpWebRequest ftpRequest = (System.Net.FtpWebRequest)WebRequest.Create(fullServerPath + "/" + filename);
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                ftpRequest.Credentials = new NetworkCredential(Username, Password);
                ftpRequest.UsePassive = true;
                ftpRequest.UseBinary = true;
                ftpRequest.KeepAlive = false;
                
                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();
                Stream ftpStream = response.GetResponseStream();
                byte[] buffer = new byte[32768];
                int totalBytesRead = 0;
                
                // Without a download path the file lands in the process's current directory under
                // the remote name.
                string completeLocalFileName = filename;
                
                // Se tiver download path, concatena ao nome do ficheiro
                if (String.IsNullOrEmpty(downloadPath) == false)
                {
                    completeLocalFileName = Path.Combine(downloadPath, filename);
                }
                
                using (FileStream zipFileStream = File.Create(completeLocalFileName, 32768))
                {
                    while (true)
                    {
                        int bytesRead = ftpStream.Read(buffer, 0, buffer.Length);
                        // Adding before the zero check is harmless because a zero read adds
                        // nothing.
                        totalBytesRead += bytesRead;
                        if (bytesRead <= 0)
                            break;

                        zipFileStream.Write(buffer, 0, bytesRead);
                        // Example: 16384 of 65536 bytes read gives 25; rounding can report 100
                        // before the last chunk.
                        double progresspercentage = (Convert.ToDouble(totalBytesRead) / this.dataLength) * 100;
                        IncrementedProgressArgs args = new IncrementedProgressArgs();
                        args.Progress = Convert.ToInt32(progresspercentage);
                        OnIncrementedProgress(this, args);
                    }
                }

                ftpStream.Close();
                response.Close();
                return true;
            }
            catch (Exception ex)
            {
 
                RalnoRa.Utils.Log.Write("Couldn't download the file from the server. Details: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Uploads a file to the FTP Server
        /// </summary>
        /// <param name="filename">path of the file on the system to be uploaded</param>
        public bool UploadFile(string filename)
        {
            string fullServerPath = "";
            FtpWebRequest ftpRequest = null;
            Stream strRemote = null;
            int buffLength = 32768; // buffer size
            fullServerPath = (this.Server + "/" + this.Folder);

            string remotefilename;

            try
            {
                // LastIndexOf returns -1 when there is no separator, so +1 keeps the whole name;
                // only a null filename reaches the catch.
                remotefilename = filename.Substring(filename.LastIndexOf(Path.DirectorySeparatorChar) + 1);
            }
            catch
            {
                remotefilename = filename;
            }

            try
            {
				// The file is stored under Folder with its local name only, replacing any
				// directory part.
				ftpRequest = (FtpWebRequest)FtpWebRequest.Create(fullServerPath + "/" + remotefilename);
                //set credentials, file action is upload, data represented in binary format
                ftpRequest.Credentials = new NetworkCredential(Username, Password);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = false;

                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                strRemote = ftpRequest.GetRequestStream();

                // Opened only after the remote stream exists, so a missing local file fails after
                // the server connection is made.
                FileStream fileStream = new FileStream(filename, FileMode.Open);
                byte[] byteBuffer = new byte[buffLength];
                int bytesRead = fileStream.Read(byteBuffer, 0, buffLength);

                // A write failure returns before the local and remote streams are closed.
                try
                {
                    //write to buffer
                    while (bytesRead != 0)
                    {
                        strRemote.Write(byteBuffer, 0, bytesRead);
                        bytesRead = fileStream.Read(byteBuffer, 0, buffLength);
                    }
                }
                catch (Exception errr)
                {
                    RalnoRa.Utils.Log.Write("Couldn't upload the file to the server. Details: " + errr);
                    return false;
                }


                fileStream.Close();
                // Closing the request stream is what completes the upload; no response is read, so
                // a server-side rejection may go unreported.
                strRemote.Close();
                ftpRequest = null;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write("Couldn't upload the file to the server. Details: " + ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes a file on the FTP server
        /// </summary>
        /// <param name="filename">The name of the file to be deleted.</param>
        public bool DeleteFile(string filename)
        {
            string fullServerPath = "";
            FtpWebRequest ftpRequest = null;
            fullServerPath = (this.Server + "/" + this.Folder);

            try
            {
                
                //Create FTP request
				ftpRequest = (FtpWebRequest)FtpWebRequest.Create(fullServerPath + "/" + filename);
                //set credentials, file action is Delete, data represented in binary format
                ftpRequest.Credentials = new NetworkCredential(Username, Password);
                ftpRequest.UseBinary = true;
                ftpRequest.UsePassive = true;
                ftpRequest.KeepAlive = false;
                ftpRequest.Method = WebRequestMethods.Ftp.DeleteFile;

                //Get ftp response
                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();
                response.Close();
                return true;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write("Couldn't delete the file from the server. Details: " + ex);
                return false;
            }
        }

        /// <summary>
        /// Lists files on the FTP server
        /// </summary>
        /// <returns>String array with the names of the files of the server of the 
        ///  current path</returns>
        public string[] ListFiles()
        {
            try
            {
                FtpWebRequest ftpRequest;
                
                // Lists Folder under Server; the result is the raw detail lines, not bare file
                // names.
                string fullServerPath = (this.Server + "/" + this.Folder);

                ftpRequest = (FtpWebRequest)FtpWebRequest.Create(fullServerPath);
                //set result type, action and credentials
                ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                ftpRequest.Credentials = new NetworkCredential(Username, Password);
                FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse();
                Stream responseStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(responseStream);
                StringBuilder sb = new StringBuilder();

                //read all detailed file names
                string file = reader.ReadLine();

                while (file != null)
                {
                    sb.Append(file);
                    sb.Append("\n");
                    file = reader.ReadLine();
                }
                //stays null if no files are found
                string[] files = null;

                if(sb.Length > 0)
                {
                    // Drops the final newline so Split does not add an empty last entry; for
                    // "a\nb\n" the result is ["a","b"].
                    sb.Remove(sb.ToString().LastIndexOf('\n'), 1);
                    files = sb.ToString().Split('\n');
                }

                reader.Close();
                response.Close();
                // An empty listing gives an empty array, while any failure gives null, so callers
                // must check both.
                if (files == null)
                    files = new string[0];
                return files;
            }
            catch (Exception ex)
            {
                return null;
            }
            
        }

        /// <summary>
        /// The entries of the current folder (files and sub-folders), read from the detailed
        /// listing; null when the listing failed.
        /// </summary>
        public System.Collections.Generic.List<FTPObject> ListDir()
        {
            string[] lines = ListFiles();
            if (lines == null)
                return null;

            var entries = new System.Collections.Generic.List<FTPObject>();
            foreach (string line in lines)
            {
                FTPObject entry = FTPObject.FromListingLine(line);
                if (entry != null)
                    entries.Add(entry);
            }
            return entries;
        }

        #endregion
    }
}
