using System;
using System.IO;

namespace RalnoRa.Utils
{
    public static partial class Utils
    {
        /// <summary>
        /// For an ATCUD document (Portugal, from the ATCUD date on): its series must be communicated
        /// to the tax authority as active and have a validation code, the check the sales manager
        /// makes when the document is numbered. The response holds the error otherwise.
        /// </summary>
        public static RalnoRa.Entities.FunctionResponse ValidateSerieATCUD(RalnoRa.Entities.Document document)
        {
            var response = new RalnoRa.Entities.FunctionResponse(true);
            if (document?.TypeEntity == null || document.SeriesEntity == null)
                return response;

            if (NeedATCUDValidation() && document.TypeEntity.IsATCUDDocument() && document.SeriesEntity.SourceBilling != (int)SourceBilling.Z
                && document.CreateDate >= Constant.ATCUD_DATE)
            {
                var counter = new RalnoRa.Data.DocumentCounterProvider().Get(document.TypeEntity.Id, document.SeriesEntity.Id);
                if (counter == null || counter.ATSeriesState != SeriesCommunicationState.Active || string.IsNullOrEmpty(counter.DocumentSeriesId))
                    response.AppendError("Para criar documentos, a série que está a usar tem de estar comunicada à AT, como ativa e código de validação atribuido.");
            }
            return response;
        }

        /// <summary>
        /// The folder can be written to (created first when asked and missing).
        /// </summary>
        public static bool CheckDirectoryAccess(string directory, bool create)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    if (!create)
                        return false;
                    Directory.CreateDirectory(directory);
                }
                string probe = Path.Combine(directory, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>A random code of the given length (letters and digits) the user types back to confirm an operation.</summary>
        public static string CreatePassword(int length)
        {
            const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
            var random = new Random();
            var code = new char[length];
            for (int i = 0; i < length; i++)
                code[i] = chars[random.Next(chars.Length)];
            return new string(code);
        }

        /// <summary>
        /// The series validation code (ATCUD) of a counter may change only while the counter has
        /// numbered no document; the response holds the error otherwise.
        /// </summary>
        public static RalnoRa.Entities.FunctionResponse ValidateDocumentSerieIdUpdate(RalnoRa.Entities.XConfigDocumentsCountersBE counter)
        {
            var response = new RalnoRa.Entities.FunctionResponse(true);
            if (counter != null && counter.Counter > 0)
                response.AppendError("O código de validação da série não pode ser alterado: já foram emitidos documentos com este contador.");
            return response;
        }

        /// <summary>The file can be opened for writing (it is not locked by another program); a missing file can be.</summary>
        public static bool CheckFileAccess(string fileName)
        {
            if (!File.Exists(fileName))
                return true;
            try
            {
                using (File.Open(fileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                    return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
