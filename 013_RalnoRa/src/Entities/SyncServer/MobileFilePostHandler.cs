/*
 * Routes posted mobile files by their tag and writes accepted ones into the log folder.
 * HandleMobileFilePost accepts only the "AppLogger" tag. SaveMobileFile gets a timestamped path
 * from GetUniqueFilePath, decodes the Base64 payload and writes the bytes. After logging, it turns
 * any failure into a MobileException.
 */
using System;
using System.IO;
using RalnoRa.Utils;

namespace RalnoRa.Entities.SyncServer
{
    public class MobileFilePostHandler
    {
        const string _xdOrdersLogPostTag = "AppLogger";

        public static void HandleMobileFilePost(PostMobileFileMessage postMobileFileMessage)
        {
            var postTag = postMobileFileMessage.PostTag;

            // The tag match is ordinal and case-sensitive, so any other tag, including null,
            // throws NotImplementedException.
            if (postTag == _xdOrdersLogPostTag)
            {
                SaveMobileFile(postMobileFileMessage.MobileFile);
            }
            else
            {
                throw new NotImplementedException("File tag '" + postTag + "' is not implemented for handling mobile files.");
            }
        }

        private static void SaveMobileFile(MobileFile mobileFile)
        {
            // This stays empty when GetUniqueFilePath itself throws, so the error log then shows
            // an empty intended path.
            var filePath = string.Empty;

            try 
            {
                filePath = GetUniqueFilePath(mobileFile.Name, mobileFile.Extension);

                // Invalid Base64 throws FormatException here, and the catch below converts it like
                // any write failure.
                File.WriteAllBytes(filePath, Convert.FromBase64String(mobileFile.EncodedDataBytes));

                Log.Write("Arquivo móvel recebido: salvo em " + filePath + ".");
            }
            catch (Exception ex)
            {
                var message = "Erro inesperado ao salvar o arquivo móvel.";
                
                Log.Write(message + " Caminho pretendido: " + filePath + ".", ex, Constant.LogFile);

                // Callers see only the error code and the generic message; the original exception
                // reaches only the log.
                throw new MobileException(ErrorCode.CANT_WRITE_LOG_FILE, message);
            }
        }

        private static string GetUniqueFilePath(string fileName, string extension)
        {
            var filename = "";
            var now = DateTime.Now;
            // The stamp holds day, month, hour, minute and second, with no year. For example, name
            // "app" and extension "txt" give a name shaped like "app-ddMM-HHmmss.txt", with digits
            // in place of the letters.
            var timestamp = now.ToString("ddMM-HHmmss");
            filename = fileName + "-" + timestamp + "." + extension;

            // An empty PathLog falls back to the process's current directory.
            var basePath = string.IsNullOrEmpty(Constant.PathLog) ? "." : Constant.PathLog;
            var baseFullPath = Path.GetFullPath(basePath);
            // The trailing separator makes the prefix test below match only inside the folder
            // itself. With base "C:\logs\", the path "C:\logs2\a.txt" fails the check, while a
            // bare "C:\logs" would let it pass.
            if (!baseFullPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFullPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                baseFullPath += Path.DirectorySeparatorChar;
            }

            var filePath = Path.Combine(basePath, filename);
            var fullFilePath = Path.GetFullPath(filePath);
            // Names or extensions containing ".." or rooted parts that resolve outside the base
            // folder are rejected here; the comparison ignores case.
            if (!fullFilePath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
            {
                throw new UnauthorizedAccessException("File path '" + fullFilePath + "' is outside the log folder.");
            }

            // Returns the combined path, which stays relative when PathLog is relative, not the
            // resolved full path.
            return filePath;
        }
    }
}
