/*
 * Builds, reads and clears JSON update messages. GenerateUpdateMessageFile serializes an
 * UpdateMessage to "<updateVersion>.message" in the working directory. GetUpdateMessage either
 * reads a local "autopen.message.upd" two directories up, or picks the newest matching file in the
 * FTP "messages/" folder and downloads it when its number is at least the version UpdateUtils
 * reports. Each file it reads is deleted once parsed; any failure is logged and yields null.
 * RemoveUpdFiles deletes every ".upd" file under that same parent path, including the local
 * message file.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class UpdateMessageManager
    {
        /// <summary>
        /// Built in the constructor with FromNull; GetUpdateMessage uses only its
        /// GetCurrentUpdateFileVersion.
        /// </summary>
        private UpdateUtils util;
        private string serverLocation = "ftp://updates.example:21/";
        private string ftpUser = "update@updates.example";
        private string ftpPass = "FTP_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Read once per instance; remote names must start with this prefix to be considered, and
        /// it also begins the name requested for download.
        /// </summary>
        private string updateSeries = UpdateUtils.UPDATE_SERIES;

        public UpdateMessageManager()
        {
            util = new UpdateUtils(UpdateUtils.StartupType.FromNull);
        }

        public void GenerateUpdateMessageFile(string applicationVersion, string updateVersion, bool canCancel, Dictionary<string, string> messageText, Dictionary<string, string> messageTitle)
        {
            UpdateMessage message = new UpdateMessage();
            message.ApplicationVersion = applicationVersion;
            message.CanCancelUpdate = canCancel;
            message.Message = messageText;
            message.Title = messageTitle;

             string jsonText = JsonConvert.SerializeObject(message);
             // updateVersion names the file but is not stored in the JSON; an existing file with
             // that name is overwritten.
             File.WriteAllText(updateVersion + ".message", jsonText);
        }

        public UpdateMessage GetUpdateMessage(UpdateType type)
        {
            try
            {
                if (type == UpdateType.AutoUpdate)
                {
                    if (File.Exists("..//..//autopen.message.upd"))
                    {
                        string jsonText = File.ReadAllText("..//..//autopen.message.upd");
                        var message = JsonConvert.DeserializeObject<UpdateMessage>(jsonText);
                        // Deleted only after parsing succeeds, so later calls return null until a
                        // new file appears; if parsing throws, the file stays and null is
                        // returned.
                        File.Delete("..//..//autopen.message.upd");
                        return message;
                    }
                }
                else
                {
                    List<string> files = new List<string>();

                    FTPManager ftpManager = new FTPManager(serverLocation, "messages/", ftpUser, ftpPass);

                    string[] versionFiles = ftpManager.ListFiles();

                    foreach (string f in versionFiles)
                    {
                        if (f.Contains("message"))
                        {
                            // Keeps the text after the last space, so a detailed listing line
                            // reduces to its trailing name; a bare name has no space and is kept
                            // whole.
                            string fName = f.Substring(f.LastIndexOf(' ') + 1);
                            if (fName.StartsWith(updateSeries))
                            {
                                files.Add(fName);
                            }
                        }
                    }

                    // Default string order, reversed so the greatest name comes first:
                    // "S0100.message" precedes "S0099.message". This matches numeric order only
                    // while the digits have equal width.
                    files.Sort();
                    files.Reverse();

                    int latestMessageVersion = 0;

                    if (files.Count > 0)
                    {
                        // Takes the four characters after the first; for "S0100.message" this
                        // gives "0100", which parses to 100. A name shorter than five characters
                        // throws here, and the exception is caught and logged.
                        files[0] = files[0].Substring(1, 4);

                        int i = 0;
                        if (int.TryParse(files[0], out i))
                        {
                            latestMessageVersion = i;
                        }
                        else
                        {
                            latestMessageVersion = 0;
                        }
                    }
                    else
                    {
                        latestMessageVersion = 0;
                    }

                    // Messages numbered below the current update file version are ignored, and an
                    // equal number counts. With 0 (no match or unparsable digits), this passes
                    // only when the current version is 0 or less.
                    if (latestMessageVersion >= util.GetCurrentUpdateFileVersion())
                    {
                        // The number is written without leading zeros, so 100 becomes prefix +
                        // "100.message".
                        string fileName = updateSeries.ToString() + latestMessageVersion + ".message";


                        ftpManager.DownloadFile(fileName, null);

                        if (File.Exists(fileName))
                        {
                            string jsonText = File.ReadAllText(fileName);
                            var message = JsonConvert.DeserializeObject<UpdateMessage>(jsonText);
                            File.Delete(fileName);
                            return message;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }            

            return null;
        }

        public void RemoveUpdFiles()
        {
            try
            {
                // Recursive search; deletion stops at the first file that cannot be deleted, the
                // error is logged, and the remaining files stay.
                string[] dirs = Directory.GetFiles("..//..//", "*.upd", SearchOption.AllDirectories);
                foreach (string d in dirs)
                {
                    File.Delete(d);
                }
            }
            catch (Exception ex)
            {                
                Log.Write(ex);
            }
            
        }

    }
}
