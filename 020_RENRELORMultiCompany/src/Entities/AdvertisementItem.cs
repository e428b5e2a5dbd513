/*
 * Keeps a fixed, in-memory catalogue of promotional entries. Each entry pairs a short Portuguese
 * headline with a longer Portuguese explanation of one application feature. The catalogue is a
 * single static list, built once when the class is first used and shared by every reader. Nothing
 * here reads, filters or orders it, so consumers get the entries in declaration order.
 */
using System.Collections.Generic;

namespace RENRELOR.MultiCompany.Entities
{
    /// <summary>
    /// Plain data holder with two settable text properties and no behaviour. The shared list below
    /// creates its instances through object initializers, and the public parameterless constructor
    /// lets other code build more.
    /// </summary>
    public class AdvertisementItem
    {
        /// <summary>
        /// Short Portuguese headline of a few words; any length limit is left to whatever displays
        /// it.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Longer Portuguese text of one or two sentences, some ending with an example introduced
        /// by "Exemplo:". No truncation is applied here, so a view that needs a length limit must
        /// apply it itself.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Holds 22 entries in declaration order; the trailing comma after the last one is allowed
        /// by C# collection initializers and adds no element. readonly fixes only the field's
        /// reference: the List can still be added to, cleared or reordered, and each item's Title
        /// and Description can still be reassigned. Because the instance is static, every caller
        /// sees such changes. Titles are all distinct, but topics overlap: two entries cover
        /// scheduled tasks and two cover MB WAY payment without a TPA.
        /// </summary>
        public static readonly List<AdvertisementItem> Advertisements = new List<AdvertisementItem>
        {
            new AdvertisementItem{Title = "Importação da fatura de compras em PDF ou imagem",
            Description ="O XD permite a importação da fatura de compra (com detalhes dos artigos e fornecedor) a partir de um documento em PDF ou imagem, utilizando a AI."},
            new AdvertisementItem { Title = "Importação da fatura de compra via CIUS",
                Description = "O XD permite a importação da fatura de compra a partir do ficheiro CIUS que o fornecedor envia (com detalhes dos artigos e fornecedor)." },
            new AdvertisementItem { Title = "Guardar em arquivo digital todos os documentos",
             Description = "Pode associar ao movimento de compra, o documento do fornecedor vindo em PDF ou imagem, ficando este em arquivo digital para consulta posterior."},
            new AdvertisementItem { Title = "Envio de SMS e emails personalizados",
            Description = "Pode enviar emails e SMS a todos os seus clientes de forma personalizada baseado em listagens/relatórios. Exemplo: envio de valores pendentes." },
            new AdvertisementItem { Title = "Cobrança junto do cliente na restauração (mesa)",
            Description = "Poderá cobrar por MB WAY e emitir imediatamente fatura junto ao cliente, na mesa, sem necessitar de um TPA." },
            new AdvertisementItem { Title = "Agendar tarefas automatizadas",
             Description = "Agendar alertas para envio de avisos de vencimento a todos os seus clientes, de forma automática, a determinada hora/dia." },
            new AdvertisementItem { Title = "Agendar tarefas automatizadas (alertas de marcações)",
            Description  = "Alertas/avisos por SMS ou email sobre marcações de agendas com a antecedência de dias/horas que necessitar."},
            new AdvertisementItem { Title = "Na compra atualizar preços de venda",
            Description = "Ao registar a compra poderá definir, de imediato, linha a linha, o preço de venda dos artigos, verificado margens, mesmo antes de terminar a compra."},
            new AdvertisementItem { Title = "Venda com indicação do lucro",
            Description = "Ao realizar uma venda (fatura, fatura recibo, etc) à medida que vai registando os artigos, poderá consultar de imediato o lucro potencial dessa venda, no global e linha a linha."},
            new AdvertisementItem { Title = "Registo de incidências no CRM",
             Description = "No CRM poderá registar incidências/ocorrências entre a sua empresa e o seu cliente, com a categorização que pretender, para posterior consulta. Exemplo: uma reclamação, um pedido de orçamento, entre outros."},
            new AdvertisementItem { Title = "Pagamento MBWay sem TPA",
             Description = "Quando não dispõe de TPA, poderá no ponto de venda (POS), receber valor por MB WAY, recebendo o próprio XD a notificação e fechando a conta de imediato sem usar TPA."},
            new AdvertisementItem { Title = "Importação da fatura de compra via Excel",
            Description = "O XD permite a importação da fatura de compra a partir de um ficheiro Excel (xls) com detalhes dos artigos, preços, descontos, nº de série, lote, etc."},
            new AdvertisementItem { Title = "Geração de referências MB",
            Description = "Poderá gerar referência MB a partir de um documento, de vários documentos pendentes, de um aviso de vencimento, etc., e receber notificação diretamente na aplicação para gerar o recibo."},
            new AdvertisementItem { Title = "Encontro de contas",
            Description = "Poderá realizar encontro de contas numa entidade que seja cliente e fornecedor em simultâneo, podendo verificar pendentes de ambas as categorias e se assim pretendido, realizar pagamentos diferenciais."},
            new AdvertisementItem { Title = "Copiar linhas de relatórios para documentos",
            Description = "Poderá copiar linhas de relatórios (todas ou parcialmente) para um documento. Exemplo: copiar linhas de encomendas de clientes para uma encomenda a fornecedor."},
            new AdvertisementItem { Title = "Movimentos de caixa e venda em simultâneo",
            Description = "Pode realizar em simultâneo uma venda e um movimento de caixa (pagamentos de prémios, raspadinhas, etc), numa única operação, no Touch."},
            new AdvertisementItem { Title = "Satisfação de encomendas",
            Description = "Consegue converter, de forma automática, artigos lançados numa fatura, baseado em várias encomendas de clientes, ficando estes marcados como convertidos."},
            new AdvertisementItem { Title = "Criação de artigos nas compras",
            Description = "Ao lançar uma compra, caso o artigo não exista, este poderá ser criado automaticamente sem aceder à ficha de artigo. Poderá indicar de imediato descrição e PVP e associar a referência do fornecedor."},
            new AdvertisementItem { Title = "Referências de fornecedor",
            Description = "Quando regista a compra, indicando a referência do fornecedor e associando à sua referência, esta fica de imediato associada na ficha do artigo para futuros lançamentos, facilitando o processo de compras."},
            new AdvertisementItem { Title = "Tabelas de preços por cliente",
            Description = "Poderá criar diversas tabelas de preços com descontos ou PVP especiais por cliente/produto, ficando estas pré-definidas para os clientes ou terminais."},
            new AdvertisementItem { Title = "Pagamento em Lote",
            Description = "Poderá realizar pagamentos em lote a fornecedores, sendo que o XD sugere pagamento consoante o valor total a liquidar, e poderá enviar esse pagamento ao banco via SEPA."},
            new AdvertisementItem { Title = "Consulta imediata aquando da venda/compra",
            Description = "Ao realizar uma venda/compra a determinado cliente/fornecedor, poderá visualizar, linha a linha, os últimos preços emitidos desses artigos a esse cliente/desse fornecedor."},
        };
    }
}
