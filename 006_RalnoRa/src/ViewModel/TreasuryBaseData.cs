/*
 * Builds the default treasury set-up for two profiles, business and personal. Each profile gets
 * lists of categories, headings, account types and accounts whose display text comes from
 * Language.Translate, plus keyword rules tagged Regex or RegexDefault that point text at a heading
 * or category. The lists are linked by equal strings: each rule's second argument is the
 * translated name that a category or heading entry carries as its first argument, and each
 * account's fourth argument is the first argument of an account type. Every property is
 * expression-bodied, so each read rebuilds its list and calls Translate again, with no shared
 * state and no required call order.
 */
using System.Collections.Generic;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// Has no fields and no constructor; every member is a computed getter, so an instance holds
    /// nothing and reading a property twice yields two separate lists. Editing a returned list
    /// changes only that copy, and a changed translation shows up on the next read. Entries refer
    /// to each other by equal translated strings, not by reference. Changing a key in one list
    /// therefore means checking the same key in its paired rule or account list.
    /// </summary>
    public class TreasuryBaseData
    {
        /// <summary>
        /// Five business categories, each built from a name key and a second key and tagged
        /// Category. The last pair, 34428 and 34429, is repeated as the last entry of
        /// bdCategoriesPersonal. Translate(34428) is also the target of the RegexDefault entry in
        /// both category rule lists. Changing that key here alone would leave those fallbacks
        /// naming a category that no longer appears in this list.
        /// </summary>
        public List<TreasuryBaseDataObject> bdCategoriesBusiness => new List<TreasuryBaseDataObject>
        {
            new TreasuryBaseDataObject(Language.Translate(34388),  Language.Translate(34389), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34390),  Language.Translate(34391), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34392),  Language.Translate(34393), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34394),  Language.Translate(34395), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34428),  Language.Translate(34429), EnumTreasuryBaseData.Category)
        };

        /// <summary>
        /// Six business headings. The first keys of the first four (34396, 34398, 34400 and 34402)
        /// are the targets of the first four bdHeadingRegexBusiness rules, in the same order. The
        /// fifth reuses 34388, the name key of the first business category, with its own second key
        /// 45092. The sixth reuses 34428 together with 34537, the second key of the last entry in
        /// bdHeadingsPersonal. Those two are the targets of the transfer rule and the RegexDefault
        /// rule, so headings and categories share the same names for transfers and the catch-all.
        /// </summary>
        public List<TreasuryBaseDataObject> bdHeadingsBusiness => new List<TreasuryBaseDataObject>
        {
            new TreasuryBaseDataObject(Language.Translate(34396),  Language.Translate(34397), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34398),  Language.Translate(34399), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34400),  Language.Translate(34401), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34402),  Language.Translate(34403), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34388),  Language.Translate(45092), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34428),  Language.Translate(34537), EnumTreasuryBaseData.Heading)
        };

        /// <summary>
        /// A single business account type with an empty second argument. Its name,
        /// Translate(34404), is the fourth argument of the first and fourth entries in
        /// bdAccountsBusiness, and that shared string is how those accounts name their type.
        /// </summary>
        public List<TreasuryBaseDataObject> bdAccountTypesBusiness => new List<TreasuryBaseDataObject>
        {
            new TreasuryBaseDataObject(Language.Translate(34404), "", EnumTreasuryBaseData.Type)
        };

        /// <summary>
        /// Four business accounts tagged Account, where the fourth argument carries a translated
        /// type name. The first and fourth pass 34404, which matches the only entry in
        /// bdAccountTypesBusiness. The second and third pass 33341 and 39850, keys that neither
        /// account-type property in this class lists. The second entry, 45093/45094 with type
        /// 33341, is repeated unchanged as the last entry of bdAccountsPersonal.
        /// </summary>
        public List<TreasuryBaseDataObject> bdAccountsBusiness => new List<TreasuryBaseDataObject>
        {
            new TreasuryBaseDataObject(Language.Translate(34405),   Language.Translate(34406), EnumTreasuryBaseData.Account, Language.Translate(34404)),
            new TreasuryBaseDataObject(Language.Translate(45093),  Language.Translate(45094), EnumTreasuryBaseData.Account, Language.Translate(33341)),
            new TreasuryBaseDataObject(Language.Translate(45099),  Language.Translate(39937), EnumTreasuryBaseData.Account, Language.Translate(39850)),
            new TreasuryBaseDataObject(Language.Translate(45095),  Language.Translate(45096), EnumTreasuryBaseData.Account, Language.Translate(34404))
        };

        /// <summary>
        /// Rules that pick a business heading. The first argument is a pattern of alternatives
        /// separated by '|', and the second is the translated name of the target heading, matching
        /// a first key in bdHeadingsBusiness. The patterns are fixed Portuguese literals, so unlike
        /// the targets they do not change with the language. The transfer rule lists both
        /// "transfer" and "transferência", and the first is the start of the second. The last rule
        /// has an empty pattern, is the only RegexDefault entry and targets Translate(34428), the
        /// name of the sixth heading.
        /// </summary>
        public List<TreasuryBaseDataObject> bdHeadingRegexBusiness => new List<TreasuryBaseDataObject>
        {
            new TreasuryBaseDataObject("venda",             Language.Translate(34396), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("compra",            Language.Translate(34398), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("vencimento",        Language.Translate(34400), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("pagamento",         Language.Translate(34402), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("transfer|transferência", Language.Translate(34388), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("", Language.Translate(34428), EnumTreasuryBaseData.RegexDefault)
        };

        /// <summary>
        /// Rules that pick a business category. Their targets 34388, 34390, 34392 and 34394 match
        /// the first four entries of bdCategoriesBusiness in order, and a last RegexDefault rule
        /// with an empty pattern targets 34428, the fifth. Several patterns list a word together
        /// with its own prefix, such as "transferencia" and "transf", "vencimento" and "venci", or
        /// "nota de crédito" and "nota". For example, the accented "transferência" is not listed,
        /// but it begins with "transf" and so contains that alternative.
        /// </summary>
        public List<TreasuryBaseDataObject> bdCategoryRegexBusiness => new List<TreasuryBaseDataObject>
        {
            new TreasuryBaseDataObject("transferencia|transf",  Language.Translate(34388), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("vencimento|venci",      Language.Translate(34390), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("pagamento",             Language.Translate(34392), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("nota de crédito|nota",  Language.Translate(34394), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("",                      Language.Translate(34428), EnumTreasuryBaseData.RegexDefault)
        };

        /// <summary>
        /// Ten personal categories, keyed in consecutive pairs from 34410/34411 to 34426/34427,
        /// followed by the shared 34428/34429 pair that also closes bdCategoriesBusiness. The nine
        /// names before it are the targets of the nine Regex entries in bdCategoryRegexPersonal, in
        /// the same order. Name 34428 is the target of that list's RegexDefault entry.
        /// </summary>
        public List<TreasuryBaseDataObject> bdCategoriesPersonal => new List<TreasuryBaseDataObject>
        {
            new TreasuryBaseDataObject(Language.Translate(34410),  Language.Translate(34411), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34412),  Language.Translate(34413), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34414),  Language.Translate(34415), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34416),  Language.Translate(34417), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34418),  Language.Translate(34419), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34420),  Language.Translate(34421), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34422),  Language.Translate(34423), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34424),  Language.Translate(34425), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34426),  Language.Translate(34427), EnumTreasuryBaseData.Category),
            new TreasuryBaseDataObject(Language.Translate(34428),  Language.Translate(34429), EnumTreasuryBaseData.Category)
        };

        /// <summary>
        /// Fifty-four personal headings whose keys run in consecutive pairs from 34430/34431 to
        /// 34536/34537, name key first. bdHeadingRegexPersonal targets these name keys in exactly
        /// the same order, one rule per heading, and the last name, 34536, is the target of its
        /// RegexDefault rule. Adding or removing a heading here without a matching rule puts the
        /// two lists out of step. The second key 34537 is also used by the last entry of
        /// bdHeadingsBusiness.
        /// </summary>
        public List<TreasuryBaseDataObject> bdHeadingsPersonal => new List<TreasuryBaseDataObject>
        {
            new TreasuryBaseDataObject(Language.Translate(34430),  Language.Translate(34431), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34432),  Language.Translate(34433), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34434),  Language.Translate(34435), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34436),  Language.Translate(34437), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34438),  Language.Translate(34439), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34440),  Language.Translate(34441), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34442),  Language.Translate(34443), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34444),  Language.Translate(34445), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34446),  Language.Translate(34447), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34448),  Language.Translate(34449), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34450),  Language.Translate(34451), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34452),  Language.Translate(34453), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34454),  Language.Translate(34455), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34456),  Language.Translate(34457), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34458),  Language.Translate(34459), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34460),  Language.Translate(34461), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34462),  Language.Translate(34463), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34464),  Language.Translate(34465), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34466),  Language.Translate(34467), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34468),  Language.Translate(34469), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34470),  Language.Translate(34471), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34472),  Language.Translate(34473), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34474),  Language.Translate(34475), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34476),  Language.Translate(34477), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34478),  Language.Translate(34479), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34480),  Language.Translate(34481), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34482),  Language.Translate(34483), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34484),  Language.Translate(34485), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34486),  Language.Translate(34487), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34488),  Language.Translate(34489), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34490),  Language.Translate(34491), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34492),  Language.Translate(34493), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34494),  Language.Translate(34495), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34496),  Language.Translate(34497), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34498),  Language.Translate(34499), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34500),  Language.Translate(34501), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34502),  Language.Translate(34503), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34504),  Language.Translate(34505), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34506),  Language.Translate(34507), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34508),  Language.Translate(34509), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34510),  Language.Translate(34511), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34512),  Language.Translate(34513), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34514),  Language.Translate(34515), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34516),  Language.Translate(34517), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34518),  Language.Translate(34519), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34520),  Language.Translate(34521), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34522),  Language.Translate(34523), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34524),  Language.Translate(34525), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34526),  Language.Translate(34527), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34528),  Language.Translate(34529), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34530),  Language.Translate(34531), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34532),  Language.Translate(34533), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34534),  Language.Translate(34535), EnumTreasuryBaseData.Heading),
            new TreasuryBaseDataObject(Language.Translate(34536),  Language.Translate(34537), EnumTreasuryBaseData.Heading)
        };

        /// <summary>
        /// Three personal account types with empty second arguments. Their names 34538, 34539 and
        /// 34540 are the type names passed, in that order, by the first three entries of
        /// bdAccountsPersonal.
        /// </summary>
        public List<TreasuryBaseDataObject> bdAccountTypesPersonal => new List<TreasuryBaseDataObject>
        {
            new TreasuryBaseDataObject(Language.Translate(34538), "", EnumTreasuryBaseData.Type),
            new TreasuryBaseDataObject(Language.Translate(34539), "", EnumTreasuryBaseData.Type),
            new TreasuryBaseDataObject(Language.Translate(34540), "", EnumTreasuryBaseData.Type)
        };

        /// <summary>
        /// Four personal accounts. The first three each pair one account with one type from
        /// bdAccountTypesPersonal, in order: 34541 with 34538, 34543 with 34539 and 34545 with
        /// 34540. The fourth repeats the second business account, including its type key 33341, so
        /// both profiles start with that account.
        /// </summary>
        public List<TreasuryBaseDataObject> bdAccountsPersonal => new List<TreasuryBaseDataObject>
        {
            new TreasuryBaseDataObject(Language.Translate(34541),  Language.Translate(34542), EnumTreasuryBaseData.Account, Language.Translate(34538)),
            new TreasuryBaseDataObject(Language.Translate(34543),  Language.Translate(34544), EnumTreasuryBaseData.Account, Language.Translate(34539)),
            new TreasuryBaseDataObject(Language.Translate(34545),  Language.Translate(34546), EnumTreasuryBaseData.Account, Language.Translate(34540)),
            new TreasuryBaseDataObject(Language.Translate(45093),  Language.Translate(45094), EnumTreasuryBaseData.Account, Language.Translate(33341))
        };

        /// <summary>
        /// One rule per personal heading, in heading order, ending with a RegexDefault rule that
        /// has an empty pattern. Patterns take three forms. A translated name alone, as for 34438,
        /// follows the current language. A translated name plus fixed Portuguese alternatives turns
        /// a name "X" into "X|venda". Fixed literals only, such as "luz" or "gas|gás", do not
        /// change with the language. Some patterns overlap: "seguro de vida" contains "seguro",
        /// listed for 34442; "consulta medica" contains "medica", listed for 34474; and "internet"
        /// contains "net". Under a substring search, text can satisfy more than one rule.
        /// </summary>
        public List<TreasuryBaseDataObject> bdHeadingRegexPersonal => new List<TreasuryBaseDataObject>
        {
            new TreasuryBaseDataObject(Language.Translate(34430) + "|venda", Language.Translate(34430), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34432) + "|compra", Language.Translate(34432), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("imoveis|imóveis",    Language.Translate(34434), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("prestacao|prestaçao|prestação",    Language.Translate(34436), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34438), Language.Translate(34438), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("condomínio|condominio",  Language.Translate(34440), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("seguro|vigilância|vigilancia", Language.Translate(34442), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("imi|taxa lixo|iluminacao|iluminção", Language.Translate(34444), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("garagem|estacionamento", Language.Translate(34446), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("reformas|manutenção imovel|manutencao imovel", Language.Translate(34448), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("utils|utilidades", Language.Translate(34450), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("telecomunica", Language.Translate(34452), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("luz", Language.Translate(34454), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("gas|gás", Language.Translate(34456), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("agua|água", Language.Translate(34458), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("net|internet|meo|vodafone", Language.Translate(34460), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("televisão|televisao", Language.Translate(34462), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("saúde|saude", Language.Translate(34464), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("seguro de saude|seguro de saúde", Language.Translate(34466), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("seguro de vida", Language.Translate(34468), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("consulta médica|consulta medica", Language.Translate(34470), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("consulta dentista", Language.Translate(34472), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("medicamentos|medica", Language.Translate(34474), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("alimentação|alimenta", Language.Translate(34476), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("supermercado", Language.Translate(34478), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("restaurante", Language.Translate(34480), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("vestuário|roupa|vestuario", Language.Translate(34482), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("domestica|doméstica", Language.Translate(34484), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("lavandaria", Language.Translate(34486), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("cabeleireiro", Language.Translate(34488), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("transportes", Language.Translate(34490), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("leasing|prestacao carro|prestação carro", Language.Translate(34492), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("combustível|combustivel", Language.Translate(34494), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34496), Language.Translate(34496), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("iuc|imposto circulação|imposto de circulação|imposto circulacao|imposto de circulacao", Language.Translate(34498), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34500), Language.Translate(34500), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("manutencao|manutenção|mecânico|mecanico", Language.Translate(34502), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34504) + "|educacao", Language.Translate(34504), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34506), Language.Translate(34506), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34508), Language.Translate(34508), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34510), Language.Translate(34510), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34512), Language.Translate(34512), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34514) + "|lazer|recreação", Language.Translate(34514), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34516), Language.Translate(34516), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34518), Language.Translate(34518), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34520) + "|ginasio", Language.Translate(34520), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34522) + "|viagem", Language.Translate(34522), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34524), Language.Translate(34524), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34526) + "|ferias", Language.Translate(34526), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34528), Language.Translate(34528), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34530) + "|pensão|pensao", Language.Translate(34530), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34532) + "|contabilidade", Language.Translate(34532), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject(Language.Translate(34534) + "|vencimento", Language.Translate(34534), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("", Language.Translate(34536), EnumTreasuryBaseData.RegexDefault)
        };

        /// <summary>
        /// "vida" also occurs in "seguro de vida", and "carro" in "prestação carro", so
        /// descriptions aimed at personal headings can hit these category entries too. Accented and
        /// unaccented forms are listed side by side so both spellings match. The fallback targets
        /// Translate(34428), the last name in bdCategoriesPersonal.
        /// </summary>
        public List<TreasuryBaseDataObject> bdCategoryRegexPersonal => new List<TreasuryBaseDataObject>
        {
            new TreasuryBaseDataObject("transf|transferencia|transferência",  Language.Translate(34410), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("moradia", Language.Translate(34412), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("utilidade", Language.Translate(34414), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("saúde|saude|vida", Language.Translate(34416), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("alimentação|alimenta|jantar|almoço", Language.Translate(34418), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("facil|facilidades", Language.Translate(34420), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("transporte|metro|carro|autocarro|comboio", Language.Translate(34422), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("educacao|educação|educaçao|escola|universidade|faculdade", Language.Translate(34424), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("lazer|recreação|recreacao", Language.Translate(34426), EnumTreasuryBaseData.Regex),
            new TreasuryBaseDataObject("", Language.Translate(34428), EnumTreasuryBaseData.RegexDefault)
        };
    }
}
