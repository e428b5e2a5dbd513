using System.ComponentModel;

namespace RalnoRa.Utils
{
    [TypeConverter(typeof(EnumTypeConverter))]
    public enum ExtraDescriptionType
    {
        [EnumDisplayName(30129)]   //Item
        Item,

        [EnumDisplayName(30130)]   //Family
        Family,
    }

    [TypeConverter(typeof(EnumTypeConverter))]
    public enum EntityCommunicationType
    {
        [EnumDisplayName(2510)]   //E-Mail
        Email,

        [EnumDisplayName(47199)]   //Mensagem de texto
        TextMessage,

        /// <summary>A document (invoice, receipt, order...) mailed to the entity.</summary>
        DocumentationEmail,

        /// <summary>A message between users of the program about the entity.</summary>
        InternalCommunication,
    }

    /// <summary>
    /// These members carry no display names, so any text shown for them comes from the member names
    /// themselves.
    /// </summary>
    public enum ExportStockFileType
    {
        xml,
        csv
    }

    public enum EmailEntityType
    {
        [EnumDisplayName(917)]     //General
        General,

        [EnumDisplayName(4029)]    //Terminal
        Terminal,

        [EnumDisplayName(6006)]    //User
        User,

        // A customer or supplier: the default of the e-mail server settings screen.
        Entity
    }


    [TypeConverter(typeof(EnumTypeConverter))]
    public enum FEAPBrokerTypes
    {
       /// <summary>
       /// None comes first, so it has the value zero, which is what an unset field of this enum
       /// holds.
       /// </summary>
       [EnumDisplayName("")]
       None,

        /// <summary>
        /// Broker names are fixed strings rather than numbered display names.
        /// </summary>
        [EnumDisplayName("Genérico CIUS-PT")]
        Default_CIUSPT,

        [EnumDisplayName("iLink")]
        iLink,

        [EnumDisplayName("Saphety")]
        Saphety,

        [EnumDisplayName("Generix")]
        Generix,

        [EnumDisplayName("eSPapa")]
        eSPapa,
    }

}
