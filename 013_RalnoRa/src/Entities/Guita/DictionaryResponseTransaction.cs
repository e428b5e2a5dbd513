/*
 * Maps a transaction status-reason code to two Portuguese strings, a short description and a
 * longer message. GetResponseForStatus is the only public entry point. It builds the lookup table
 * fresh through GetResponseDictionary, checks for the key, and copies both fields of the matching
 * ResponseDetails into its out parameters. An unknown code gives null for both outputs instead of
 * an exception. No state is kept between calls, so any instance gives the same answers.
 */
using System.Collections.Generic;

namespace RalnoRa.Entities.Guita
{
    public class DictionaryResponseTransaction
    {
        /// <summary>
        /// statusReason must match a key exactly, including the "GT_" prefix and letter case,
        /// because the dictionary uses the default ordinal comparer. For example, "GT_2001" gives
        /// "Indeferido" plus the insufficient-funds message, while "gt_2001" gives two nulls. A
        /// null statusReason makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public void GetResponseForStatus(string statusReason, out string description, out string message)
        {
            // The table is rebuilt on every call and never cached, so an edit to
            // GetResponseDictionary takes effect with no other change.
            Dictionary<string, ResponseDetails> responseForStatus = GetResponseDictionary();

            // The key is checked first because the indexer throws KeyNotFoundException for a
            // missing key.
            if (responseForStatus.ContainsKey(statusReason))
            {
                description = responseForStatus[statusReason].Description;
                message = responseForStatus[statusReason].Message;
            }
            else
            {
                // Both out parameters must be assigned on every path. Callers should read a null
                // pair as "code not in the table".
                description = null;
                message = null;
            }
        }

        /// <summary>
        /// Keys must be unique: on a duplicate, the collection initializer's Add throws
        /// ArgumentException, and that would surface on the first GetResponseForStatus call.
        /// </summary>
        private static Dictionary<string, ResponseDetails> GetResponseDictionary()
        {
            // Description takes one of three values: "Aceitado" only for GT_2000, "Processamento"
            // only for GT_4015 (request in progress), and "Indeferido" for every other code.
            // Callers can therefore tell success, pending and rejection apart by Description
            // alone. Entry order does not matter for lookup.
            return new Dictionary<string, ResponseDetails>
            {
                {
                    "GT_2000", new ResponseDetails
                        { Description = "Aceitado", Message = "Êxito. Operação concluída com êxito" }
                },
                {
                    "GT_1000", new ResponseDetails
                        { Description = "Indeferido", Message = "Número de telefone inválido" }
                },
                {
                    "GT_1001", new ResponseDetails
                        { Description = "Indeferido", Message = "Formato de quantidade inválida" }
                },
                {
                    "GT_1005", new ResponseDetails
                        { Description = "Indeferido", Message = "Número de Telefone / Pagamento Online desativado no GUITA APP" }
                },
                {
                    "GT_1008", new ResponseDetails
                        { Description = "Indeferido", Message = "Tempo limite de execução da solicitação de recurso (verifique a tabela de temporização)" }
                },
                {
                    "GT_2001", new ResponseDetails
                        { Description = "Indeferido", Message = "Fundos insuficientes para concluir a transação" }
                },
                {
                    "GT_2002", new ResponseDetails
                        { Description = "Indeferido", Message = "Desarmado / Rejeitado pelo cliente" }
                },
                {
                    "GT_3030", new ResponseDetails
                        { Description = "Indeferido", Message = "Valor excede o limite / Valor inferior ao mínimo permitido" }
                },
                {
                    "GT_4000", new ResponseDetails
                        { Description = "Indeferido", Message = "Solicitação incorreta, Atributo necessário ou inválido, Serviço indisponível, Operação não executada" }
                },
                {
                    "GT_4006", new ResponseDetails
                        { Description = "Indeferido", Message = "Solicitação de recurso já processada/concluída" }
                },
                {
                    "GT_4007", new ResponseDetails
                        { Description = "Indeferido", Message = "Recurso pai já processado/concluído" }
                },
                {
                    "GT_4008", new ResponseDetails
                        { Description = "Indeferido", Message = "Solicitação de recurso cancelada" }
                },
                {
                    "GT_4011", new ResponseDetails
                        { Description = "Indeferido", Message = "Credenciais de conta inválidas fornecidas" }
                },
                {
                    "GT_4012", new ResponseDetails
                        { Description = "Indeferido", Message = "Token inválido / expirado." }
                },
                {
                    "GT_4015", new ResponseDetails
                        { Description = "Processamento", Message = "Solicitação de recurso em andamento / solicitada" }
                },
                {
                    "GT_4030", new ResponseDetails
                        { Description = "Indeferido", Message = "A conta está bloqueada / bloqueada / desativadaa" }
                },
                {
                    "GT_4040", new ResponseDetails
                        { Description = "Indeferido", Message = "Recurso não encontrado" }
                },
                {
                    "GT_6004", new ResponseDetails
                        { Description = "Indeferido", Message = "Falha de comunicação" }
                },
                {
                    "GT_6040", new ResponseDetails
                        { Description = "Indeferido", Message = "Conta não encontrada" }
                },
                {
                    "GT_4010", new ResponseDetails
                        { Description = "Indeferido", Message = "Token de autorizaçao inválida" }
                },
                {
                    "GT_9000", new ResponseDetails
                        { Description = "Indeferido", Message = "Erro desconhecido / Erro genérico" }
                }
            };
        }

        /// <summary>
        /// One entry of the table. GetResponseForStatus passes out its two strings, never the
        /// object itself.
        /// </summary>
        public class ResponseDetails
        {
            public string Description { get; set; }
            public string Message { get; set; }
        }
    }
}
