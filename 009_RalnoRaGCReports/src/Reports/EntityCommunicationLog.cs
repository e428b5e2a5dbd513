/*
 * Lists entity communication log entries sent within a date range, optionally limited to one
 * customer. The constructor registers a date group that defaults to the last seven days and a
 * customer lookup that starts empty. GetQuery filters by SendDate and adds the customer condition
 * only when a customer is chosen. GetValuesFromDataTable maps each row into
 * EntityCommunicationLogData and turns known descriptor prefixes into fixed labels; SetValues
 * stores the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Reports
{
    public class EntityCommunicationLogData
    {
        [DisplayNameLocalized((int)CoreTranslationTable.Common_KeyId)]
        public string KeyId { get; set; }

        [DisplayNameLocalized((int)CoreTranslationTable.Common_ComunicationDescriptor)]
        public string CommunicationDescriptor { get; set; }

        [DisplayNameLocalized((int)CoreTranslationTable.Common_SendDate)]
        public DateTime SendDate { get; set; }

        /// <summary>
        /// The stored integer is shown through the EntityCommunicationType enum template.
        /// </summary>
        [EnumCellTemplate(typeof(EntityCommunicationType), false, false)]
        [DisplayNameLocalized((int)CoreTranslationTable.Common_ComunicationType)]
        public EntityCommunicationType CommunicationType { get; set; }

        [DisplayNameLocalized((int)CoreTranslationTable.Common_Subject)]
        public string Subject { get; set; }

        [DisplayNameLocalized((int)CoreTranslationTable.Common_SentTo)]
        public string SentTo { get; set; }

        [BrowsableFlags(BrowsableFlagTypes.BrowsableFlagInternal)]
        public string Guid { get; set; }
    }

    [ClassTranslation((int)CoreTranslationTable.Common_EntityCommunicationLog)]
    [ReportDataType(typeof(EntityCommunicationLogData))]
    public class EntityCommunicationLogReport : ReportBase
    {
        public override string Name => Language.Translate((int)CoreTranslationTable.Common_EntityCommunicationLog);

        public override IList Values => _values;
        public override Type ValuesType => typeof(EntityCommunicationLogData);

        /// <summary>
        /// An empty Value turns the customer filter off in GetQuery.
        /// </summary>
        private readonly ReportParameterLookup<string, Entity> _customerParameter;
        private List<EntityCommunicationLogData> _values = new List<EntityCommunicationLogData>();

        public EntityCommunicationLogReport()
        {
            // The ParamHolder @customerKeyId matches the placeholder that GetQuery appends.
            _customerParameter = new ReportParameterLookup<string, Entity>() { Name = "Customer", Caption = Language.Translate((int)CoreTranslationTable.Common_Customer), Value = "", ParamHolder = "@customerKeyId", Dynamic = false };

            ParameterGroups.Add
            (
                new ReportParameterGroup(Language.Translate((int)CoreTranslationTable.Common_PeriodoAnalisys))
                {
                    // Defaults are computed when the report is built: InitialDate is seven days
                    // before today and EndDate is today. With the inclusive BETWEEN this covers
                    // eight calendar days. The ParamHolders @initialDate and @finalDate match the
                    // SQL.
                    Parameters = new List<ReportParameter>()
                    {
                        new ReportParameter<Date>() { Name = "InitialDate", Description =  Language.Translate((int)CoreTranslationTable.Common_SendDateHint), Caption = Language.Translate((int)CoreTranslationTable.Common_InitialDateCaption), CaptionWidth = 65, Value = (Date)DateTime.Now.AddDays(-7).Date, ParamHolder = "@initialDate", Dynamic = false, ShowOnWidget = true },
                        new ReportParameter<Date>() { Name = "EndDate", Description =  Language.Translate((int)CoreTranslationTable.Common_EndSendDateHint), Caption = Language.Translate((int)CoreTranslationTable.Common_EndDateCaption) , CaptionWidth = 65, Value = (Date)DateTime.Now.Date, ParamHolder = "@finalDate", Dynamic = false, ShowOnWidget = true }
                    }
                }
            );

            ParameterGroups.Add
            (
                new ReportParameterGroup
                {
                    Parameters = new List<ReportParameter>(1) { _customerParameter }
                }
            );
        }

        public override ReportQuery GetQuery()
        {
            // date(SendDate) reduces the timestamp to a day, so BETWEEN includes every entry on
            // both the initial and the final day.
            var query = new ReportQuery
            {
                Sql = "SELECT * FROM EntityComunicationLog WHERE date(SendDate) BETWEEN @initialDate AND @finalDate"
            };
            
            // A blank or whitespace-only value counts as no customer, so the KeyId condition is
            // left out.
            if (!string.IsNullOrWhiteSpace(_customerParameter.Value))
            {
                query.Sql += " AND KeyId = @customerKeyId";
            }

            return query;
        }

        /// <summary>
        /// Columns are read as they are spelled in the table, such as ComunicationDescriptor and
        /// SendedTo. A missing SendDate falls back to DateTime.MinValue. The integer cast to
        /// EntityCommunicationType is not checked, so an unknown code is kept as a raw enum value.
        /// </summary>
        public override IList GetValuesFromDataTable(DataTable data)
        {
            var reportData = new List<EntityCommunicationLogData>();

            foreach (DataRow row in data.Rows)
            {
                reportData.Add(new EntityCommunicationLogData
                {
                    KeyId = row.GetValueOrFallback<string>("KeyId"),
                    CommunicationDescriptor = ParseCommunicationDescription(row.GetValueOrFallback<string>("ComunicationDescriptor")),
                    SendDate = row.GetValueOrFallback("SendDate", DateTime.MinValue),
                    CommunicationType = (EntityCommunicationType)row.GetValueOrFallback<int>("ComunicationType"),
                    Subject = row.GetValueOrFallback<string>("Subject"),
                    SentTo = row.GetValueOrFallback<string>("SendedTo")
                });
            }

            return reportData;
        }

        /// <summary>
        /// A List&lt;EntityCommunicationLogData&gt; is kept as the same instance. Any other IList
        /// is copied through Cast, which throws InvalidCastException on an element of another type.
        /// Null leaves _values unchanged.
        /// </summary>
        public override void SetValues(IList values)
        {
            if(values is List<EntityCommunicationLogData> values2)
            {
                _values = values2;
                return;
            }
            
            if (values != null)
            {
                _values = values.Cast<EntityCommunicationLogData>().ToList();
            }
        }

        /// <summary>
        /// Maps descriptors by prefix to fixed Portuguese labels that do not go through Language.
        /// Null, empty and unmatched descriptors come back unchanged. For example, any descriptor
        /// that begins with SalesDocument becomes "Documento Venda".
        /// </summary>
        private string ParseCommunicationDescription(string communicationDescriptor)
        {
            if (string.IsNullOrEmpty(communicationDescriptor))
            {
                return communicationDescriptor;
            }

            // The first matching prefix wins. The sales check uses nameof, which yields the plain
            // text "SalesDocument".
            if (communicationDescriptor.StartsWith("CheckingAccountDocument"))
            {
                return "Documento Conta Corrente";
            }
            else if (communicationDescriptor.StartsWith(nameof(RalnoRa.Entities.SalesDocument)))
            {
                return "Documento Venda";
            }
            else if (communicationDescriptor.StartsWith("AgentMonthResumeReport"))
            {
                return "Resumo Mensal de Parceiro";
            }
            else if (communicationDescriptor.StartsWith("CommunityBlockWarningNotification"))
            {
                return "Aviso de Pre-Bloqueio";
            }
            else if (communicationDescriptor.StartsWith("CommunityBlockNotification"))
            {
                return "Aviso de Bloqueio";
            }

            return communicationDescriptor;
        }
    }
}
