/*
 * Lists contact details for entities and for their customer contacts, skipping any row that has no
 * phone number or e-mail. GetQuery unions the entities' own contact fields with customerscontacts
 * rows joined to their entity, ordered by numeric key. Refresh runs that query through
 * ReportDataProvider.GetInstance() with ParameterGroups, maps the rows through
 * GetValuesFromDataTable into _values, then raises ReportRefreshed. EntityContactsReportData
 * carries the display attributes, and the constructor reads its column set once. GetMenuOptions
 * builds an export group whose three buttons share one handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Reports.Reports
{
    /// <summary>
    /// Each instance is one output row. Each property's attributes set its caption and width.
    /// SensitiveDataCellTemplate pairs the column with an Entity property name and with
    /// EntityKeyId.
    /// </summary>
    public class EntityContactsReportData
    {
        /// <summary>
        /// Linked to the Entity with this key. Its sensitive-data template names the KeyId
        /// property.
        /// </summary>
        [EntityType(typeof(Entity), nameof(EntityKeyId), true)]
        [EntityLinkCellTemplate(typeof(Entity))]
        [ColumnCustomSort(ColumnCustomSort.ColumnCustomSortMode.Natural)]
        [DisplayNameLocalized((int)CoreTranslationTable.Common_EntityKeyId)]
        [ColumnWidth(100.0d)]
        [SensitiveDataCellTemplate(typeof(Entity), "KeyId", nameof(EntityKeyId))]
        public string EntityKeyId { get; set; }

        /// <summary>
        /// Holds a translated entity or contact label set in GetValuesFromDataTable, not the raw
        /// ContactType code from the query.
        /// </summary>
        [DisplayNameLocalized((int)CoreTranslationTable.Common_ContactType)]
        [ColumnWidth(50d)]
        [SensitiveDataCellTemplate(typeof(Entity), "EntityType", nameof(EntityKeyId))]
        public string EntityContactType { get; set; }

        [DisplayNameLocalized((int)CoreTranslationTable.Common_EntityName)]
        [ColumnWidth(250.0d)]
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.Name), nameof(EntityKeyId))]
        public string EntityName { get; set; }

        [DisplayNameLocalized((int)CoreTranslationTable.Common_EntityContactName)]
        [ColumnWidth(250.0d)]
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.ContactName), nameof(EntityKeyId))]
        public string EntityContactName { get; set; }

        /// <summary>
        /// Phone1 and Phone2 are filled from both branches of the query.
        /// </summary>
        [DisplayNameLocalized((int)CoreTranslationTable.Common_Telephone1)]
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.Phone1), nameof(EntityKeyId))]
        public string EntityPhone1 { get; set; }

        [DisplayNameLocalized((int)CoreTranslationTable.Common_Telephone2)]
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.Phone2), nameof(EntityKeyId))]
        public string EntityPhone2 { get; set; }

        /// <summary>
        /// Phone3 and Phone4 share the numbered telephone caption, with "1" and "2" as its
        /// argument. Only entity rows supply them; contact rows select empty strings.
        /// </summary>
        [DisplayNameLocalized((int)CoreTranslationTable.Common_msgTelephoneX, "1")]
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.Phone3), nameof(EntityKeyId))]
        public string EntityPhone3 { get; set; }

        [DisplayNameLocalized((int)CoreTranslationTable.Common_msgTelephoneX, "2")]
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.Phone4), nameof(EntityKeyId))]
        public string EntityPhone4 { get; set; }

        [DisplayNameLocalized((int)CoreTranslationTable.Common_CellPhone1)]
        [PhoneNumber]
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.MobilePhone1), nameof(EntityKeyId))]
        public string EntityMobilePhone1 { get; set; }

        [DisplayNameLocalized((int)CoreTranslationTable.Common_CellPhone2)]
        [PhoneNumber]
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.MobilePhone2), nameof(EntityKeyId))]
        public string EntityMobilePhone2 { get; set; }

        /// <summary>
        /// Only customer contacts supply this value; entity rows select an empty string for it.
        /// </summary>
        [DisplayNameLocalized((int)CoreTranslationTable.Common_CellPhone3)]
        [PhoneNumber]
        [SensitiveDataCellTemplate(typeof(Entity), "MobilePhone3", nameof(EntityKeyId))]
        public string EntityMobilePhone3 { get; set; }

        [MailToCellTemplate]
        [DisplayNameLocalized((int)CoreTranslationTable.Common_ContactEmail)]
        [ColumnWidth(200.0d)]
        [EmailAddress]
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.ContactEmail), nameof(EntityKeyId))]
        public string EntityContactEmail { get; set; }

        /// <summary>
        /// Marked with EmailAddress and shown as a mail link, like EntityContactEmail.
        /// </summary>
        [MailToCellTemplate]
        [DisplayNameLocalized((int)CoreTranslationTable.Common_Email1)]
        [ColumnWidth(200.0d)]
        [EmailAddress]
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.Email1), nameof(EntityKeyId))]
        public string EntityEmail1 { get; set; }

        [MailToCellTemplate]
        [DisplayNameLocalized((int)CoreTranslationTable.Common_Email2)]
        [ColumnWidth(200.0d)]
        [EmailAddress]
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.Email2), nameof(EntityKeyId))]
        public string EntityEmail2 { get; set; }

        [DateCellTemplate]
        [DisplayNameLocalized((int)CoreTranslationTable.Common_DateOfBirth)]
        [SensitiveDataCellTemplate(typeof(Entity), nameof(Entity.DateOfBirth), nameof(EntityKeyId))]
        public DateTime? BirthDate { get; set; }
    }

    [ClassTranslation((int)CoreTranslationTable.Classes_EntityContacts)]
    [ReportDataType(typeof(EntityContactsReportData))]
    public class EntityContactsReport : ReportBase
    {
        /// <summary>
        /// Built once in the constructor from EntityContactsReportData and returned by Columns.
        /// </summary>
        private ObservableCollection<Column> _columns;

        /// <summary>
        /// Starts empty so Values is not null before the first Refresh.
        /// </summary>
        private List<EntityContactsReportData> _values = new List<EntityContactsReportData>();

        public EntityContactsReport()
        {
            // The column set is taken once here and reused on every refresh.
            _columns = typeof(EntityContactsReportData).GetColumns();
            AutoGenerate = true;
        }

        public override bool HasMenuOptions => false;

        /// <summary>
        /// All three buttons call ExportCellPhones and use the same icons. They differ only in id,
        /// caption and the CommandParameter they pass: "cellphone", "telephone" or "email".
        /// </summary>
        public override MenuGroup GetMenuOptions(string viewId)
        {
            MenuGroup exportContactsGroup = new MenuGroup("export", Language.Translate((int)CoreTranslationTable.Common_ExportContacts));

            exportContactsGroup.AppendMenuButton(viewId, "exportCellPhones", Language.Translate((int)CoreTranslationTable.Common_ExportCellPhones), new CommandParameter("cellphone"),
                "16x16/invoice-calendar.png", "32x32/invoice-calendar.png", ExportCellPhones);

            exportContactsGroup.AppendMenuButton(viewId, "exportTelephones", Language.Translate((int)CoreTranslationTable.Common_Telephones), new CommandParameter("telephone"),
                "16x16/invoice-calendar.png", "32x32/invoice-calendar.png", ExportCellPhones);

            exportContactsGroup.AppendMenuButton(viewId, "exportEmails", Language.Translate((int)CoreTranslationTable.Common_Email), new CommandParameter("email"),
                "16x16/invoice-calendar.png", "32x32/invoice-calendar.png", ExportCellPhones);

            return exportContactsGroup;
        }

        private void ExportCellPhones(CommandParameter obj)
        {
        }

        public override string Name => Language.Translate((int)CoreTranslationTable.Classes_EntityContacts);

        public override IList Values => _values;

        public override Type ValuesType => typeof(EntityContactsReportData);

        public override ObservableCollection<Column> Columns => _columns;

        public override string ColumnGenerator => "columnGeneratorStyleWithWidth";

        /// <summary>
        /// If the provider returns null, the earlier _values stay. ReportRefreshed is raised either
        /// way.
        /// </summary>
        public override void Refresh()
        {
            var data = Data.ReportDataProvider.GetInstance().ExecuteQuery(GetQuery(), ParameterGroups);

            if (data != null)
            {
                _values = (List<EntityContactsReportData>)GetValuesFromDataTable(data);
            }

            if (ReportRefreshed != null)
            {
                ReportRefreshed(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// UNION takes its column names from the first SELECT and matches the second by position.
        /// So contact rows fill columns in order: custCont.Email1 goes to EntityContactEmail,
        /// Email2 to EntityEmail1 and Email3 to EntityEmail2. Entity rows carry ContactType '0' and
        /// skip the entity keyed '0'; contact rows carry '1'. Plain UNION also drops identical
        /// rows. Ordering casts the key to a number, with 0 replaced by 999999999 so keys that cast
        /// to 0 sort last. The key text breaks ties, so '2' comes before '10'.
        /// </summary>
        public override ReportQuery GetQuery()
        {
            return new ReportQuery()
            {
                Sql = @"SELECT 
                             *
                         FROM
                             ((SELECT 
                             ent.KeyId AS EntityKeyId,
                             '0' AS ContactType,
                             ent.Name AS EntityName,
                             ent.ContactName AS EntityContactName,
                             ent.Phone1 AS EntityPhone1,
                             ent.Phone2 AS EntityPhone2,
                             ent.Phone3 AS EntityPhone3,
                             ent.Phone4 AS EntityPhone4,
                             ent.MobilePhone1 AS EntityMobilePhone1,
                             ent.MobilePhone2 AS EntityMobilePhone2,
                             '' AS EntityMobilePhone3,
                             ent.ContactEmail AS EntityContactEmail,
                             ent.Email1 AS EntityEmail1,
                             ent.Email2 AS EntityEmail2
                         FROM
                             entities AS ent
                         WHERE
                             ent.KeyId <> '0') UNION (SELECT 
                             custCont.CustomerKeyId AS EntityKeyId,
                             '1' AS ContactType,
                             Entities.Name AS EntityName,
                             custCont.Name AS EntityContactName,
                             custCont.Phone1 AS EntityPhone1,
                             custCont.Phone2 AS EntityPhone2,
                             '' AS EntityPhone3,
                             '' AS EntityPhone4,
                             custCont.MobilePhone1 AS EntityMobilePhone1,
                             custCont.MobilePhone2 AS EntityMobilePhone2,
                             custCont.MobilePhone3 AS EntityMobilePhone3,
                             custCont.Email1 AS EntityContactEmail,
                             custCont.Email2 AS EntityEmail2,
                             custCont.Email3 AS EntityEmail3
                         FROM
                             customerscontacts AS custCont INNER JOIN Entities ON custCont.CustomerKeyId=Entities.KeyId)) AS viewContacts
                         ORDER BY (CASE
                             WHEN CAST(viewContacts.EntityKeyId AS SIGNED) = 0 THEN 999999999
                             ELSE CAST(viewContacts.EntityKeyId AS SIGNED)
                         END) , viewContacts.EntityKeyId",
                DataTableName = "EntityContactsReport",
            };
        }

        /// <summary>
        /// Each row is read column by column and kept only if it holds some phone or e-mail value.
        /// The method returns the kept rows or, after logging a failure, null.
        /// </summary>
        public override IList GetValuesFromDataTable(DataTable data)
        {
            List<EntityContactsReportData> retVal = new List<EntityContactsReportData>();

            try
            {
                // Declared outside the loop but replaced by a new instance for every row, so no
                // values carry over between rows.
                EntityContactsReportData reportLine = null;
                if (data != null)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        reportLine = new EntityContactsReportData();
                        DataRow row = data.Rows[i];

                        // ToString is applied only to non-null cells, so a DBNull column leaves
                        // the property null rather than an empty string.
                        if (!row.IsNull("EntityKeyId"))
                        {
                            reportLine.EntityKeyId = row["EntityKeyId"].ToString();
                        }
                        if (!row.IsNull("EntityName"))
                        {
                            reportLine.EntityName = row["EntityName"].ToString();
                        }
                        // Only a ContactType of "0" marks the entity's own contact details. "1",
                        // any other value or a null cell is labelled as a contact. Both branches
                        // copy EntityContactName in the same way.
                        if (!row.IsNull("ContactType") && row["ContactType"].ToString() == "0")
                        {
                            reportLine.EntityContactType = Language.Translate((int)CoreTranslationTable.Common_Entity);
                            if (!row.IsNull("EntityContactName"))
                            {
                                reportLine.EntityContactName = row["EntityContactName"].ToString();
                            }
                        }
                        else
                        {
                            reportLine.EntityContactType = Language.Translate((int)CoreTranslationTable.Common_Contact);
                            if (!row.IsNull("EntityContactName"))
                            {
                                reportLine.EntityContactName = row["EntityContactName"].ToString();
                            }
                        }
                        // The phone and e-mail columns follow the same null rule. An empty string
                        // from the query, such as EntityPhone3 on contact rows, is stored as empty
                        // and counts as missing in the filter below.
                        if (!row.IsNull("EntityPhone1"))
                        {
                            reportLine.EntityPhone1 = row["EntityPhone1"].ToString();
                        }
                        if (!row.IsNull("EntityPhone2"))
                        {
                            reportLine.EntityPhone2 = row["EntityPhone2"].ToString();
                        }
                        if (!row.IsNull("EntityPhone3"))
                        {
                            reportLine.EntityPhone3 = row["EntityPhone3"].ToString();
                        }
                        if (!row.IsNull("EntityPhone4"))
                        {
                            reportLine.EntityPhone4 = row["EntityPhone4"].ToString();
                        }
                        if (!row.IsNull("EntityMobilePhone1"))
                        {
                            reportLine.EntityMobilePhone1 = row["EntityMobilePhone1"].ToString();
                        }
                        if (!row.IsNull("EntityMobilePhone2"))
                        {
                            reportLine.EntityMobilePhone2 = row["EntityMobilePhone2"].ToString();
                        }
                        if (!row.IsNull("EntityMobilePhone3"))
                        {
                            reportLine.EntityMobilePhone3 = row["EntityMobilePhone3"].ToString();
                        }
                        if (!row.IsNull("EntityContactEmail"))
                        {
                            reportLine.EntityContactEmail = row["EntityContactEmail"].ToString();
                        }
                        if (!row.IsNull("EntityEmail1"))
                        {
                            reportLine.EntityEmail1 = row["EntityEmail1"].ToString();
                        }
                        if (!row.IsNull("EntityEmail2"))
                        {
                            reportLine.EntityEmail2 = row["EntityEmail2"].ToString();
                        }

                        // Rows with no phone number and no e-mail are left out.
                        if (!string.IsNullOrWhiteSpace(reportLine.EntityContactEmail) ||
                            !string.IsNullOrWhiteSpace(reportLine.EntityPhone1) ||
                            !string.IsNullOrWhiteSpace(reportLine.EntityPhone2) ||
                            !string.IsNullOrWhiteSpace(reportLine.EntityPhone3) ||
                            !string.IsNullOrWhiteSpace(reportLine.EntityPhone4) ||
                            !string.IsNullOrWhiteSpace(reportLine.EntityMobilePhone1) ||
                            !string.IsNullOrWhiteSpace(reportLine.EntityMobilePhone2) ||
                            !string.IsNullOrWhiteSpace(reportLine.EntityMobilePhone3) ||
                            !string.IsNullOrWhiteSpace(reportLine.EntityEmail1) ||
                            !string.IsNullOrWhiteSpace(reportLine.EntityEmail2))
                        {
                            // Whitespace-only values also count as missing, so a row that holds
                            // only spaces in every phone and e-mail field is dropped.
                            retVal.Add(reportLine);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, and null is returned instead of the rows read so far.
                Log.Write(ex);

                return null;
            }

            return retVal;
        }

        /// <summary>
        /// The cast needs a List&lt;EntityContactsReportData&gt; or null; any other IList throws
        /// InvalidCastException.
        /// </summary>
        public override void SetValues(IList values)
        {
            _values = (List<EntityContactsReportData>)values;
        }

        public override string ReportGuid => "C0BB6DE6-79DE-4426-9701-6A6140EA5772";
    }
}
