/*
 * Two small helpers for imported files. One moves a file into a PDTImports folder beside it and
 * stamps the new name with the current time. The other checks that a start position and a length
 * fit inside a word of a given length.
 */
using System;
using System.IO;

namespace RalnoRa.GC.Core.Utils
{
    public static class PDTUtils
    {
        public static void MoveFilePDT(string originalPath)
        {
            try
            {
                // Only the parts before the first and second dot are reused. A name with no dot
                // makes index 1 throw, and the catch below ends the method without moving
                // anything.
                string[] splittedFileName = Path.GetFileName(originalPath).Split('.');
                string dirPath = Path.GetDirectoryName(originalPath);

                // ==> Create "PDTImports" dir if not exists
                if (!Directory.Exists(dirPath + "\\PDTImports"))
                {
                    Directory.CreateDirectory(dirPath + "\\PDTImports");
                }

                // The new name is the first part, an underscore, the local time as
                // day-month-year_hour-minute-second, a dot, then the second part.
                var destPath = dirPath + "\\PDTImports\\" + splittedFileName[0] + "_" + DateTime.Now.ToString("ddMMyyyy_HH-mm-ss") + "." + splittedFileName[1];

                File.Move(originalPath, destPath);
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Example: posIni 2, length 3, wordLength 5 gives 3 &lt;= 5 - 2, so the result is true.
        /// Length 4 or posIni 5 gives false. Zero or negative lengths are always rejected.
        /// </summary>
        public static bool ValidateLength(int posIni, int length, int wordLength)
        {
            if (posIni >= 0 && posIni < wordLength && length > 0 && length <= (wordLength - posIni))
            {
                return true;
            }

            return false;
        }
    }
}
