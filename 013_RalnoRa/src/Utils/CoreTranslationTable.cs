namespace RalnoRa.Utils
{
    /// <summary>
    /// Text ids of the core's messages and captions, for Language.Translate. The shipped text tables
    /// hold no phrases under these ids yet, so Translate shows the id until a phrase is added.
    /// </summary>
    public enum CoreTranslationTable
    {
        Classes_EcotaxValues = 90001,
        Classes_EntityContacts = 90002,
        Common_CellPhone1 = 90003,
        Common_CellPhone2 = 90004,
        Common_CellPhone3 = 90005,
        Common_ComunicationDescriptor = 90006,
        Common_ComunicationType = 90007,
        Common_Contact = 90008,
        Common_ContactEmail = 90009,
        Common_ContactType = 90010,
        Common_Customer = 90011,
        Common_DateOfBirth = 90012,
        Common_Email = 90013,
        Common_Email1 = 90014,
        Common_Email2 = 90015,
        Common_EndDate = 90016,
        Common_EndDateCaption = 90017,
        Common_EndSendDateHint = 90018,
        Common_Entity = 90019,
        Common_EntityCommunicationLog = 90020,
        Common_EntityContactName = 90021,
        Common_EntityKeyId = 90022,
        Common_EntityName = 90023,
        Common_ExportCellPhones = 90024,
        Common_ExportContacts = 90025,
        Common_InitialDateCaption = 90026,
        Common_KeyId = 90027,
        Common_PeriodoAnalisys = 90028,
        Common_SendDate = 90029,
        Common_SendDateHint = 90030,
        Common_SentTo = 90031,
        Common_StartDate = 90032,
        Common_Subject = 90033,
        Common_Telephone1 = 90034,
        Common_Telephone2 = 90035,
        Common_Telephones = 90036,
        Common_msgTelephoneX = 90037,
        DocumenAccountmovementSaveFail = 90038,
        DocumentDocFileUnSaveError = 90039,
        DocumentFileUpdateSaveError = 90040,
        DocumentFilesInsertError = 90041,
        DocumentFinanceFolderError = 90042,
        DocumentFolderError = 90043,
        DocumentFolderSaveError = 90044,
        DocumentGetFoldersError = 90045,
        DocumentInsertFoldersError = 90046,
        DocumentPaymentFilesUpdateError = 90047,
        DocumentSeriesNotDefinedForATCUD = 90048,
        DocumentsExistingDocumentsRelationed = 90049,
        DocumentsExistingPayments = 90050
    }

    /// <summary>Text ids of the eco-tax module (same as CoreTranslationTable: no phrases shipped under them yet).</summary>
    public enum EcoTaxTranslationTable
    {
        ECOTAX = 90101,
        MODULE_NAME_NAV = 90102
    }
}
