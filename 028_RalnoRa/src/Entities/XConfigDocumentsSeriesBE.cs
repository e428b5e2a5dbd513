/*
 * Holds the settings of one document series as a mutable record. It stores an integer key, a
 * description, manual, inactive, rectifying and offline flags, integer cash-regime, source-billing
 * and certification codes, an activity-code string, a Ral string and a sync time. Several
 * companion properties turn a flag or code into display text, either through Language.Translate or
 * through a fixed switch. They recompute that text from the backing field on every read and ignore
 * any assignment. A static property rebuilds a table from five-character codes to labels on each
 * access. The constructor records a hash code that HasChanges later compares against, and Clone
 * returns a shallow copy that carries that recorded hash along.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RalnoRa.Utils;
using RalnoRa.Utils.Localization;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Business entity object class.
    /// </summary>
    [ClassTranslation(30970)]
    [UniqueKeyId(new string[] { "Id" }, null)]
    public class XConfigDocumentsSeriesBE : ExtendableObject
    {
        #region Attributes

        // Baseline hash taken once in the constructor and never reassigned anywhere in this class;
        // HasChanges compares the current GetHashCode against it. Because Clone copies every
        // field, a clone keeps the baseline recorded for the source object instead of taking a
        // fresh one, so its HasChanges measures against the source's construction-time hash, not
        // against the state at cloning time.
        private int _initialHashCode;

        // Backing field for Id, which the class-level UniqueKeyId attribute names as its only key
        // string. It starts at 0 until a caller assigns it, and nothing in this class rejects
        // zero, negative or repeated values.
        private int _id;
        // Backing field for Description. It stays null until assigned, and no length or emptiness
        // rule is applied here.
        private string _description;
        // Backing field for Manual and the only input of ManualDescriptionHolder. It defaults to
        // false, so a fresh instance reports the text for translation key 23 there.
        private bool _manual;
        // Backing field for Inactive and the only input of InactiveDescriptionHolder. It defaults
        // to false like the other flags.
        private bool _inactive;
        // Backing field for Rectifying. Unlike the manual and inactive flags it has no derived
        // text property, so lists see only the raw boolean.
        private bool _rectifying;
        // Backing field for SyncStamp. It is set to the local clock by the constructor, which
        // makes it the only field with a non-default starting value. After that it changes only
        // through the SyncStamp setter, never automatically when another property is assigned.
        private DateTime _syncStamp;
        // Backing field for EACCode, null until set. Nothing here checks it against the keys of
        // CAEREV3, so any string, including one of a different length, is accepted.
        private string _eACCode;
        // Stored as an int rather than a bool. CashRegimeHolder treats only the exact value 1 as
        // the first case, and every other value, including 0, 2 or -1, falls into the second.
        private int _cashRegime;
        // Backing field for SourceBilling. It is a plain integer with no derived text and no range
        // check.
        private int _sourceBilling;
        // Backing field for CertificationNumber, the value CertificationApplicationHolder switches
        // on. Its default of 0 matches none of the listed cases, so a new instance gets the
        // translated fallback text with "(0)" appended.
        private int _certificationNumber;
        // Backing field for Ral, null until assigned.
        private string _ral;
        // Backing field for Offline, defaulting to false.
        private bool _offline;
        #endregion Attributes

        #region Constructors
        // The only constructor. The order inside it matters for HasChanges, because the baseline
        // hash is read before any field is given a non-default value.
        public XConfigDocumentsSeriesBE()
        {
            // The hash is captured first, while every other field still holds its default, and
            // only then is _syncStamp assigned. This class does not define GetHashCode itself, so
            // whether the later assignment affects the comparison depends on the inherited
            // implementation.
            _initialHashCode = GetHashCode();
            // DateTime.Now gives local wall-clock time with Kind set to Local, so each new
            // instance is stamped with its creation moment. Callers that load stored data
            // overwrite this through the SyncStamp setter.
            _syncStamp = DateTime.Now;
        }
        #endregion Constructors

        #region Properties

        // Static table from five-character activity codes to display labels. It has no backing
        // field: every read of the property runs the whole getter and allocates a new dictionary
        // of several hundred entries. Callers that read it repeatedly, for example once per row,
        // pay that cost each time. Holding on to the returned instance avoids the rebuild.
        public static Dictionary<string, string> CAEREV3
        {
            get
            {
                // Built with the default string comparer, which is ordinal and case-sensitive.
                // Lookups must use the exact key text: "01111" is found, but "1111" with its
                // leading zero dropped is not. With a missing key, TryGetValue returns false and
                // the indexer throws KeyNotFoundException.
                Dictionary<string, string> d = new Dictionary<string, string>();
                // The first entry uses an empty string as its key, so ContainsKey("") is true and
                // a list bound to the table can offer an entry whose code is empty. A null key
                // cannot be stored, and looking one up throws ArgumentNullException.
                d.Add("", "Nenhuma");
                // Each value repeats its key in front, followed by a space and the description.
                // Here the key "01111" maps to "01111 Cerealicultura (excepto arroz)", so a
                // control that shows only the values still shows the code. The keys are strings,
                // so leading zeros such as the "0" in "01111" survive; converting them to int
                // would turn "01111" into 1111.
                d.Add("01111", "01111 Cerealicultura (excepto arroz)");
                d.Add("01112", "01112 Cultura de leguminosas secas e sementes oleaginosas");
                d.Add("01120", "01120 Cultura do arroz");
                d.Add("01130", "01130 Cultura de produtos hortículas");
                d.Add("01140", "01140 Cultura de cana do açúcar");
                d.Add("01150", "01150 Cultura do tabaco");
                d.Add("01160", "01160 Cultura de plantas têxteis");
                d.Add("01191", "01191 Cultura de flores e plantas ornamentais");
                d.Add("01192", "01192 Outras culturas temporárias");
                d.Add("01210", "01210 Viticultura");
                d.Add("01220", "01220 Cultura de frutos tropicais e subtropicais");
                d.Add("01230", "01230 Cultura de citrinos");
                d.Add("01240", "01240 Cultura de pomoídeas e pruníideas");
                d.Add("01251", "01251 Cultura de frutos de casca rija");
                d.Add("01252", "01252 Cultura de outros frutos em árvores e arbustos");
                d.Add("01261", "01261 Olivicultura");
                d.Add("01262", "01262 Cultura de outros frutos oleaginosos");
                d.Add("01270", "01270 Cultura de plantas destinadas à preparação de bebidas");
                d.Add("01280", "01280 Cultura de especiarias");
                d.Add("01290", "01290 Outras culturas permanentes");
                d.Add("01300", "01300 Cultura de materiais de propagação vegetativa");
                d.Add("01410", "01410 Criação de bovinos para produção de leite");
                d.Add("01420", "01420 Criação de outros bovinos (excepto para produção de leite) e búfalos");
                d.Add("01430", "01430 Criação de equinos");
                d.Add("01440", "01440 Criação de camelos e camelídeos");
                d.Add("01450", "01450 Criação de ovinos e caprinos");
                d.Add("01460", "01460 Suinicultura");
                d.Add("01470", "01470 Avicultura");
                d.Add("01491", "01491 Apicultura");
                d.Add("01492", "01492 Cunicultura");
                d.Add("01493", "01493 Criação de animais de companhia");
                d.Add("01494", "01494 Outra produção animal");
                d.Add("01500", "01500 Agricultura e produção animal combinadas");
                d.Add("01610", "01610 Actividades dos serviços relacionados com a agricultura");
                d.Add("01620", "01620 Actividades dos serviços relacionadas com a produção animal");
                d.Add("01630", "01630 Preparação de produtos agrícolas para venda");
                d.Add("01640", "01640 Preparação e tratamento de sementes para propagação");
                d.Add("01701", "01701 Caça e repovoamento cinegético");
                d.Add("01702", "01702 Actividades dos serviços relacionados com a caça e o repovoamento cinegético");
                d.Add("02100", "02100 Silvicultura e outras actividades florestais");
                d.Add("02200", "02200 Exploração florestal");
                d.Add("02300", "02300 Extracção de cortiça");
                d.Add("02400", "02400 Actividades dos serviços relacionados com a silvicultura e exploração florestal");
                d.Add("03111", "03111 Pesca marítima");
                d.Add("03112", "03112 Apanha de algas e de outros produtos do mar");
                d.Add("03121", "03121 Pesca em águas interiores");
                d.Add("03122", "03122 Apanha de produtos em águas interiores");
                d.Add("03210", "03210 Aquicultura em águas salgadas e salobras");
                d.Add("03220", "03220 Aquicultura em águas doces");
                // Codes keep exactly five characters throughout, so comparing two keys as strings
                // orders them the same way as their numeric values would. For example, "05100"
                // sorts before "10110" both ways.
                d.Add("05100", "05100 Extracção da hulha (inclui antracite)");
                d.Add("05200", "05200 Extracção de linhite");
                d.Add("06100", "06100 Extracção de petróleo bruto");
                d.Add("06200", "06200 Extracção de gás natural");
                d.Add("07100", "07100 Extracção e preparação de minérios de ferro");
                d.Add("07210", "07210 Extracção e preparação de minérios de urânio e de tório");
                d.Add("07290", "07290 Extracção e preparação de outros minérios metálicos não ferrosos");
                d.Add("08111", "08111 Extracção e preparação de mármore e outras rochas carbonatadas");
                d.Add("08112", "08112 Extracção de granito e outras rochas similares");
                d.Add("08113", "08113 Extracção de calcário e cré");
                d.Add("08114", "08114 Extracção de gesso");
                d.Add("08115", "08115 Extracção de ardósia");
                d.Add("08121", "08121 Extracção de saibro");
                d.Add("08122", "08122 Extracção de argila e caulino");
                d.Add("08910", "08910 Extracção de minerais para a indústria química e para a fabricação de adubos");
                d.Add("08920", "08920 Extracção de turfa");
                d.Add("08931", "08931 Extracção de sal marinho");
                d.Add("08932", "08932 Extracção de sal gema");
                d.Add("08991", "08991 Extracção de feldspato");
                d.Add("08992", "08992 Extracção de outros minerais não metálicos");
                d.Add("09100", "09100 Actividades dos serviços relacionadas com a extracção de petróleo e gás");
                d.Add("09900", "09900 Outras actividades dos serviços relacionadas com as indústrias extrativas");
                // From here the keys begin with a digit other than zero. Their text and numeric
                // forms look alike, but lookups still need the string form, such as "10110" rather
                // than 10110.
                d.Add("10110", "10110 Abate de gado (produção de carne)");
                d.Add("10120", "10120 Abate de aves (produção de carne)");
                d.Add("10130", "10130 Fabricação de produtos à base de carne");
                d.Add("10201", "10201 Preparação de produtos da pesca e da aquicultura");
                d.Add("10202", "10202 Congelação de produtos da pesca e da aquicultura");
                d.Add("10203", "10203 Conservação de produtos da pesca e da aquacultura em azeite e outros óleos vegetais e outros molhos");
                d.Add("10204", "10204 Salga");
                d.Add("10310", "10310 Preparação e conservação de batatas");
                d.Add("10320", "10320 Fabricação de sumos de frutos e de produtos hortícolas");
                d.Add("10391", "10391 Congelação de frutos e de produtos hortícolas");
                d.Add("10392", "10392 Secagem e desidratação de frutos e de produtos hortícolas");
                d.Add("10393", "10393 Fabricação de doces");
                d.Add("10394", "10394 Descasque e transformação de frutos de casca rija comestíveis");
                d.Add("10395", "10395 Preparação e conservação de frutos e de produtos hortícolas por processos");
                d.Add("10411", "10411 Produção de óleos e gorduras animais brutos");
                d.Add("10412", "10412 Produção de azeite");
                d.Add("10413", "10413 Produção de óleos vegetais brutos (excepto azeite)");
                d.Add("10414", "10414 Refinação de óleos e gorduras");
                d.Add("10420", "10420 Fabricação de margarinas e de gorduras alimentares similares");
                d.Add("10510", "10510 Indústrias do leite e derivados");
                d.Add("10520", "10520 Fabricação de gelados e sorvetes");
                d.Add("10611", "10611 Moagem de cereais");
                d.Add("10612", "10612 Descasque");
                d.Add("10613", "10613 Transformação de cereais e leguminosas");
                d.Add("10620", "10620 Fabricação de amidos");
                d.Add("10711", "10711 Panificação");
                d.Add("10712", "10712 Pastelaria");
                d.Add("10720", "10720 Fabricação de bolachas");
                d.Add("10730", "10730 Fabricação de massas alimentícias");
                d.Add("10810", "10810 Indústria do açúcar");
                d.Add("10821", "10821 Fabricação de cacau e de chocolate");
                d.Add("10822", "10822 Fabricação de produtos de confeitaria");
                d.Add("10830", "10830 Indústria do café e do chá");
                d.Add("10840", "10840 Fabricação de condimentos e temperos");
                d.Add("10850", "10850 Fabricação de refeições e pratos pré-cozinhados");
                d.Add("10860", "10860 Fabricação de alimentos homogeneizados e dietéticos");
                d.Add("10891", "10891 Fabricação de fermentos");
                d.Add("10892", "10892 Fabricação de caldos");
                d.Add("10893", "10893 Fabricação de outros produtos alimentares");
                d.Add("10911", "10911 Fabricação de pré-misturas");
                d.Add("10912", "10912 Fabricação de alimentos para animais de criação (excepto para aquicultura)");
                d.Add("10913", "10913 Fabricação de alimentos para a aquicultura");
                d.Add("10920", "10920 Fabricação de alimentos para animais de companhia");
                d.Add("11011", "11011 Produção de aguardentes preparadas");
                d.Add("11012", "11012 Fabricação de aguardentes não preparadas");
                d.Add("11013", "11013 Produção de licores e outras bebidas destiladas");
                d.Add("11021", "11021 Produção de vinhos comuns e licorosos");
                d.Add("11022", "11022 Produção de vinhos espumantes e espumosos");
                d.Add("11030", "11030 Produção de cidra e de outras bebidas fermentadas de frutos");
                d.Add("11040", "11040 Fabricação de vermutes e de outras bebidas fermentadas não destiladas");
                d.Add("11050", "11050 Fabricação de cerveja");
                d.Add("11060", "11060 Fabricação de malte");
                d.Add("11071", "11071 Engarrafamento de águas minerais naturais e de nascente");
                d.Add("11072", "11072 Fabricação de refrigerantes e de outras bebidas não alcoólicas");
                d.Add("12000", "12000 Indústria do tabaco");
                d.Add("13101", "13101 Preparação e fiação de fibras do tipo algodão");
                d.Add("13102", "13102 Preparação e fiação de fibras do tipo lã");
                d.Add("13103", "13103 Preparação e fiação da seda e preparação e texturização de filamentos sintéticos e artificiais");
                d.Add("13104", "13104 Fabricação de linhas de costura");
                d.Add("13105", "13105 Preparação e fiação de linho e outras fibras têxteis");
                d.Add("13201", "13201 Tecelagem de fio do tipo algodão");
                d.Add("13202", "13202 Tecelagem do fio de tipo lã");
                d.Add("13203", "13203 Tecelagem do fio de tipo seda e de outros têxteis");
                d.Add("13301", "13301 Branqueamento e tingimento");
                d.Add("13302", "13302 Estampagem");
                d.Add("13303", "13303 Acabamento de fios");
                d.Add("13910", "13910 Fabricação de tecidos de malha");
                d.Add("13920", "13920 Fabricação de artigos têxteis confeccionados");
                d.Add("13930", "13930 Fabricação de tapetes e carpetes");
                d.Add("13941", "13941 Fabricação de cordoaria");
                d.Add("13942", "13942 Fabricação de redes");
                d.Add("13950", "13950 Fabricação de não tecidos e respectivos artigos");
                d.Add("13961", "13961 Fabricação de passamanarias e sirgarias");
                d.Add("13962", "13962 Fabricação de têxteis para uso técnico e industrial");
                d.Add("13991", "13991 Fabricação de bordados");
                d.Add("13992", "13992 Fabricação de rendas");
                d.Add("13993", "13993 Fabricação de outros têxteis diversos");
                d.Add("14110", "14110 Confecção de vestuário em couro");
                d.Add("14120", "14120 Confecção de vestuário de trabalho");
                d.Add("14131", "14131 Confecção de outro vestuário exterior em série");
                d.Add("14132", "14132 Confecção de outro vestuário exterior por medida");
                d.Add("14133", "14133 Actividades de acabamento de artigos de vestuário");
                d.Add("14140", "14140 Confecção de vestuário interior");
                d.Add("14190", "14190 Confecção de outros artigos e acessórios de vestuário");
                d.Add("14200", "14200 Fabricação de artigos de pele com púlo");
                d.Add("14310", "14310 Fabricação de meias e similares de malha");
                d.Add("14390", "14390 Fabricação de outro vestuário de malha");
                d.Add("15111", "15111 Curtimenta e acabamento de peles sem púlo");
                d.Add("15112", "15112 Fabricação de couro reconstituido");
                d.Add("15113", "15113 Curtimenta e acabamento de peles com púlo");
                d.Add("15120", "15120 Fabricação de artigos de viagem e de uso pessoal");
                d.Add("15201", "15201 Fabricação de calçado");
                d.Add("15202", "15202 Fabricação de componentes para calçado");
                d.Add("16101", "16101 Serração de madeira");
                d.Add("16102", "16102 Impregnação de madeira");
                d.Add("16211", "16211 Fabricação de painéis de partículas de madeira");
                d.Add("16212", "16212 Fabricação de painéis de fibras de madeira");
                d.Add("16213", "16213 Fabricação de folheados");
                d.Add("16220", "16220 Parqueteria");
                d.Add("16230", "16230 Fabricação de outras obras de carpintaria para a construção");
                d.Add("16240", "16240 Fabricação de embalagens de madeira");
                d.Add("16291", "16291 Fabricação de outras obras de madeira");
                d.Add("16292", "16292 Fabricação de obras de cestaria e de espartaria");
                d.Add("16293", "16293 Indústria da preparação da cortiça");
                d.Add("16294", "16294 Fabricação de rolhas de cortiça");
                d.Add("16295", "16295 Fabricação de outros produtos de cortiça");
                d.Add("17110", "17110 Fabricação de pasta");
                d.Add("17120", "17120 Fabricação de papel e cartão (excepto canelado)");
                d.Add("17211", "17211 Fabricação de papel e cartão canelado (inclui embalagens)");
                d.Add("17212", "17212 Fabricação de outras embalagens de papel e cartão");
                d.Add("17220", "17220 Fabricação de artigos de papel para uso doméstico e sanitário");
                d.Add("17230", "17230 Fabricação de artigos de papel para papelaria");
                d.Add("17240", "17240 Fabricação de papel de parede");
                d.Add("17290", "17290 Fabricação de outros artigos de pasta de papel");
                d.Add("18110", "18110 Impressão de jornais");
                d.Add("18120", "18120 Outra impressão");
                d.Add("18130", "18130 Actividades de preparação da impressão e de produtos");
                d.Add("18140", "18140 Encadernação e outras actividades relacionadas");
                d.Add("18200", "18200 Reprodução de suportes gravados");
                d.Add("19100", "19100 Fabricação de produtos de coqueria");
                d.Add("19201", "19201 Fabricação de produtos petrolíferos refinados");
                d.Add("19202", "19202 Fabricação de produtos petrolíferos a partir de resíduos");
                d.Add("19203", "19203 Fabricação de briquetes e aglomerados de hulha e linhite");
                d.Add("20110", "20110 Fabricação de gases industriais");
                d.Add("20120", "20120 Fabricação de corantes e pigmentos");
                d.Add("20130", "20130 Fabricação de outros produtos químicos inorgânicos de base");
                d.Add("20141", "20141 Fabricação de resinosos e seus derivados");
                d.Add("20142", "20142 Fabricação de carvão (vegetal e animal) e produtos associados");
                d.Add("20143", "20143 Fabricação de alcool etílico de fermentação");
                d.Add("20144", "20144 Fabricação de outros produtos químicos orgânicos de base");
                d.Add("20151", "20151 Fabricação de adubos químicos ou minerais e de compostos azotados");
                d.Add("20152", "20152 Fabricação de adubos orgânicos e organo-minerais");
                d.Add("20160", "20160 Fabricação de matérias plásticas sob formas primárias");
                d.Add("20170", "20170 Fabricação de borracha sintética sob formas primárias");
                d.Add("20200", "20200 Fabricação de pesticidas e de outros produtos agro-químicos");
                d.Add("20301", "20301 Fabricação de tintas (excepto impressão)");
                d.Add("20302", "20302 Fabricação de tintas de impressão");
                d.Add("20303", "20303 Fabricação de pigmentos preparados");
                d.Add("20411", "20411 Fabricação de sabões");
                d.Add("20412", "20412 Fabricação de produtos de limpeza");
                d.Add("20420", "20420 Fabricação de perfumes");
                d.Add("20510", "20510 Fabricação de explosivos e artigos de pirotécnia");
                d.Add("20520", "20520 Fabricação de colas");
                d.Add("20530", "20530 Fabricação de óleos essenciais");
                d.Add("20591", "20591 Fabricação de biodiesel");
                d.Add("20592", "20592 Fabricação de produtos químicos auxiliares para uso industrial");
                d.Add("20593", "20593 Fabricação de óleos e massas lubrificantes");
                d.Add("20594", "20594 Fabricação de outros produtos químicos");
                d.Add("20600", "20600 Fabricação de fibras sintéticas ou artificiais");
                d.Add("21100", "21100 Fabricação de produtos farmacêuticos de base");
                d.Add("21201", "21201 Fabricação de medicamentos");
                d.Add("21202", "21202 Fabricação de outras preparações e de artigos farmacêuticos");
                d.Add("22111", "22111 Fabricação de pneus e câmaras de ar");
                d.Add("22112", "22112 Reconstrução de pneus");
                d.Add("22191", "22191 Fabricação de componentes de borracha para calçado");
                d.Add("22192", "22192 Fabricação de outros produtos de borracha");
                d.Add("22210", "22210 Fabricação de chapas");
                d.Add("22220", "22220 Fabricação de embalagens de plástico");
                d.Add("22230", "22230 Fabricação de artigos de plástico para a construção");
                d.Add("22291", "22291 Fabricação de componentes de plástico para calçado");
                d.Add("22292", "22292 Fabricação de outros artigos de plástico");
                d.Add("23110", "23110 Fabricação de vidro plano");
                d.Add("23120", "23120 Moldagem e transformação de vidro plano");
                d.Add("23131", "23131 Fabricação de vidro de embalagem");
                d.Add("23132", "23132 Cristalaria");
                d.Add("23140", "23140 Fabricação de fibras de vidro");
                d.Add("23190", "23190 Fabricação e transformação de outro vidro (inclui vidro técnico)");
                d.Add("23200", "23200 Fabricação de produtos cerâmicos refractários");
                d.Add("23311", "23311 Fabricação de azulejos");
                d.Add("23312", "23312 Fabricação de ladrilhos");
                d.Add("23321", "23321 Fabricação de tijolos");
                d.Add("23322", "23322 Fabica��o de telhas");
                d.Add("23323", "23323 Fabricação de abobadilhas");
                d.Add("23324", "23324 Fabricação de outros produtos cerâmicos para a construção");
                d.Add("23411", "23411 Olaria de barro");
                d.Add("23412", "23412 Fabricação de artigos de uso doméstico de faiança");
                d.Add("23413", "23413 Fabricação de artigos de ornamentação de faiança");
                d.Add("23414", "23414 Actividades de decoração de artigos cerâmicos de uso doméstico e ornamental");
                d.Add("23420", "23420 Fabricação de artigos cerâmicos para usos sanitários");
                d.Add("23430", "23430 Fabricação de isoladores e peças isolantes em cerâmica");
                d.Add("23440", "23440 Fabricação de outros produtos em cerâmica para usos técnicos");
                d.Add("23490", "23490 Fabricação de outros produtos cerâmicos não refractários");
                d.Add("23510", "23510 Fabricação de cimento");
                d.Add("23521", "23521 Fabricação de cal");
                d.Add("23522", "23522 Fabricação de gesso");
                d.Add("23610", "23610 Fabricação de produtos de betão para a construção");
                d.Add("23620", "23620 Fabricação de produtos de gesso para a construção");
                d.Add("23630", "23630 Fabricação de betão pronto");
                d.Add("23640", "23640 Fabricação de argamassas");
                d.Add("23650", "23650 Fabricação de produtos de fibrocimento");
                d.Add("23690", "23690 Fabricação de outros produtos de betão");
                d.Add("23701", "23701 Fabricação de artigos de mármore e de rochas similares");
                d.Add("23702", "23702 Fabricação de artigos em ardósia (lousa)");
                d.Add("23703", "23703 Fabricação de artigos de granito e de rochas");
                d.Add("23910", "23910 Fabricação de produtos abrasivos");
                d.Add("23991", "23991 Fabricação de misturas betuminosas");
                d.Add("23992", "23992 Fabricação de outros produtos minerais não metálicos diversos");
                d.Add("24100", "24100 Siderurgia e fabricação de ferro ligas");
                d.Add("24200", "24200 Fabricação de tubos");
                d.Add("24310", "24310 Estiragem a frio");
                d.Add("24320", "24320 Laminagem a frio de arco ou banda");
                d.Add("24330", "24330 Perfilagem a frio");
                d.Add("24340", "24340 Trefilagem a frio");
                d.Add("24410", "24410 Obtenção e primeira transformação de metais preciosos");
                d.Add("24420", "24420 Obtenção e primeira transformação de alumínio");
                d.Add("24430", "24430 Obtenção e primeira transformação de chumbo");
                d.Add("24440", "24440 Obtenção e primeira transformação de cobre");
                d.Add("24450", "24450 Obtenção e primeira transformação de outros metais não ferrosos");
                d.Add("24460", "24460 Tratamento de combustível nuclear");
                d.Add("24510", "24510 Fundição de ferro fundido");
                d.Add("24520", "24520 Fundição de aço");
                d.Add("24530", "24530 Fundição de metais leves");
                d.Add("24540", "24540 Fundição de outros metais não ferrosos");
                d.Add("25110", "25110 Fabricação de estruturas de construção metálicas");
                d.Add("25120", "25120 Fabricação de portas");
                d.Add("25210", "25210 Fabricação de caldeiras e radiadores para aquecimento central");
                d.Add("25290", "25290 Fabricação de outros reservatórios e recipientes metálicos");
                d.Add("25300", "25300 Fabricação de geradores de vapor (excepto caldeiras para aquecimento central)");
                d.Add("25401", "25401 Fabricação de armas de caça");
                d.Add("25402", "25402 Fabricação de armamento");
                d.Add("25501", "25501 Fabricação de produtos forjados");
                d.Add("25502", "25502 Fabricação de produtos por pulverometalurgia");
                d.Add("25610", "25610 Tratamento e revestimento de metais");
                d.Add("25620", "25620 Actividades de mecânica em geral");
                d.Add("25710", "25710 Fabricação de cutelaria");
                d.Add("25720", "25720 Fabricação de fechaduras");
                d.Add("25731", "25731 Fabricação de ferramentas manuais");
                d.Add("25732", "25732 Fabricação de ferramentas mecânicas");
                d.Add("25733", "25733 Fabricação de peças sinterizadas");
                d.Add("25734", "25734 Fabricação de moldes metálicos");
                d.Add("25910", "25910 Fabricação de embalagens metálicas pesadas");
                d.Add("25920", "25920 Fabricação de embalagens metálicas ligeiras");
                d.Add("25931", "25931 Fabricação de produtos de arame");
                d.Add("25932", "25932 Fabricação de molas");
                d.Add("25933", "25933 Fabricação de correntes metálicas");
                d.Add("25940", "25940 Fabricação de rebites");
                d.Add("25991", "25991 Fabricação de louça metálica e artigos de uso doméstico");
                d.Add("25992", "25992 Fabricação de outros produtos metálicos diversos");
                d.Add("26110", "26110 Fabricação de componentes electrónicos");
                d.Add("26120", "26120 Fabricação de placas de circuitos electrónicos");
                d.Add("26200", "26200 Fabricação de computadores e equipamento periférico");
                d.Add("26300", "26300 Fabricação de aparelhos e de equipamentos para comunicações");
                d.Add("26400", "26400 Fabricação de receptores de rádio e de televisão e bens de consumo similares");
                d.Add("26511", "26511 Fabricação de contadores de electricidade");
                d.Add("26512", "26512 Fabricação de instrumentos e aparelhos de medida");
                d.Add("26520", "26520 Fabricação de relógios e material de relojoaria");
                d.Add("26600", "26600 Fabricação de equipamentos de radiação");
                d.Add("26701", "26701 Fabricação de instrumentos e equipamentos ópticos não oftálmicos");
                d.Add("26702", "26702 Fabricação de material fotográfico e cinematográfico");
                d.Add("26800", "26800 Fabricação de suportes de informação magnéticos e ópticos");
                d.Add("27110", "27110 Fabricação de motores");
                d.Add("27121", "27121 Fabricação de aparelhagem e equipamento para instalações eléctricas de alta tensão");
                d.Add("27122", "27122 Fabricação de aparelhagem e equipamento para instalações eléctricas de baixa tensão");
                d.Add("27200", "27200 Fabricação de acumuladores e de pilhas eléctricas");
                d.Add("27310", "27310 Fabricação de cabos de fibra óptica");
                d.Add("27320", "27320 Fabricação de outros fios e cabos eléctricos e electrónicos");
                d.Add("27330", "27330 Fabricação de acessórios para fios e cabos");
                d.Add("27400", "27400 Fabricação de lâmpadas eléctricas e de outro material de iluminação");
                d.Add("27510", "27510 Fabricação de electrodomésticos");
                d.Add("27520", "27520 Fabricação de aparelhos não eléctricos para uso doméstico");
                d.Add("27900", "27900 Fabricação de outro equipamento eléctrico");
                d.Add("28110", "28110 Fabricação de motores e turbinas");
                d.Add("28120", "28120 Fabricação de equipamento hidráulico e pneumático");
                d.Add("28130", "28130 Fabricação de outras bombas e compressores");
                d.Add("28140", "28140 Fabricação de outras torneiras e válvulas");
                d.Add("28150", "28150 Fabricação de rolamentos");
                d.Add("28210", "28210 Fabricação de fornos e queimadores");
                d.Add("28221", "28221 Fabricação de ascensores e monta cargas");
                d.Add("28222", "28222 Fabricação de equipamentos de elevação e de movimentação");
                d.Add("28230", "28230 Fabricação de máquinas e equipamento de escritório");
                d.Add("28240", "28240 Fabricação de máquinas - ferramentas portáteis com motor");
                d.Add("28250", "28250 Fabricação de equipamento não doméstico para refrigeração e ventilação");
                d.Add("28291", "28291 Fabricação de máquinas de acondicionamento e de embalagem");
                d.Add("28292", "28292 Fabricação de balanças e de outro equipamento para pesagem");
                d.Add("28293", "28293 Fabricação de outras máquinas diversas de uso geral");
                d.Add("28300", "28300 Fabricação de máquinas e de tractores para a agricultura");
                d.Add("28410", "28410 Fabricação de máquinas - ferramentas para metais");
                d.Add("28490", "28490 Fabricação de outras máquinas - ferramentas");
                d.Add("28910", "28910 Fabricação de máquinas para a metalurgia");
                d.Add("28920", "28920 Fabricação de máquinas para as indústrias extractivas e para a construção");
                d.Add("28930", "28930 Fabricação de máquinas para as indústrias alimentares");
                d.Add("28940", "28940 Fabricação de máquinas para as indústrias têxtil");
                d.Add("28950", "28950 Fabricação de máquinas para as indústrias do papel e do cartão");
                d.Add("28960", "28960 Fabricação de máquinas para as indústrias da borracha e do plástico");
                d.Add("28991", "28991 Fabricação de máquinas para as indústrias de materiais de construção");
                // Dictionary<TKey,TValue>.Add throws ArgumentException when a key is already
                // present. Each key in this list must therefore stay distinct, or every read of
                // CAEREV3 throws before returning anything.
                d.Add("28992", "28992 Fabricação de outras máquinas diversas para uso específico");
                d.Add("29100", "29100 Fabricação de veículos automóveis");
                d.Add("29200", "29200 Fabricação de carroçarias");
                d.Add("29310", "29310 Fabricação de equipamento eléctrico e electrónico para veículos automóveis");
                d.Add("29320", "29320 Fabricação de outros componentes e acessórios para veículos automóveis");

                d.Add("30111", "30111 Construção de embarcações metálicas e estruturas flutuantes");
                d.Add("30112", "30112 Construção e reparação de embarcações não metálicas");
                d.Add("30120", "30120 Construção e reparação de embarcações de recreio e de desporto");
                d.Add("30200", "30200 Fabricação de material circulante para caminhos de ferro");
                d.Add("30300", "30300 Fabricação de aeronaves");
                d.Add("30400", "30400 Fabricação de veículos militares de combate");
                d.Add("30910", "30910 Fabricação de motociclos");
                d.Add("30920", "30920 Fabricação de bicicletas e de veículos para inválidos");
                d.Add("30990", "30990 Fabricação de outro equipamento de transporte");
                d.Add("31010", "31010 Fabricação de mobiliário para escritório e comércio");
                d.Add("31020", "31020 Fabricação de mobiliário de cozinha");
                d.Add("31030", "31030 Fabricação de colchoaria");
                d.Add("31091", "31091 Fabricação de mobiliário de madeira para outros fins");
                d.Add("31092", "31092 Fabricação de mobiliário metálico para outros fins");
                d.Add("31093", "31093 Fabricação de mobiliário de outros materiais para outros fins");
                d.Add("31094", "31094 Actividades de acabamento de mobiliário");
                d.Add("32110", "32110 Cunhagem de moedas");
                d.Add("32121", "32121 Fabricação de filigranas");
                d.Add("32122", "32122 Fabricação de artigos de joalharia e de outros artigos de ourivesaria");
                d.Add("32123", "32123 Trabalho de diamantes e de outras pedras preciosas ou semi-preciosas para joalharia e uso industrial");
                d.Add("32130", "32130 Fabricação de bijutaria");
                d.Add("32200", "32200 Fabricação de instrumentos musicais");
                d.Add("32300", "32300 Fabricação de artigos de desporto");
                d.Add("32400", "32400 Fabricação de jogos e brinquedos");
                d.Add("32501", "32501 Fabricação de material óptico oftálmico");
                d.Add("32502", "32502 Fabricação de material ortopédico e próteses e de instrumentos médico-cirúrgicos");
                d.Add("32910", "32910 Fabricação de vassouras");
                d.Add("32991", "32991 Fabricação de canetas");
                d.Add("32992", "32992 Fabricação de fechos de correr");
                d.Add("32993", "32993 Fabricação de guarda-sóis e chapéus de chuva");
                d.Add("32994", "32994 Fabricação de equipamento de protecção e segurança");
                d.Add("32995", "32995 Fabricação de caixões mortuários em madeira");
                d.Add("32996", "32996 Outras indústrias transformadoras diversas");
                d.Add("33110", "33110 Reparação e manutenção de produtos metálicos (excepto máquinas e equipamentos)");
                d.Add("33120", "33120 Reparação e manutenção de máquinas e equipamentos");
                d.Add("33130", "33130 Reparação e manutenção de equipamento electrónico e óptico");
                d.Add("33140", "33140 Reparação e manutenção de equipamento eléctrico");
                d.Add("33150", "33150 Reparação e manutenção de embarcações");
                d.Add("33160", "33160 Reparação e manutenção de aeronaves e de veículos espaciais");
                d.Add("33170", "33170 Reparação e manutenção de outro equipamento de transporte");
                d.Add("33190", "33190 Reparação e manutenção de outro equipamento");
                d.Add("33200", "33200 Instalação de máquinas e de equipamentos industriais");

                d.Add("35111", "35111 Produção de electricidade de origem hídrica");
                d.Add("35112", "35112 Produção de electricidade de origem térmica");
                d.Add("35113", "35113 Produção de electricidade de origem eólica");
                d.Add("35120", "35120 Transporte de electricidade");
                d.Add("35130", "35130 Distribuição de electricidade");
                d.Add("35140", "35140 Comércio de electricidade");
                d.Add("35210", "35210 Produção de gás");
                d.Add("35220", "35220 Distribuição de combustíveis gasosos por condutas");
                d.Add("35230", "35230 Comércio de gás por condutas");
                d.Add("35301", "35301 Produção e distribuição de vapor");
                d.Add("35302", "35302 Produção de gelo");
                d.Add("36001", "36001 Captação e tratamento de água");
                d.Add("36002", "36002 Distribuição de água");
                d.Add("37001", "37001 Recolha e drenagem de águas residuais");
                d.Add("37002", "37002 Tratamento de águas residuais");
                d.Add("38111", "38111 Recolha de resíduos inertes");
                d.Add("38112", "38112 Recolha de outros resíduos não perigosos");
                d.Add("38120", "38120 Recolha de resíduos perigosos");
                d.Add("38211", "38211 Tratamento e eliminação de resíduos inertes");
                d.Add("38212", "38212 Tratamento e eliminação de outros resíduos não perigosos");
                d.Add("38220", "38220 Tratamento e eliminação de resíduos perigosos");
                d.Add("38311", "38311 Desmantelamento de veículos automóveis");
                d.Add("38312", "38312 Desmantelamento de equipamentos eléctricos e electrónicos");
                d.Add("38313", "38313 Desmantelamento de outros equipamentos e bens");
                d.Add("38321", "38321 Valorização de resíduos metálicos");
                d.Add("38322", "38322 Valorização de resíduos não metálicos");
                d.Add("39000", "39000 Descontaminação e actividades similares");
                d.Add("41100", "41100 Promoção imobiliária (desenvolvimento de projectos de edifícios)");
                d.Add("41200", "41200 Construção de edifícios (residenciais e não residenciais)");
                d.Add("42120", "42120 Construção de vias férreas");
                d.Add("42130", "42130 Construção de pontes e túneis");
                d.Add("42210", "42210 Construção de redes de transporte de águas");
                d.Add("42220", "42220 Construção de redes de transporte e distribuição de electricidade e redes de telecomunicações");
                d.Add("42910", "42910 Engenharia hidráulica");
                d.Add("42990", "42990 Construção de outras obras de engenharia civil");
                d.Add("43110", "43110 Demolição");
                d.Add("43120", "43120 Preparação dos locais de construção");
                d.Add("43130", "43130 Perfurações e sondagens");
                d.Add("43210", "43210 Instalação eléctrica");
                d.Add("43221", "43221 Instalação de canalizações");
                d.Add("43222", "43222 Instalação de climatização");
                d.Add("43290", "43290 Outras instalações em construções");
                d.Add("43310", "43310 Estucagem");
                d.Add("43320", "43320 Montagem de trabalhos de carpintaria e de caixilharia");
                d.Add("43330", "43330 Revestimento de pavimentos e paredes");
                d.Add("43340", "43340 Pintura e colocação de vidros");
                d.Add("43390", "43390 Outras actividades de acabamento de edifícios");
                d.Add("43910", "43910 Actividades de colocação de coberturas");
                d.Add("43991", "43991 Aluguer de equipamento de construção e de demolição com operador");
                d.Add("43992", "43992 Outras actividades especializadas de construção diversas");
                d.Add("45110", "45110 Comércio de veículos automóveis ligeiros");
                d.Add("45190", "45190 Comércio de outros veículos automóveis");
                d.Add("45200", "45200 Manutenção e reparação de veículos automóveis");
                d.Add("45310", "45310 Comércio por grosso de peças e acessórios para veículos automóveis");
                d.Add("45320", "45320 Comércio a retalho de peças e acessórios para veículos automóveis");
                d.Add("45401", "45401 Comércio por grosso e a retalho de motociclos");
                d.Add("45402", "45402 Manutenção e reparação de motociclos");
                d.Add("46110", "46110 Agentes do comércio por grosso de matérias primas agrícolas e têxteis");
                d.Add("46120", "46120 Agentes do comércio por grosso de combustíveis");
                d.Add("46130", "46130 Agentes do comércio por grosso de madeira e materiais de construção");
                d.Add("46140", "46140 Agentes do comércio por grosso de máquinas");
                d.Add("46150", "46150 Agentes do comércio por grosso de mobiliário");
                d.Add("46160", "46160 Agentes do comércio por grosso de têxteis");
                d.Add("46170", "46170 Agentes do comércio por grosso de produtos alimentares");
                d.Add("46180", "46180 Agentes especializados do comércio por grosso de outros produtos");
                d.Add("46190", "46190 Agentes do comércio por grosso misto sem predominância");
                d.Add("46211", "46211 Comércio por grosso de alimentos para animais");
                d.Add("46212", "46212 Comércio por grosso de tabaco em bruto");
                d.Add("46213", "46213 Comércio por grosso de cortiça em bruto");
                d.Add("46214", "46214 Comércio por grosso de cereais");
                d.Add("46220", "46220 Comércio por grosso de flores e plantas");
                d.Add("46230", "46230 Comércio por grosso de animais vivos");
                d.Add("46240", "46240 Comércio por grosso de peles e couro");
                d.Add("46311", "46311 Comércio por grosso de fruta e de produtos hortícolas");
                d.Add("46312", "46312 Comércio por grosso de batata");
                d.Add("46320", "46320 Comércio por grosso de carne e de produtos à base de carne");
                d.Add("46331", "46331 Comércio por grosso de leite");
                d.Add("46332", "46332 Comércio por grosso de azeite");
                d.Add("46341", "46341 Comércio por grosso de bebidas alcoólicas");
                d.Add("46342", "46342 Comércio por grosso de bebidas não alcoólicas");
                d.Add("46350", "46350 Comércio por grosso de tabaco");
                d.Add("46361", "46361 Comércio por grosso de açúcar");
                d.Add("46362", "46362 Comércio por grosso de chocolate e de produtos de confeitaria");
                d.Add("46370", "46370 Comércio por grosso de café");
                d.Add("46381", "46381 Comércio por grosso de peixe");
                d.Add("46382", "46382 Comércio por grosso de outros produtos alimentares");
                d.Add("46390", "46390 Comércio por grosso não especializado de produtos alimentares");
                d.Add("46410", "46410 Comércio por grosso de têxteis");
                d.Add("46421", "46421 Comércio por grosso de vestuário e de acessórios");
                d.Add("46422", "46422 Comércio por grosso de calçado");
                d.Add("46430", "46430 Comércio por grosso de electrodomésticos");
                d.Add("46441", "46441 Comércio por grosso de louças em cerâmica e em vidro");
                d.Add("46442", "46442 Comércio por grosso de produtos limpeza");
                d.Add("46450", "46450 Comércio por grosso de perfumes e de produtos de higiene");
                d.Add("46460", "46460 Comércio por grosso de produtos farmacêuticos");
                d.Add("46470", "46470 Comércio por grosso de móveis para uso doméstico");
                d.Add("46480", "46480 Comércio por grosso de relógios e de artigos de ourivesaria e joalharia");
                d.Add("46491", "46491 Comércio por grosso de artigos de papelaria");
                d.Add("46492", "46492 Comércio por grosso de livros");
                d.Add("46493", "46493 Comércio por grosso de brinquedos");
                d.Add("46494", "46494 Outro comércio por grosso de bens de consumo");
                d.Add("46510", "46510 Comércio por grosso de computadores");
                d.Add("46520", "46520 Comércio por grosso de equipamentos electrónicos");
                d.Add("46610", "46610 Comércio por grosso de máquinas e equipamentos agrícolas");
                d.Add("46620", "46620 Comércio por grosso de máquinas-ferramentas");
                d.Add("46630", "46630 Comércio por grosso de máquinas para a indústria extractiva");
                d.Add("46640", "46640 Comércio por grosso de máquinas para a indústria têxtil");
                d.Add("46650", "46650 Comércio por grosso de mobiliário de escritório");
                d.Add("46660", "46660 Comércio por grosso de outras máquinas e material de escritório");
                d.Add("46690", "46690 Comércio por grosso de outras máquinas e equipamentos");
                d.Add("46711", "46711 Comércio por grosso de produtos petrolíferos");
                d.Add("46712", "46712 Comércio por grosso de combustíveis sólidos");
                d.Add("46720", "46720 Comércio por grosso de minérios e de metais");
                d.Add("46731", "46731 Comércio por grosso de madeira em bruto e de produtos derivados");
                d.Add("46732", "46732 Comércio por grosso de materiais de construção (excepto madeira) e equipamento sanitário");
                d.Add("46740", "46740 Comércio por grosso de ferragens");
                d.Add("46750", "46750 Comércio por grosso de produtos químicos");
                d.Add("46761", "46761 Comércio por grosso de fibras têxteis naturais");
                d.Add("46762", "46762 Comércio por grosso de outros bens intermédios");
                d.Add("46771", "46771 Comércio por grosso de sucatas e de desperdícios metálicos");
                d.Add("46772", "46772 Comércio por grosso de desperdícios têxteis");
                d.Add("46773", "46773 Comércio por grosso de desperdícios de materiais");
                d.Add("46900", "46900 Comércio por grosso não especializado");
                d.Add("47111", "47111 Comércio a retalho em supermercados e hipermercados");
                d.Add("47112", "47112 Comércio a retalho em outros estabelecimentos não especializados com predominância de produtos alimentares");
                d.Add("47191", "47191 Comércio a retalho não especializado");
                d.Add("47192", "47192 Comércio a retalho em outros estabelecimentos não especializados");
                d.Add("47210", "47210 Comércio a retalho de fruta e de produtos hortícolas");
                d.Add("47220", "47220 Comércio a retalho de carne e de produtos à base de carne");
                d.Add("47230", "47230 Comércio a retalho de peixe");
                d.Add("47240", "47240 Comércio a retalho de pão");
                d.Add("47250", "47250 Comércio a retalho de bebidas");
                d.Add("47260", "47260 Comércio a retalho de tabaco");
                d.Add("47291", "47291 Comércio a retalho de leite e de derivados");
                d.Add("47292", "47292 Comércio a retalho de produtos alimentares");
                d.Add("47293", "47293 Outro comércio a retalho de produtos alimentares");
                d.Add("47300", "47300 Comércio a retalho de combustível para veículos a motor em estabelecimentos especializados");
                d.Add("47410", "47410 Comércio a retalho de computadores");
                d.Add("47420", "47420 Comércio a retalho de equipamento de telecomunicações");
                d.Add("47430", "47430 Comércio a retalho de equipamento audiovisual");
                d.Add("47510", "47510 Comércio a retalho de têxteis");
                d.Add("47521", "47521 Comércio a retalho de ferragens e de vidro plano");
                d.Add("47522", "47522 Comércio a retalho de tintas");
                d.Add("47523", "47523 Comércio a retalho de material de bricolage");
                d.Add("47530", "47530 Comércio a retalho de carpetes");
                d.Add("47540", "47540 Comércio a retalho de electrodomésticos");
                d.Add("47591", "47591 Comércio a retalho de mobiliário e artigos de iluminação");
                d.Add("47592", "47592 Comércio a retalho de louça");
                d.Add("47593", "47593 Comércio a retalho de outros artigos para o lar");
                d.Add("47610", "47610 Comércio a retalho de livros");
                d.Add("47620", "47620 Comércio a retalho de artigos de papelaria");
                d.Add("47630", "47630 Comércio a retalho de discos");
                d.Add("47640", "47640 Comércio a retalho de artigos de desporto");
                d.Add("47650", "47650 Comércio a retalho de brinquedos e jogos");
                d.Add("47711", "47711 Comércio a retalho de vestuário para adultos");
                d.Add("47712", "47712 Comércio a retalho de vestuário para bébés e crianças");
                d.Add("47721", "47721 Comércio a retalho de calçado");
                d.Add("47722", "47722 Comércio a retalho de marroquinaria e artigos de viagem");
                d.Add("47730", "47730 Comércio a retalho de produtos farmacêuticos");
                d.Add("47740", "47740 Comércio a retalho de produtos médicos e ortopédicos");
                d.Add("47750", "47750 Comércio a retalho de produtos cosméticos e de higiene");
                d.Add("47761", "47761 Comércio a retalho de flores");
                d.Add("47762", "47762 Comércio a retalho de animais de companhia e respectivos alimentos");
                d.Add("47770", "47770 Comércio a retalho de relógios e de artigos de ourivesaria e joalharia");
                d.Add("47781", "47781 Comércio a retalho de máquinas e de outro material de escritório");
                d.Add("47782", "47782 Comércio a retalho de material óptico");
                d.Add("47783", "47783 Comércio a retalho de combustível para uso doméstico");
                d.Add("47784", "47784 Comércio a retalho de outros produtos novos");
                d.Add("47790", "47790 Comércio a retalho de artigos em segunda mão");
                d.Add("47810", "47810 Comércio a retalho em bancas");
                // Values may repeat freely in a dictionary. Here the text after the code matches
                // the entries on either side, yet because each value begins with its own key,
                // "47810 …", "47820 …" and "47890 …" remain three different strings. A reverse
                // lookup from label to code still finds one key per label.
                d.Add("47820", "47820 Comércio a retalho em bancas");
                d.Add("47890", "47890 Comércio a retalho em bancas");
                d.Add("47910", "47910 Comércio a retalho por correspondência ou via internet");
                d.Add("47990", "47990 Comércio a retalho por outros métodos");
                d.Add("49100", "49100 Transporte interurbano de passageiros por caminho de ferro");
                d.Add("49200", "49200 Transporte de mercadorias por caminho de ferro");
                d.Add("49310", "49310 Transportes terrestres");
                d.Add("49320", "49320 Transporte ocasional de passageiros em veículos ligeiros");
                d.Add("49391", "49391 Transporte interurbano em autocarros");
                d.Add("49392", "49392 Outros transportes terrestres de passageiros diversos");
                d.Add("49410", "49410 Transportes rodoviários de mercadorias");
                d.Add("49420", "49420 Actividades de mudanças por via rodoviária");
                d.Add("49500", "49500 Transporte por oleodutos e gasodutos");
                d.Add("50101", "50101 Transportes marítimos não costeiros de passageiros");
                d.Add("50102", "50102 Transportes costeiros e locais de passageiros");
                d.Add("50200", "50200 Transportes marítimos de mercadorias");
                d.Add("50300", "50300 Transportes de passageiros por vias navegáveis interiores");
                d.Add("50400", "50400 Transportes de mercadorias por vias navegáveis interiores");
                d.Add("51100", "51100 Transportes aéreos de passageiros");
                d.Add("51210", "51210 Transportes aéreos de mercadorias");
                d.Add("51220", "51220 Transportes espaciais");
                d.Add("52101", "52101 Armazenagem frigorífica");
                d.Add("52102", "52102 Armazenagem não frigorífica");
                d.Add("52211", "52211 Gestão de infraestruturas dos transportes terrestres");
                d.Add("52212", "52212 Assistência a veículos na estrada");
                d.Add("52213", "52213 Outras actividades auxiliares dos transportes terrestres");
                d.Add("52220", "52220 Actividades auxiliares dos transportes por água");
                d.Add("52230", "52230 Actividades auxiliares dos transportes aéreos");
                d.Add("52240", "52240 Manuseamento de carga");
                d.Add("52291", "52291 Organização do transporte");
                d.Add("52292", "52292 Agentes aduaneiros e similares de apoio ao transporte");
                d.Add("53100", "53100 Actividades postais sujeitas a obrigações do serviço universal");
                d.Add("53200", "53200 Outras actividades postais e de courrier");

                d.Add("55111", "55111 Hoteis com restaurante");
                d.Add("55112", "55112 Pensões com restaurante");
                d.Add("55113", "55113 Estalagens com restaurante");
                d.Add("55114", "55114 Pousadas com restaurante");
                d.Add("55115", "55115 Moteis com restaurante");
                d.Add("55116", "55116 Hoteis-apartamentos com restaurante");
                d.Add("55117", "55117 Aldeamentos turísticos com restaurante");
                d.Add("55118", "55118 Apartamentos com restaurante");
                d.Add("55119", "55119 Outros estabelecimentos hoteleiros com restaurante");
                d.Add("55121", "55121 Hoteis sem restaurante");
                d.Add("55122", "55122 Pensões sem restaurante");
                d.Add("55123", "55123 Apartamentos turísticos sem restaurante");
                d.Add("55124", "55124 Outros estabelecimentos hoteleiros sem restaurante");
                d.Add("55201", "55201 Alojamento mobilado para turistas");
                d.Add("55202", "55202 Turismo no espaço rural");
                d.Add("55203", "55203 Colónias e campos de férias");
                d.Add("55204", "55204 Outros locais de alojamento de curta duração");
                d.Add("55300", "55300 Parques de campismo e caravanismo");
                d.Add("55900", "55900 Outros locais de alojamento");
                d.Add("56101", "56101 Restaurantes do tipo tradicional");
                d.Add("56102", "56102 Restaurantes com lugares ao balcão");
                d.Add("56103", "56103 Restaurantes sem serviço de mesa");
                d.Add("56104", "56104 Restaurantes típicos");
                d.Add("56105", "56105 Restaurantes com espaço de dança");
                d.Add("56106", "56106 Confecção de refeições prontas a levar para casa");
                d.Add("56107", "56107 Restaurantes");
                d.Add("56210", "56210 Fornecimento de refeições para eventos");
                d.Add("56290", "56290 Outras actividades de serviço de refeições");
                d.Add("56301", "56301 Cafés");
                d.Add("56302", "56302 Bares");
                d.Add("56303", "56303 Pastelarias e casas de chá");
                d.Add("56304", "56304 Outros estabelecimentos de bebidas sem espectáculo");
                d.Add("56305", "56305 Estabelecimentos de bebidas com espaço de dança");
                d.Add("58110", "58110 Edição de livros");
                d.Add("58120", "58120 Edição de listas destinadas a consulta");
                d.Add("58130", "58130 Edição de jornais");
                d.Add("58140", "58140 Edição de revistas e de outras publicações periódicas");
                d.Add("58190", "58190 Outras actividades de edição");
                d.Add("58210", "58210 Edição de jogos de computadores");
                d.Add("58290", "58290 Edição de outros programas informáticos");
                d.Add("59110", "59110 Produção de filmes");
                d.Add("59120", "59120 Actividades técnicas de pós produção para filmes");
                d.Add("59130", "59130 Distribuição de filmes");
                d.Add("59140", "59140 Projecção de filmes e de vídeos");
                d.Add("59200", "59200 Actividades de gravação de som e edição de música");
                d.Add("60100", "60100 Actividades de rádio");
                d.Add("60200", "60200 Actividades de televisão");
                d.Add("61100", "61100 Actividades de telecomunicações por fio");
                d.Add("61200", "61200 Actividades de telecomunicações sem fio");
                d.Add("61300", "61300 Actividades de telecomunicações por satélite");
                d.Add("61900", "61900 Outras actividades de telecomunicações");
                d.Add("62010", "62010 Actividades de programação informática");
                d.Add("62020", "62020 Actividades de consultoria em informática");
                d.Add("62030", "62030 Gestão e exploração de equipamento informático");
                d.Add("62090", "62090 Outras actividades relacionadas com as tecnologias da informação e informática");
                d.Add("63110", "63110 Actividades de processamento de dados");
                d.Add("63120", "63120 Portais web");
                d.Add("63910", "63910 Actividades de agências de notícias");
                d.Add("63990", "63990 Outras actividades dos serviços de informação");
                d.Add("64110", "64110 Banco central");
                d.Add("64190", "64190 Outra intermediação monetária");
                d.Add("64201", "64201 Actividades de sociedades gestoras de participações sociais financeiras");
                d.Add("64202", "64202 Actividades das sociedades gestoras de participações sociais não financeiras");
                d.Add("64300", "64300 Trusts");
                d.Add("64910", "64910 Actividades de locação financeira");
                d.Add("64921", "64921 Actividades das instituições financeiras de crédito");
                d.Add("64923", "64923 Outras actividades de crédito");
                d.Add("64991", "64991 Actividades de factoring");
                d.Add("64992", "64992 Outras actividades de serviços financeiros diversos");
                d.Add("65111", "65111 Seguros de vida");
                d.Add("65112", "65112 Outras actividades complementares de segurança social");
                d.Add("65120", "65120 Seguros não vida");
                d.Add("65200", "65200 Resseguros");
                d.Add("65300", "65300 Fundos de pensões e regimes profissionais complementares");
                d.Add("66110", "66110 Administração de mercados financeiros");
                d.Add("66120", "66120 Actividades de negociação por conta de terceiros em valores mobiliários e outros instrumentos financeiros");
                d.Add("66190", "66190 Outras actividades auxiliares de serviços financeiros");
                d.Add("66210", "66210 Actividades de avaliação de riscos e danos");
                d.Add("66220", "66220 Actividades de mediadores de seguros");
                d.Add("66290", "66290 Outras actividades auxiliares de seguros e fundos de pensões");
                d.Add("66300", "66300 Fundos de pensões e regimes profissionais complementares");
                d.Add("68100", "68100 Compra e venda de bens imobiliários");
                d.Add("68200", "68200 Arrendamento de bens imobiliários");
                d.Add("68311", "68311 Actividades de mediação imobiliária");
                d.Add("68312", "68312 Actividades de angariação imobiliária");
                d.Add("68313", "68313 Actividades de avaliação imobiliária");
                d.Add("68321", "68321 Administração de imóveis por conta de outrem");
                d.Add("68322", "68322 Administração de condomínios");
                d.Add("69101", "69101 Actividades jurídicas");
                d.Add("69102", "69102 Actividades dos cartórios notariais");
                d.Add("69200", "69200 Actividades de contabilidade");
                d.Add("70100", "70100 Actividades das sedes sociais");
                d.Add("70210", "70210 Actividades das relações públicas e comunicação");
                d.Add("70220", "70220 Outras actividades de consultoria para os negócios e a gestão");
                d.Add("71110", "71110 Actividades de arquitectura");
                d.Add("71120", "71120 Actividades de engenharia e técnicas afins");
                d.Add("71200", "71200 Actividades de ensaios e análises técnicas");
                d.Add("72110", "72110 Investigação e desenvolvimento em biotecnologia");
                d.Add("72190", "72190 Outra investigação e desenvolvimento das ciências físicas e naturais");
                d.Add("72200", "72200 Investigação e desenvolvimento das ciências sociais e humanas");
                d.Add("73100", "73100 Agências de publicidade");
                d.Add("73200", "73200 Estudos de mercado e sondagens de opinião");
                d.Add("74100", "74100 Actividades de design");
                d.Add("74200", "74200 Actividades fotográficas");
                d.Add("74300", "74300 Actividades de tradução e interpretação");
                d.Add("74900", "74900 Outras actividades de consultoria");
                d.Add("75000", "75000 Actividades veterinárias");
                d.Add("77110", "77110 Aluguer de veículos automóveis ligeiros");
                d.Add("77120", "77120 Aluguer de veículos automóveis pesados");
                d.Add("77210", "77210 Aluguer de bens recreativos e desportivos");
                d.Add("77220", "77220 Aluguer de videocassetes e discos");
                d.Add("77290", "77290 Aluguer de bens de uso pessoal e doméstico");
                d.Add("77310", "77310 Aluguer de máquinas e equipamentos agrícolas");
                d.Add("77320", "77320 Aluguer de máquinas e equipamentos para a construção e engenharia civil");
                d.Add("77330", "77330 Aluguer de máquinas e equipamentos de escritório (inclui computadores)");
                d.Add("77340", "77340 Aluguer de meios de transporte marítimo e fluvial");
                d.Add("77350", "77350 Aluguer de meios de transporte aéreo");
                d.Add("77390", "77390 Aluguer de outras máquinas e equipamentos");
                d.Add("77400", "77400 Locação de propriedade intelectual e produtos similares");
                d.Add("78100", "78100 Actividades de empresas de selecção e colocação de pessoal");
                d.Add("78200", "78200 Actividades de empresas de trabalho temporário");
                d.Add("78300", "78300 Outro fornecimento de recursos humanos");
                d.Add("79110", "79110 Actividades das agências de viagem");
                d.Add("79120", "79120 Actividades dos operadores turísticos");
                d.Add("79900", "79900 Outros serviços de reservas e actividades relacionadas");
                d.Add("80100", "80100 Actividades de segurança privada");
                d.Add("80200", "80200 Actividades relacionadas com sistemas de segurança");
                d.Add("80300", "80300 Actividades de investigação");
                d.Add("81100", "81100 Actividades combinadas de apoio aos edifícios");
                d.Add("81210", "81210 Actividades de limpeza geral em edifícios");
                d.Add("81220", "81220 Outras actividades de limpeza em edifícios e em equipamentos industriais");
                d.Add("81291", "81291 Actividades de desinfecção");
                d.Add("81292", "81292 Outras actividades de limpeza");
                d.Add("81300", "81300 Actividades de plantação e manutenção de jardins");
                d.Add("82110", "82110 Actividades combinadas de serviços administrativos");
                d.Add("82190", "82190 Execução de fotocópias");
                d.Add("82200", "82200 Actividades dos centros de chamadas");
                d.Add("82300", "82300 Organização de feiras");
                d.Add("82910", "82910 Actividades de cobranças e avaliação de crédito");
                d.Add("82921", "82921 Engarrafamento de gases");
                d.Add("82922", "82922 Outras actividades de embalagem");
                d.Add("82990", "82990 Outras actividades de serviços de apoio prestados às empresas");
                d.Add("84111", "84111 Administração central");
                d.Add("84112", "84112 Administração Regional Autónoma");
                d.Add("84113", "84113 Administração local");
                d.Add("84114", "84114 Actividades de apoio à administração pública");
                d.Add("84121", "84121 Administração Pública - Actividades de Saúde");
                d.Add("84122", "84122 Administração Pública - Actividades de Educação");
                d.Add("84123", "84123 Administração Pública - actividades da cultura");
                d.Add("84130", "84130 Administração Pública - Actividades Económicas");
                d.Add("84210", "84210 Negócios Estrangeiros");
                d.Add("84220", "84220 Actividades de Defesa");
                d.Add("84230", "84230 Actividades de Justiça");
                d.Add("84240", "84240 Actividades de segurança e ordem pública");
                d.Add("84250", "84250 Actividades de Protecção Civil");
                d.Add("84300", "84300 Actividades de segurança social obrigatória");
                d.Add("85100", "85100 Educação Pré-escolar");
                d.Add("85201", "85201 Ensino Básico (1º ciclo)");
                d.Add("85202", "85202 Ensino básico (2º ciclo)");
                d.Add("85310", "85310 Ensino básico (3º ciclo) e secundário geral");
                d.Add("85320", "85320 Ensinos secundário tecnológico");
                d.Add("85410", "85410 Ensino pós-secundário não superior");
                d.Add("85420", "85420 Ensino superior");
                d.Add("85510", "85510 Ensinos desportivo e recreativo");
                d.Add("85520", "85520 Ensino de actividades culturais");
                d.Add("85530", "85530 Escolas de condução e pilotagem");
                d.Add("85591", "85591 Formação profissional");
                d.Add("85592", "85592 Escola de línguas");
                d.Add("85593", "85593 Outras actividades educativas");
                d.Add("85600", "85600 Actividades de serviços de apoio à educação");
                d.Add("86100", "86100 Actividades dos estabelecimentos de saúde com internamento");
                d.Add("86210", "86210 Actividades de prática médica de clínica geral");
                d.Add("86220", "86220 Actividades de prática médica de clínica especializada");
                d.Add("86230", "86230 Actividades de medicina dentária e odontologia");
                d.Add("86901", "86901 Laboratórios de análises clínicas");
                d.Add("86902", "86902 Actividades de ambulâncias");
                d.Add("86903", "86903 Actividades de enfermagem");
                d.Add("86904", "86904 Centros de recolha e bancos de orgãos");
                d.Add("86905", "86905 Actividades termais");
                d.Add("86906", "86906 Outras actividades de saúde humana");
                d.Add("87100", "87100 Actividades dos estabelecimentos de cuidados continuados integrados");
                d.Add("87200", "87200 Actividades dos estabelecimentos para pessoas com doenças do foro mental e toxicodependência");
                d.Add("87301", "87301 Actividades de apoio social para pessoas idosas");
                d.Add("87302", "87302 Actividades de apoio social para pessoas com deficiência");
                d.Add("87901", "87901 Actividades de apoio social para crianças e jovens");
                d.Add("87902", "87902 Actividades de apoio social com alojamento");
                // The description text after the code matches the one under "87301", but the full
                // values differ by their prefix. This is another case where the code prefix keeps
                // labels distinguishable.
                d.Add("88101", "88101 Actividades de apoio social para pessoas idosas");
                d.Add("88102", "88102 Actividades de apoio social para pessoas com deficiência");
                d.Add("88910", "88910 Actividades de cuidados para crianças");
                d.Add("88990", "88990 Outras actividades de apoio social sem alojamento");
                d.Add("90010", "90010 Actividades das artes do espectáculo");
                d.Add("90020", "90020 Actividades de apoio às artes do espectáculo");
                d.Add("90030", "90030 Criação artística e literária");
                d.Add("90040", "90040 Exploração de salas de espectáculo e actividades conexas");
                d.Add("91011", "91011 Actividades das bibliotecas");
                d.Add("91012", "91012 Actividades dos arquivos");
                d.Add("91020", "91020 Actividades dos museus");
                d.Add("91030", "91030 Actividades dos sítios e monumentos históricos");
                d.Add("91041", "91041 Actividades dos jardins zoológicos");
                d.Add("91042", "91042 Actividades dos parques e reservas naturais");
                d.Add("92000", "92000 Lotarias e outros jogos de aposta");
                d.Add("93110", "93110 Gestão de instalações desportivas");
                d.Add("93120", "93120 Actividades dos clubes desportivos");
                d.Add("93130", "93130 Actividades de ginásio (fitness)");
                d.Add("93191", "93191 Organismos reguladores das actividades desportivas");
                d.Add("93192", "93192 Outras actividades desportivas");
                d.Add("93210", "93210 Actividades dos parques de diversão e temáticos");
                d.Add("93291", "93291 Actividades tauromáquicas");
                d.Add("93292", "93292 Actividades dos portos de recreio (marinas)");
                d.Add("93293", "93293 Organização de actividades de animação turística");
                d.Add("93294", "93294 Outras actividades de diversão e recreativas");
                d.Add("94110", "94110 Actividades de organizações económicas e patronais");
                d.Add("94120", "94120 Actividades de organizações profissionais");
                d.Add("94200", "94200 Actividades de organizações sindicais");
                d.Add("94910", "94910 Actividades de organizações religiosas");
                d.Add("94920", "94920 Actividades de organizações políticas");
                d.Add("94991", "94991 Associações culturais e recreativas");
                d.Add("94992", "94992 Associações de defesa do ambiente");
                d.Add("94993", "94993 Associações de juventude e de estudantes");
                d.Add("94994", "94994 Associações de pais e de encarregados de educação");
                d.Add("94995", "94995 Outras actividades associativas");
                d.Add("95110", "95110 Reparação de computadores e de equipamento periférico");
                d.Add("95120", "95120 Reparação de equipamento de comunicação");
                d.Add("95210", "95210 Reparação de televisores e de outros bens de consumo similares");
                d.Add("95220", "95220 Reparação de electrodomésticos e de outros equipamentos de uso doméstico e para jardim");
                d.Add("95230", "95230 Reparação de calçado e de artigos de couro");
                d.Add("95240", "95240 Reparação de mobiliário e similares de uso doméstico");
                d.Add("95250", "95250 Reparação de relógios e de artigos de joalharia");
                d.Add("95290", "95290 Reparação de outros bens de uso pessoal e doméstico");
                d.Add("96010", "96010 Lavagem e limpeza a seco de têxteis e peles");
                d.Add("96021", "96021 Salões de cabeleireiro");
                d.Add("96022", "96022 Institutos de beleza");
                d.Add("96030", "96030 Actividades funerárias e conexas");
                d.Add("96040", "96040 Actividades de bem estar físico");
                d.Add("96091", "96091 Actividades de tatuagem e similares");
                d.Add("96092", "96092 Actividades dos serviços para animais de companhia");
                d.Add("96093", "96093 Outras actividades de serviços pessoais diversos");
                d.Add("97000", "97000 Actividades das famílias empregadores de pessoal doméstico");
                d.Add("98100", "98100 Actividades de produção de bens pelas famílias para uso próprio");
                d.Add("98200", "98200 Actividades de produção de serviços pelas famílias para uso próprio");
                // Last entry added. Any entry inserted or appended must follow the same pattern of
                // a five-character key and a value starting with that key, and must not reuse an
                // existing key.
                d.Add("99000", "99000 Organismos internacionais e outras instituições extra-territoriais");
                // Returns the newly built instance, so each caller owns its copy. Adding, removing
                // or changing entries in one result has no effect on what later reads or other
                // callers receive.
                return d;
            }
        }

        /// <summary>
        /// Gets and sets the unique Id.
        /// </summary>
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.AdvancedListFilter)]
        [DisplayNameLocalized(31670)]
        [ColumnWidth(75)]
        public int Id
        {
            // Plain pass-through to _id with no validation. The class-level key attribute refers
            // to this property by the string "Id", so renaming the property would leave that
            // string pointing at nothing.
            get { return _id; }
            set { _id = value; }
        }

        // Free-text name of the series, stored as given. Null, empty or whitespace values are all
        // accepted by the setter.
        [ColumnWidth(250)]
        [DisplayNameLocalized(31671)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.AdvancedListFilter)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        // Raw flag. Lists use ManualDescriptionHolder for text, and that property reads _manual
        // directly, so changing this value changes the holder's next result immediately.
        [DisplayNameLocalized(31805)]
        public bool Manual
        {
            get { return _manual; }
            set { _manual = value; }
        }

        // Derived text for the manual flag that is never stored. The getter chooses between
        // translation keys 22 and 23 each time it is read, so a language change inside Language
        // takes effect on the next read without touching this object.
        [ColumnWidth(75)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayNameLocalized(31672)]
        public string ManualDescriptionHolder
        {
            get
            {
                // True leads to key 22 and false to key 23. The same pair, in the same order, is
                // used by InactiveDescriptionHolder and by CashRegimeHolder.
                if (_manual)
                {
                    return Language.Translate(22);
                }
                else
                {
                    return Language.Translate(23);
                }
            }
            // Assignments are accepted and discarded. Writing "anything" and then reading back
            // still returns the text chosen from _manual, so the only way to change the result is
            // through Manual.
            set { }
        }

        // Raw flag that feeds InactiveDescriptionHolder. Nothing in this class prevents an
        // inactive series from also being manual or rectifying, because the flags are independent.
        [DisplayNameLocalized(31806)]
        public bool Inactive
        {
            get { return _inactive; }
            set { _inactive = value; }
        }


        // Independent flag with no derived text property and no list attributes beyond its
        // localized display name.
        [DisplayNameLocalized(36195)]
        public bool Rectifying
        {
            get { return _rectifying; }
            set { _rectifying = value; }
        }


        // Derived text for _inactive, built the same way as ManualDescriptionHolder. True gives
        // Language.Translate(22), false gives Language.Translate(23), and the value is recomputed
        // on every read.
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(75)]
        [DisplayNameLocalized(31673)]
        public string InactiveDescriptionHolder
        {
            get
            {
                if (_inactive)
                {
                    return Language.Translate(22);
                }
                else
                {
                    return Language.Translate(23);
                }
            }
            // No-op setter: assigned values are dropped, and the next read still reflects
            // Inactive.
            set { }
        }

        /// <summary>
        /// Gets and sets property value that holds the date and time of the last update made to object.
        /// </summary>
        [Browsable(false)]
        public DateTime SyncStamp
        {
            // Browsable(false) from System.ComponentModel keeps this property out of designers and
            // property grids that honour that attribute. The setter accepts any DateTime,
            // including DateTime.MinValue, and does not convert between local and UTC time.
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }

        // Stored as free text. Its values are not checked against the CAEREV3 keys, so an unknown
        // or empty code is kept as given, and looking it up in that table may miss.
        [DisplayNameLocalized(31807)]
        public string EACCode
        {
            get { return _eACCode; }
            set { _eACCode = value; }
        }

        // Integer rather than boolean. Any int can be stored, but only the value 1 changes what
        // CashRegimeHolder returns.
        [DisplayNameLocalized(31808)]
        public int CashRegime
        {
            get { return _cashRegime; }
            set { _cashRegime = value; }
        }

        // Text form of CashRegime for lists. It reuses the two translation keys of the boolean
        // holders and maps an integer onto them.
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(75)]
        [DisplayNameLocalized(31674)]
        public string CashRegimeHolder
        {
            get
            {
                // Exact equality with 1 selects key 22. CashRegime 0 gives key 23, and so do 2 and
                // -1, so every value other than 1 reads the same as 0 in lists.
                if (_cashRegime == 1)
                {
                    return Language.Translate(22);
                }
                else
                {
                    return Language.Translate(23);
                }
            }
            // Empty setter: assignments are ignored and the getter keeps deriving text from
            // _cashRegime.
            set { }
        }

        // Plain stored integer with no derived text, default 0 and no range check.
        [DisplayNameLocalized(31809)]
        public int SourceBilling
        {
            get { return _sourceBilling; }
            set { _sourceBilling = value; }
        }

        // Input of CertificationApplicationHolder. The setter accepts any int, and values outside
        // the four listed cases still produce text through the default branch rather than an
        // error.
        public int CertificationNumber
        {
            get { return _certificationNumber; }
            set { _certificationNumber = value; }
        }

        // Read-only text for CertificationNumber. Unlike the other holder properties it has no
        // setter at all, so code that tries to assign it does not compile.
        [DisplayNameLocalized(35328), ColumnWidth(150), BrowsableFlags(BrowsableFlagTypes.IgnoreInList)]
        public string CertificationApplicationHolder
        {
            get
            {
                // Switches on the property, which returns _certificationNumber unchanged, so the
                // result always follows the latest value set through CertificationNumber.
                switch (CertificationNumber)
                {
                    // The four listed numbers return fixed literals that do not go through
                    // Language.Translate, so these labels are the same in every language. Only the
                    // default branch is translated.
                    case 1522:
                        // The literal contains an escaped backslash, so the returned text holds a
                        // single backslash character between its two parts.
                        return "XDRest\\Disco";
                    case 1523:
                        return "XDPos";
                    case 2123: 
                        return "XDGC";
                    case 9999:
                        return "XDRetail";
                    default:
                        // Any other number, including the default 0, gets the text for translation
                        // key 364 with the number in parentheses and no space added. For example,
                        // 42 yields that text immediately followed by "(42)", and -5 yields it
                        // followed by "(-5)".
                        return Language.Translate(364) + "(" + CertificationNumber.ToString() + ")";
                }
            }
        }

        // DisplayName here is the System.ComponentModel attribute with a fixed literal, so its
        // caption is not localized, unlike the DisplayNameLocalized captions elsewhere. The value
        // itself is free text, null until assigned.
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayName("RAL - Resolução Alternativa de Litígios de Consumo")]
        [ColumnWidth(300)]
        public string Ral
        {
            get { return _ral; }
            set { _ral = value; }
        }

        // Plain flag with a fixed, non-localized display name. Nothing else in this class reads
        // it.
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [DisplayName("Offline")]
        public bool Offline
        {
            get { return _offline; }
            set { _offline = value; }
        }

        #endregion Properties

        #region Public Methods

        // Returns a shallow copy made by MemberwiseClone. Every field here is a value type or an
        // immutable string, so changing a property on the copy never shows through on the source.
        // The copy also inherits _initialHashCode from the source and does not record a new
        // baseline.
        public XConfigDocumentsSeriesBE Clone()
        {
            // The cast always succeeds because MemberwiseClone creates an object of the same
            // runtime type as this, which is this class or a class derived from it. No constructor
            // runs for the copy, so _syncStamp is copied rather than reset to the current time.
            return (XConfigDocumentsSeriesBE)this.MemberwiseClone();
        }


        // Reports whether GetHashCode now differs from the value captured in the constructor. This
        // class defines no GetHashCode of its own, so which property changes are detected depends
        // on the implementation inherited through ExtendableObject.
        public bool HasChanges()
        {
            // A different hash means the state has changed as far as GetHashCode sees it. Equal
            // hashes only mean the numbers match, because distinct states can share a hash value.
            if (_initialHashCode != GetHashCode())
            {
                return true;
            }
            // Reached when the current hash equals the baseline. For a clone, that baseline is the
            // source object's construction-time hash, not the hash at the moment of cloning.
            return false;
        }
        #endregion Public Methods
    }
}
