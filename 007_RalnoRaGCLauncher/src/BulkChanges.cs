/*
 * Runs a simple script of file and directory operations read from updateoperations.upd in the
 * working directory, one line at a time, and records the outcome of each line in
 * updateoperations.log. Each line is an operation name followed by one or two paths separated by
 * '$'; blank lines and lines starting with '#' are skipped. A failing operation is logged with its
 * error and the run goes on, so later lines still execute. After the loop the script file is
 * deleted. App's update sweep calls Start when that file exists.
 */
using System;
using System.IO;

namespace RalnoRa.GC.Launcher
{
    /// <summary>
    /// Holds no state; every call re-reads the script and appends to the log.
    /// </summary>
    public static class BulkChanges
    {
        // Constants
        public const string UpdateOperationsFile = "updateoperations.upd";
        /// <summary>
        /// Only ever appended to, so entries from all runs accumulate.
        /// </summary>
        public const string UpdateOperationsLogFile = "updateoperations.log";

        private const char ParameterIndicator = '$';
        /// <summary>
        /// Checked only at the very start of a line, so "  # note" is not treated as a comment and,
        /// having no '$', is logged as an error.
        /// </summary>
        private const string CommentIndicator = "#";

        // Init
        public static void Start()
        {
            // Log start of run
            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - STARTING NEW UPDATE OPERATIONS RUN\r\n");

            // Run all operations
            foreach (string operation in File.ReadAllLines(UpdateOperationsFile))
            {
                // Ignore if it starts with #, which means it's a comment
                if (operation.StartsWith(CommentIndicator) || string.IsNullOrWhiteSpace(operation))
                {
                    // Skipped lines leave no entry in the log.
                    continue;
                }
                
                // Break segments
                string[] segments = operation.Split(ParameterIndicator);

                // Get first segment
                string operationType = segments[0].Trim();

                // Get first path
                if (segments.Length < 2)
                {
                    // A line with no '$', such as "DELETEDIR old", is logged as an error and not
                    // executed.
                    File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR ON " + operation + "\r\n");
                    continue;
                }
                // Paths are used as written, so relative ones resolve against the working
                // directory.
                string pathOne = segments[1].Trim();

                // Check if there is a second path
                string pathTwo = null;
                // Lines are split on '$', so paths cannot contain it. "MOVEFILE $ old.txt $
                // new.txt" gives "MOVEFILE ", " old.txt " and " new.txt ", which are trimmed
                // above. A line without any '$' has already been logged as an error and skipped.
                if (segments.Length > 2)
                {
                    pathTwo = segments[2].Trim();
                }

                // Perform operation
                switch (operationType)
                {
                    // Names match exactly and case-sensitively after trimming; an unknown name
                    // such as "copyfile" reaches default and is still logged as DONE.
                    case "CREATEDIR":
                        try
                        {
                            // Succeeds without change when the folder already exists.
                            Directory.CreateDirectory(pathOne);
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR ON " + operation + "\r\n");
                            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR DETAILS " + ex.Message + "\r\n");
                            // Skip to next
                            continue;
                        }
                        break;
                    case "DELETEDIR":
                        try
                        {
                            if (Directory.Exists(pathOne))
                            {
                                // The delete is recursive, so everything under the folder goes
                                // too; a missing folder is not an error.
                                Directory.Delete(pathOne, true);
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR ON " + operation + "\r\n");
                            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR DETAILS " + ex.Message + "\r\n");
                            // Skip to next
                            continue;
                        }
                        break;
                    case "MOVEDIR":
                        try
                        {
                            // With only one path the move is skipped, yet the line is still logged
                            // as DONE.
                            if (segments.Length > 2)
                            {
                                Directory.Move(pathOne, pathTwo);
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR ON " + operation + "\r\n");
                            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR DETAILS " + ex.Message + "\r\n");
                            // Skip to next
                            continue;
                        }
                        break;
                    // File.Create truncates an existing file to zero length.
                    case "CREATEFILE":
                        try
                        {
                            // File.Create returns an open stream, so it is disposed right away to release the file
                            using (File.Create(pathOne))
                            {

                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR ON " + operation + "\r\n");
                            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR DETAILS " + ex.Message + "\r\n");
                            // Skip to next
                            continue;
                        }
                        break;
                    case "DELETEFILE":
                        try
                        {
                            // A missing file is not treated as an error.
                            if (File.Exists(pathOne))
                            {
                                File.Delete(pathOne);
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR ON " + operation + "\r\n");
                            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR DETAILS " + ex.Message + "\r\n");
                            // Skip to next
                            continue;
                        }
                        break;
                    case "MOVEFILE":
                        try
                        {
                            if (segments.Length > 2)
                            {
                                // File.Move throws when the destination already exists, and that
                                // is logged like any other failure.
                                File.Move(pathOne, pathTwo);
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR ON " + operation + "\r\n");
                            File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR DETAILS " + ex.Message + "\r\n");
                            // Skip to next
                            continue;
                        }
                        break;
                    default:
                        break;
                }

                // Reached only when the operation did not throw, since failed operations continue
                // past this.
                File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - DONE " + operation + "\r\n");
            }

            // All done, delete the operation file or it will continue to be run every time
            try
            {
                File.Delete(UpdateOperationsFile);
            }
            catch (Exception ex)
            {
                // If the deletion fails, the script stays in place and the failure is only logged,
                // not thrown.
                File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR DELETING OPERATIONS FILE\r\n");
                File.AppendAllText(UpdateOperationsLogFile, DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ERROR DETAILS " + ex.Message + "\r\n");
            }
        }
    }
}
