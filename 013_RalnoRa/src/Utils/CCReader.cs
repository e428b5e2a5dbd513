using System;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// A citizen card reader: reads the card in the reader and signs PDF files with the card's
    /// signature certificate.
    /// </summary>
    public interface ICitizenCardDevice
    {
        /// <summary>The card in the reader; null when there is none.</summary>
        CitizenCardInfo Read();

        /// <summary>Signs the PDF file in place.</summary>
        void SignPdf(string filePath);
    }

    /// <summary>
    /// The citizen card reader of this machine (Device, given by whoever provides the card
    /// middleware). Without a reader every call answers with an error saying so.
    /// </summary>
    public static class CCReader
    {
        private const string NoReader = "Não foi encontrado nenhum leitor de cartão de cidadão.";

        public static ICitizenCardDevice Device { get; set; }

        /// <summary>
        /// The card in the reader; null, with the reason in response, when there is no reader, no
        /// card or it cannot be read.
        /// </summary>
        public static CitizenCardInfo ReadCard(out FunctionResponse response)
        {
            response = new FunctionResponse(true);
            if (Device == null)
            {
                response.AppendError(NoReader);
                return null;
            }

            try
            {
                CitizenCardInfo card = Device.Read();
                if (card == null)
                {
                    response.AppendError("Não foi encontrado nenhum cartão de cidadão no leitor.");
                }

                return card;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                response.AppendError(ex.Message);
                return null;
            }
        }

        /// <summary>Signs the PDF file with the card in the reader.</summary>
        public static FunctionResponse SignPdf(string filePath)
        {
            var response = new FunctionResponse(true);
            if (Device == null)
            {
                response.AppendError(NoReader);
                return response;
            }

            try
            {
                Device.SignPdf(filePath);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                response.AppendError(ex.Message);
            }

            return response;
        }
    }
}
