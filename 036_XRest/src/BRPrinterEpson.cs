using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Business;
using System.Text;
using System.Web;

namespace XRest
{
    public class BRPrinterEpson
    {
        /**
         * Abre a porta serial.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Serial_Abrir_Porta")]
        public static extern int EPSON_Serial_Abrir_Porta(int dwVelocidade, int wPorta);

        /**
         * Aberta a porta serial de forma condicionada para possibilitar execução de comando CMD.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Serial_Abrir_Fechar_Porta_CMD")]
        public static extern int EPSON_Serial_Abrir_Fechar_Porta_CMD(int dwVelocidade, int wPorta);

        /**
         * Abre a porta de comunicação com a impressora fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Serial_Abrir_PortaAD")]
        public static extern int EPSON_Serial_Abrir_PortaAD([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszVelocidade, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszPorta);

        /**
         * Abre a porta serial com os parâmetros da configuração do sistema.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Serial_Abrir_PortaEX")]
        public static extern int EPSON_Serial_Abrir_PortaEX();

        /**
         * Fecha a porta de comunicação com a impressora fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Serial_Fechar_Porta")]
        public static extern int EPSON_Serial_Fechar_Porta();

        /**
         * Obtém o estado da comunicação com o equipamento.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Serial_Obter_Estado_Com")]
        public static extern int EPSON_Serial_Obter_Estado_Com();

        /**
         * Configura a velocidade de comunicação com o equipamento.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Serial_Config_Simplificada")]
        public static extern int EPSON_Serial_Config_Simplificada(int dwTipo);

        /**
         * Abre cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Abrir_Cupom")]
        public static extern int EPSON_Fiscal_Abrir_Cupom(String pszCNPJ, String pszRazaoSocial, String pszEndereco1, String pszEndereco2, int dwPosicao);
        /**
         * Efetua a venda de um item do cupom fiscal.
         * @return caso seja bem sucedida a função retornara um codigo de erro zero
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Vender_Item")]
        public static extern int EPSON_Fiscal_Vender_Item(String pszCodigo, String pszDescricao, String pszQuantidade, int dwQuantCasasDecimais, String pszUnidade, String pszPrecoUnidade, int dwPrecoCasasDecimais, String pszAliquotas, int dwLinhas);

        /**
         * Efetua a venda de um item do cupom fiscal.
         * @return caso seja bem sucedida a função retornara um codigo de erro zero
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Vender_Item_AD")]
        public static extern int EPSON_Fiscal_Vender_Item_AD(String pszCodigo, String pszDescricao, String pszQuantidade, int dwQuantCasasDecimais, String pszUnidade, String pszPrecoUnidade, int dwPrecoCasasDecimais, String pszAliquotas, int dwLinhas, int dwRoundTruncate, int dwOwnManufactured);

        /**
         * Atualiza e obtém o subtotal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Obter_SubTotal")]
        public static extern int EPSON_Fiscal_Obter_SubTotal([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszSubTotal);

        /**
         * Executa o pagamento do cupom fiscal com o valor inteiro.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Pagamento")]
        public static extern int EPSON_Fiscal_Pagamento(String pszNumeroPagamento, String pszValorPagamento, int dwCasasDecimais, String pszDescricao1, String pszDescricao2);

        /**
         * Aplica o desconto / acréscimo em um item do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Desconto_Acrescimo_Item")]
        public static extern int EPSON_Fiscal_Desconto_Acrescimo_Item(String pszValor, int dwCasasDecimais, bool bDesconto, bool bPercentagem);

        /**
         * Aplica o desconto / acréscimo em um item do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Desconto_Acrescimo_ItemEX")]
        public static extern int EPSON_Fiscal_Desconto_Acrescimo_ItemEX(String pszNumeroItem, String pszValor, int dwCasasDecimais, bool bDesconto, bool bPercentagem);

        /**
         * Aplica o desconto / acréscimo no subtotal do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Desconto_Acrescimo_Subtotal")]
        public static extern int EPSON_Fiscal_Desconto_Acrescimo_Subtotal(String pszValor, int dwCasasDecimais, bool bDesconto, bool bPercentagem);

        /**
         * Cancelar o cupom fiscal.
         * @return caso seja bem sucedida a função retornara um codigo de erro zero
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Cancelar_Cupom")]
        public static extern int EPSON_Fiscal_Cancelar_Cupom();

        /**
         * Cancelar o cupom fiscal, estando em qualquer estado do mesmo.
         * @return caso seja bem sucedida a função retornara um codigo de erro zero
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Cancelar_CupomEX")]
        public static extern int EPSON_Fiscal_Cancelar_CupomEX();

        /**
         * Cancela o item do cupom fiscal conforme identificado.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Cancelar_Item")]
        public static extern int EPSON_Fiscal_Cancelar_Item(String pszNumeroItem);

        /**
         * Cancela o último item do cupom fiscal conforme identificado.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Cancelar_Ultimo_Item")]
        public static extern int EPSON_Fiscal_Cancelar_Ultimo_Item();

        /**
         * Cancela o desconto/acréscimo de um item do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Cancelar_Desconto_Acrescimo_Item")]
        public static extern int EPSON_Fiscal_Cancelar_Desconto_Acrescimo_Item(bool bDesconto);

        /**
         * Cancela o desconto/acréscimo de um item do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Cancelar_Desconto_Acrescimo_ItemEX")]
        public static extern int EPSON_Fiscal_Cancelar_Desconto_Acrescimo_ItemEX(String pszNumeroItem, bool bDesconto);

        /**
         * Cancela o desconto/acréscimo de subtotal do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Cancelar_Acrescimo_Desconto_Subtotal")]
        public static extern int EPSON_Fiscal_Cancelar_Acrescimo_Desconto_Subtotal(bool bDesconto);

        /**
         * Cancela item parcial do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Cancelar_Item_Parcial")]
        public static extern int EPSON_Fiscal_Cancelar_Item_Parcial(String pszNumeroItem, String pszQuantidade, int dwQuantCasasDecimais);

        /**
         * Imprime mensagem no cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Imprimir_Mensagem")]
        public static extern int EPSON_Fiscal_Imprimir_Mensagem(String pszLinhaTexto1, String pszLinhaTexto2, String pszLinhaTexto3, String pszLinhaTexto4, String pszLinhaTexto5, String pszLinhaTexto6, String pszLinhaTexto7, String pszLinhaTexto8);

        /**
         * Imprime mensagem no cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Imprimir_MensagemEX")]
        public static extern int EPSON_Fiscal_Imprimir_MensagemEX(String pszTextLine);

        /**
         * Configura as próximas 7 impressões de mensagem com códigos de barra especificados na min function.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Configurar_Codigo_Barras_Mensagem")]
        public static extern int EPSON_Fiscal_Configurar_Codigo_Barras_Mensagem(int dwLinha, int dwTipo, int dwAltura, int dwLargura, int dwPosicao, int dwCaracter);

        /**
         * Fecha o cupom fiscal aberto.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Fechar_CupomEX")]
        public static extern int EPSON_Fiscal_Fechar_CupomEX([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTotalCupom);

        /**
         * Fecha o cupom fiscal aberto.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Fechar_Cupom")]
        public static extern int EPSON_Fiscal_Fechar_Cupom(bool bCortarPapel, bool bAdicional);

        /**
         * Enviar dados do consumidor do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Fiscal_Dados_Consumidor")]
        public static extern int EPSON_Fiscal_Dados_Consumidor(String pszCNPJ, String pszRazaoSocial, String pszEndereco1, String pszEndereco2, int dwPosicao);

        /**
         * Iniciar a abertura de comprovante não fiscal vinculado.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Abrir_Comprovante")]
        public static extern int EPSON_NaoFiscal_Abrir_Comprovante(String pszCNPJ, String pszRazaoSocial, String pszEndereco1, String pszEndereco2, int dwPosicao);

        /**
         * Realizar a venda de um item não fiscal no comprovante não fiscal vinculado.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Vender_Item")]
        public static extern int EPSON_NaoFiscal_Vender_Item(String pszNumeroOperacao, String pszValorOperacao, int dwCasasDecimais);

        /**
         * Aplica o desconto / acréscimo em um item do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Desconto_Acrescimo_Item")]
        public static extern int EPSON_NaoFiscal_Desconto_Acrescimo_Item(String pszValor, int dwCasasDecimais, bool bDesconto, bool bPercentagem);

        /**
         * Aplica o desconto / acréscimo em um item do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Desconto_Acrescimo_ItemEX")]
        public static extern int EPSON_NaoFiscal_Desconto_Acrescimo_ItemEX(String pszNumeroItem, String pszValor, int dwCasasDecimais, bool bDesconto, bool bPercentagem);

        /**
         * Aplica o desconto / acréscimo no subtotal do item do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Desconto_Acrescimo_Subtotal")]
        public static extern int EPSON_NaoFiscal_Desconto_Acrescimo_Subtotal(String pszValor, int dwCasasDecimais, bool bDesconto, bool bPercentagem);

        /**
         * Executa pagamento em meio Não Fiscal com o valor inteiro.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Pagamento")]
        public static extern int EPSON_NaoFiscal_Pagamento(String pszNumeroPagamento, String pszValorPagamento, int dwCasasDecimais, String pszDescricao1, String pszDescricao2);

        /**
         * Cancelar um item operação não fiscal do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Cancelar_Item")]
        public static extern int EPSON_NaoFiscal_Cancelar_Item(String pszItem);

        /**
         * Cancelar última operação não fiscal do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Cancelar_Ultimo_Item")]
        public static extern int EPSON_NaoFiscal_Cancelar_Ultimo_Item();

        /**
         * Cancela o desconto/acréscimo de um item do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Cancelar_Desconto_Acrescimo_Item")]
        public static extern int EPSON_NaoFiscal_Cancelar_Desconto_Acrescimo_Item(bool bDesconto);

        /**
         * Cancela o desconto/acréscimo de um item do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Cancelar_Desconto_Acrescimo_ItemEX")]
        public static extern int EPSON_NaoFiscal_Cancelar_Desconto_Acrescimo_ItemEX(String pszNumeroItem, bool bDesconto);

        /**
         * Cancela o desconto/acréscimo de subtotal do cupom fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Cancelar_Desconto_Acrescimo_Subtotal")]
        public static extern int EPSON_NaoFiscal_Cancelar_Desconto_Acrescimo_Subtotal(bool bDesconto);

        /**
         * Cancelar o comprovante não fiscal vinculado.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Cancelar_Comprovante")]
        public static extern int EPSON_NaoFiscal_Cancelar_Comprovante();

        /**
         * Cancelar o comprovante não fiscal vinculado, estando em qualquer estado do mesmo.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Cancelar_ComprovanteEX")]
        public static extern int EPSON_NaoFiscal_Cancelar_ComprovanteEX();

        /**
         * Fecha o comprovante não fiscal aberto.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Fechar_Comprovante")]
        public static extern int EPSON_NaoFiscal_Fechar_Comprovante(bool bCortarPapel);

        /**
         * Inicia uma jornada de CCD.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Abrir_CCD")]
        public static extern int EPSON_NaoFiscal_Abrir_CCD(String pszNumeroPagamento, String pszValor, int dwCasasDecimais, String pszParcelas);

        /**
         * Inicia uma jornada de Relatório Gerêncial.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Abrir_Relatorio_Gerencial")]
        public static extern int EPSON_NaoFiscal_Abrir_Relatorio_Gerencial(String pszNumeroRelatorio);

        /**
         * Imprime uma linha em um CCD ou um Relatorio Gerêncial.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Imprimir_LinhaEX")]
        public static extern int EPSON_NaoFiscal_Imprimir_LinhaEX(String pszLinha);

        /**
         * Imprime uma linha em um CCD ou um RG
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Imprimir_Linha")]
        public static extern int EPSON_NaoFiscal_Imprimir_Linha(String pszLinha);

        /**
         * Função removida, utilizar EPSON_NaoFiscal_Imprimir_Linha.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Imprimir_15Linhas")]
        public static extern int EPSON_NaoFiscal_Imprimir_15Linhas(String pszLinha01, String pszLinha02, String pszLinha03, String pszLinha04, String pszLinha05, String pszLinha06, String pszLinha07, String pszLinha08, String pszLinha09, String pszLinha10, String pszLinha11, String pszLinha12, String pszLinha13, String pszLinha14, String pszLinha15);

        /**
         * Fecha o CCD.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Fechar_CCD")]
        public static extern int EPSON_NaoFiscal_Fechar_CCD(bool bCortarPapel);

        /**
         * Fecha o Relatório Gerencial.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Fechar_Relatorio_Gerencial")]
        public static extern int EPSON_NaoFiscal_Fechar_Relatorio_Gerencial(bool bCortarPapel);

        /**
         * Cancela o CCD.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Cancelar_CCD")]
        public static extern int EPSON_NaoFiscal_Cancelar_CCD(String pszNumeroPagamento, String pszValor, int dwCasasDecimais, String pszParcelas, String pszNumeroCupom);

        /**
         * Cancela o pagamento em um CCD ou CRG ou operação não fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Cancelar_Pagamento")]
        public static extern int EPSON_NaoFiscal_Cancelar_Pagamento(String pszFormaPagamento, String pszNovaFormaPagamento, String pszValor, int dwCasasDecimais);

        /**
         * Imprime uma parcela no CCD.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Nova_Parcela_CCD")]
        public static extern int EPSON_NaoFiscal_Nova_Parcela_CCD();

        /**
         * Reimprime o último documento não fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Nova_Via_CCD")]
        public static extern int EPSON_NaoFiscal_Nova_Via_CCD();

        /**
         * Reimpresime o ultimo CCD.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Reimprimir_CCD")]
        public static extern int EPSON_NaoFiscal_Reimprimir_CCD();

        /**
         * Realiza uma sangria.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Sangria")]
        public static extern int EPSON_NaoFiscal_Sangria(String pszValor, int dwCasasDecimais);

        /**
         * Realiza um fundo de troco.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Fundo_Troco")]
        public static extern int EPSON_NaoFiscal_Fundo_Troco(String pszValor, int dwCasasDecimais);

        /**
        * Imprime um código de barras
        */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Imprimir_Codigo_Barras")]
        public static extern int EPSON_NaoFiscal_Imprimir_Codigo_Barras(int dwTipo, int dwAltura, int dwLargura, int dwPosicao, int dwCaracter, String pszCodigo);

        /**
         * Atualiza e obtém o subtotal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_NaoFiscal_Obter_SubTotal")]
        public static extern int EPSON_NaoFiscal_Obter_SubTotal([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszSubTotal);

        /**
         * Imprime uma Leitura X.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_RelatorioFiscal_LeituraX")]
        public static extern int EPSON_RelatorioFiscal_LeituraX();

        /**
         * Imprime uma Redução Z.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_RelatorioFiscal_RZ")]
        public static extern int EPSON_RelatorioFiscal_RZ(String pszData, String pszHora, int dwHorarioVerao, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszCRZ);

        /**
         * Imprime uma Redução Z.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_RelatorioFiscal_RZEX")]
        public static extern int EPSON_RelatorioFiscal_RZEX(int dwHorarioVerao);

        /**
         * Realiza a leitura da memória fiscal no intervalo especificado.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_RelatorioFiscal_Leitura_MF")]
        public static extern int EPSON_RelatorioFiscal_Leitura_MF(String pszInicio, String pszFim, int dwTipoImpressao, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszBuffer, String pszArquivo, int pdwTamanhoBuffer, int dwTamBuffer);

        /**
         * Gera a Leitura X, o cupom de Redução Z e salva os dados dos dois cupons separados por ENTER.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_RelatorioFiscal_Salvar_LeituraX")]
        public static extern int EPSON_RelatorioFiscal_Salvar_LeituraX(String pszArquivo);

        /**
         * Imprime uma JOrnada Fiscal com o custo do produto.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_RelatorioFiscal_Abrir_Jornada")]
        public static extern int EPSON_RelatorioFiscal_Abrir_Jornada();

        /**
         * Obtém dados do usuário.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Dados_Usuario")]
        public static extern int EPSON_Obter_Dados_Usuario([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDadosUsuario);

        /**
         * Obtém a tabela de descrição de alíquotas.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Tabela_Aliquotas")]
        public static extern int EPSON_Obter_Tabela_Aliquotas([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTabelaAliquotas);

        /**
         * Obtém a tabela de descrição de alíquotas ISS e ICMS do cupom atual.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Tabela_Aliquotas_Cupom")]
        public static extern int EPSON_Obter_Tabela_Aliquotas_Cupom([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTabelaAliquotas, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTotalICMS, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTotalISS);

        /**
         * Obtém a tabela de meios de pagamento.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Tabela_Pagamentos")]
        public static extern int EPSON_Obter_Tabela_Pagamentos([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTabelaPagamentos);

        /**
         * Obtém a tabela de descrição dos totalizadores não fiscais.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Tabela_NaoFiscais")]
        public static extern int EPSON_Obter_Tabela_NaoFiscais([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTabelaNaoFiscais);

        /**
         * Obtém a tabela de Relatórios Gerenciais.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Tabela_Relatorios_Gerenciais")]
        public static extern int EPSON_Obter_Tabela_Relatorios_Gerenciais(StringBuilder pszTabelaRelatoriosGerenciais);

        /**
         * Obtém o total cancelado na jornada corrente.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Total_Cancelado")]
        public static extern int EPSON_Obter_Total_Cancelado([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTotalCancelado);

        /**
         * Obtém o total de aliquotas.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Total_Aliquotas")]
        public static extern int EPSON_Obter_Total_Aliquotas([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszAliquotasTotal);

        /**
         * Obtém o total bruto.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Total_Bruto")]
        public static extern int EPSON_Obter_Total_Bruto([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszVendaBruta);

        /**
         * Obtém os descontos em todas as operações.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Total_Descontos")]
        public static extern int EPSON_Obter_Total_Descontos([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTotalDescontos);

        /**
         * Obtém os acréscimos em todas as operações.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Total_Acrescimos")]
        public static extern int EPSON_Obter_Total_Acrescimos([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTotalAcrescimos);

        /**
         * Obtém o total de troco.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Total_Troco")]
        public static extern int EPSON_Obter_Total_Troco([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTotalTroco);

        /**
         * Obtém o total de vendas líquidas do ICMS.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Venda_Liquida_ICMS")]
        public static extern int EPSON_Obter_Venda_Liquida_ICMS([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTotal);

        /**
         * Obtém o total de vendas líquidas do ISSQN.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Venda_Liquida_ISSQN")]
        public static extern int EPSON_Obter_Venda_Liquida_ISSQN([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTotal);

        /**
         * Obtém o total de ICMS.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Total_ICMS")]
        public static extern int EPSON_Obter_Total_ICMS([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTotal);

        /**
         * Obtém o total de ISSQN.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Total_ISSQN")]
        public static extern int EPSON_Obter_Total_ISSQN([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTotal);

        /**
         * Obtém dados da impressora.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Dados_Impressora")]
        public static extern int EPSON_Obter_Dados_Impressora([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDadosImpressora);

        /**
         * Obtém o cliché do usuário.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Cliche_Usuario")]
        public static extern int EPSON_Obter_Cliche_Usuario([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDadosUsuario);

        /**
         * Obtém o cliché do usuário, com os dados encapsulados em <b>XML</b>.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Cliche_UsuarioEX")]
        public static extern int EPSON_Obter_Cliche_UsuarioEX([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDadosUsuario);

        /**
         * Obtém os dados de abertura de jornada.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Data_Hora_Jornada")]
        public static extern int EPSON_Obter_Data_Hora_Jornada([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDataHora);

        /**
         * Obtém o número de loja da fiscalização.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Numero_ECF_Loja")]
        public static extern int EPSON_Obter_Numero_ECF_Loja([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém a hora do relógio interno da impressora fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Hora_Relogio")]
        public static extern int EPSON_Obter_Hora_Relogio([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém o símbolo da moeda configurado na fiscalização.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Simbolo_Moeda")]
        public static extern int EPSON_Obter_Simbolo_Moeda([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém o número de casas decimais configurado na fiscalização.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Casas_Decimais")]
        public static extern int EPSON_Obter_Casas_Decimais([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém o desconto ISS configurado na fiscalização.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Desconto_Iss")]
        public static extern int EPSON_Obter_Desconto_Iss([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém os contadores de documentos fiscais e não fiscais.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Contadores")]
        public static extern int EPSON_Obter_Contadores([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém o estado da impressora.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Estado_Impressora")]
        public static extern int EPSON_Obter_Estado_Impressora([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém o estado da impressora e do fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Estado_ImpressoraEX")]
        public static extern int EPSON_Obter_Estado_ImpressoraEX([MarshalAs(UnmanagedType.VBByRefStr)] ref string szEstadoImpressora, [MarshalAs(UnmanagedType.VBByRefStr)] ref string szEstadoFiscal, [MarshalAs(UnmanagedType.VBByRefStr)] ref string szRetornoComando, [MarshalAs(UnmanagedType.VBByRefStr)] ref string szMsgErro);

        /**
         * Obtém o GT.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_GT")]
        public static extern int EPSON_Obter_GT([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém o número de linhas não fiscal gerencial impressas.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Linhas_Impressas")]
        public static extern int EPSON_Obter_Linhas_Impressas([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém o número de linhas não fiscais de relatório gerencial impressas.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Linhas_Impressas_RG")]
        public static extern int EPSON_Obter_Linhas_Impressas_RG([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém o número de linhas não fiscais de comprovante de crédito ou débito impressas.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Linhas_Impressas_CCD")]
        public static extern int EPSON_Obter_Linhas_Impressas_CCD([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém algumas informações da última jornada.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Dados_Jornada")]
        public static extern int EPSON_Obter_Dados_Jornada([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém o número de caracteres por linhas de comunicação com a impressora.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Caracteres_Linha")]
        public static extern int EPSON_Obter_Caracteres_Linha([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém o operador.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Operador")]
        public static extern int EPSON_Obter_Operador([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém o item anterior.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Numero_Ultimo_Item")]
        public static extern int EPSON_Obter_Numero_Ultimo_Item([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDados);

        /**
         * Obtém o ultimo item registrado ou cancelado do cupom fiscal em andamento.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Informacao_Item")]
        public static extern int EPSON_Obter_Informacao_Item(String pszNumeroItem, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDadosItem);

        /**
         * Obtém o estado do cupom.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Estado_Cupom")]
        public static extern int EPSON_Obter_Estado_Cupom([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszEstado);

        /**
         * Obtém informações do último cupom fiscal ou não fiscal vinculado emitido.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Informacao_Ultimo_Documento")]
        public static extern int EPSON_Obter_Informacao_Ultimo_Documento([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszInfo);

        /**
         * Obtém o estado do corte de papel.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Estado_Corte_Papel")]
        public static extern int EPSON_Obter_Estado_Corte_Papel(ref bool bHabilitado);

        /**
         * Obtém linhas impressas no cupom fiscal aberto.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Linhas_Impressas_Vendas")]
        public static extern int EPSON_Obter_Linhas_Impressas_Vendas([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszLinhasImpressas);

        /**
         * Obtém linhas impressas na fase de pagamento do cupom fiscal aberto.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Linhas_Impressas_Pagamentos")]
        public static extern int EPSON_Obter_Linhas_Impressas_Pagamentos([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszLinhasImpressas);

        /**
         * Obtém o total de itens vendidos no cupom fiscal aberto.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Total_Itens_Vendidos")]
        public static extern int EPSON_Obter_Total_Itens_Vendidos([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszItens);

        /**
         * Obtém o estado da memória fiscal e retorna a última jornada aberta ou fechada.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Estado_Memoria_Fiscal")]
        public static extern int EPSON_Obter_Estado_Memoria_Fiscal([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszEstado);

        /**
         * Obtém o estado da memória fiscal extendida.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Estado_MFD")]
        public static extern int EPSON_Obter_Estado_MFD([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszEstado);

        /**
         * Obtém o total de leituras X impressas.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Total_Leituras_X_Impressas")]
        public static extern int EPSON_Obter_Total_Leituras_X_Impressas([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszLeituras);

        /**
         * Obtém o estado do horário de verão.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Estado_Horario_Verao")]
        public static extern int EPSON_Obter_Estado_Horario_Verao(ref bool bEstado);

        /**
         * Obtém a venda bruta da jornada corrente.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Venda_Bruta")]
        public static extern int EPSON_Obter_Venda_Bruta([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszBrutAmount, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszLastBrutAmount);

        /**
        * Obtém a descrição do erro.
        */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Mensagem_Erro")]
        public static extern int EPSON_Obter_Mensagem_Erro(String pszCodigoErro, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszMensagemErro);

        /**
        * Obtém os dados da MF e da MFD.
        */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Dados_MF_MFD")]
        public static extern int EPSON_Obter_Dados_MF_MFD(String pszInicio, String pszFinal, int dwTipoEntrada, int dwEspelhos, int dwAtoCotepe, int dwSintegra, String pszArquivoSaida);

        /**
        * Obtém a versão da DLL.
        */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Versao_DLL")]
        public static extern int EPSON_Obter_Versao_DLL([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszVersao);

        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Total_JornadaEX")]
        public static extern int EPSON_Obter_Total_JornadaEX(String pszOption, String pszZnumber, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszData);

        /**
        * Obtém os dados da ultima reducao Z.
        */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Dados_Ultima_RZ")]
        public static extern int EPSON_Obter_Dados_Ultima_RZ([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszLastRZData);

        /**
         * Obtém os dados da memória fiscal (MF) e da memória fiscal extendida (MFD) da impressora fiscal, gravando os dados no arquivo informado.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Dados_Arquivos_MF_MFD")]
        public static extern int EPSON_Obter_Dados_Arquivos_MF_MFD(String pszInicio, String pszFinal, int dwTipoEntrada, int dwEspelhos, int dwAtoCotepe, int dwSintegra, String pszArquivoSaida, String pszArquivoMF, String pszArquivoMFD);

        /**
         * Obtém um arquivo com os dados da memória fiscal no padrão Ato Cotepe.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_AtoCOTEPE_SeparadoEX")]
        public static extern int EPSON_Obter_AtoCOTEPE_SeparadoEX(String pszFileName, int dwOption);

        /**
         * Obtém os dados o código nacional da loja.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Codigo_Nacional_ECF")]
        public static extern int EPSON_Obter_Codigo_Nacional_ECF([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszCodigo, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszNomeArquivo);

        /**
         * Obtém os dados o vinculo da loja at82.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Numero_Usuario")]
        public static extern int EPSON_Obter_Numero_Usuario([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszNumeroUsuario);

        /**
         * Obtém o arredondamento e a truncagem na hora da fabricação do cupom.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Arredonda_Trunca_Fabricacao")]
        public static extern int EPSON_Obter_Arredonda_Trunca_Fabricacao([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszIsRound, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszIsOwn);

        /**
         * Obtém log de comandos executados
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Log_Comandos")]
        public static extern int EPSON_Obter_Log_Comandos([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTabelaLog, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszTamanho);

        /**
         * Función obsoleta
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Arquivos_Binarios")]
        public static extern int EPSON_Obter_Arquivos_Binarios(String pszInicio, String pszFinal, int dwTipoEntrada, String pszArquivoMF, String pszArquivoMFD);

        /**
         * Obtém o arquivo binário com dados da MF através da impressora fiscal e grava na pasta especificada.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Arquivo_Binario_MF")]
        public static extern int EPSON_Obter_Arquivo_Binario_MF(String pszArquivo);

        /**
         * Obtém o arquivo binário com dados da MFD através da impressora fiscal e grava na pasta especificada.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Arquivo_Binario_MFD")]
        public static extern int EPSON_Obter_Arquivo_Binario_MFD(String pszFileName);

        /**
         * Obtém a versão básica da impressora fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Versao_SWBasicoEX")]
        public static extern int EPSON_Obter_Versao_SWBasicoEX([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszVersion, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pszDate, [MarshalAs(UnmanagedType.VBByRefStr)] ref string pzsTime);

        /**
         * Obtém o estado da redução Z automatica da impressora fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Obter_Estado_ReducaoZ_Automatica")]
        public static extern int EPSON_Obter_Estado_ReducaoZ_Automatica(ref bool bHabilitado);



        /**
         * Configurar uma alíquota na impressora fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Aliquota")]
        public static extern int EPSON_Config_Aliquota(String pszTaxa, bool bTipoISS);

        /**
         * Configura a descrição de um totalizador não fiscal gerencial.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Relatorio_Gerencial")]
        public static extern int EPSON_Config_Relatorio_Gerencial(String pszReportDescription);

        /**
         * Configura a forma de pagamento que pode ser utilizado na emissão do cupom fiscal ou não fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Forma_Pagamento")]
        public static extern int EPSON_Config_Forma_Pagamento(bool bVinculado, String pszNumeroMeio, String pszDescricao);

        /**
        * Configura a forma de pagamento que pode ser utilizado na emissão do cupom fiscal ou não fiscal.
        */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Forma_PagamentoEX")]
        public static extern int EPSON_Config_Forma_PagamentoEX(bool bVinculado, String pszDescricao);

        /**
         * Configura a forma de pagamento não fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Totalizador_NaoFiscal")]
        public static extern int EPSON_Config_Totalizador_NaoFiscal(String pszDescricao, ref int pdwNumeroTotalizador);

        /**
         * Configura a impressora fiscal para o modo horário de verão na jornada fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Horario_Verao")]
        public static extern int EPSON_Config_Horario_Verao();

        /**
         * Configura a impressora fiscal para especificar o espaço entre o cupom fiscal e não fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Espaco_Entre_Documentos")]
        public static extern int EPSON_Config_Espaco_Entre_Documentos(String pszLinhas);

        /**
         * Configura a impressora fiscal para especificar o espaço entre o logotipo e dados do estabelecimento.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Espaco_Entre_Linhas")]
        public static extern int EPSON_Config_Espaco_Entre_Linhas(String pszEspacos);

        /**
         * Habilita a impressora fiscal a gravar logotipo do estabelecimento no cupom fiscal e não fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Habilita_Logotipo")]
        public static extern int EPSON_Config_Habilita_Logotipo(bool bHabilita);

        /**
         * Configura o logotipo para ser utilizado nos cupons fiscais e não fiscais impressos pelo usuário.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Logotipo")]
        public static extern int EPSON_Config_Logotipo(String pszDados, int dwTamDados, String pszLinha);

        /**
         * Configura o número do operador.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Operador")]
        public static extern int EPSON_Config_Operador(String pszDados);

        /**
         * Configura o número do operador.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_OperadorEX")]
        public static extern int EPSON_Config_OperadorEX(String pszDados, int dwReport);

        /**
         * Configura o corte do papel ao emitir um cupom fiscal ou não fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Corte_Papel")]
        public static extern int EPSON_Config_Corte_Papel(bool bHabilitado);

        /**
         * Configura a velocidade da impressora fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Serial_Impressora")]
        public static extern int EPSON_Config_Serial_Impressora(String pszVelocidade);

        /**
         * Configura os dados de cliente do intercâmbio com a secretaria de estado da fazenda.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Dados_Sintegra")]
        public static extern int EPSON_Config_Dados_Sintegra(String pszRazaoSocial, String pszLogradouro, String pszNumero, String pszComplemento, String pszBairro, String pszMunicipio, String pszCEP, String pszUF, String pszFax, String pszFone, String pszNomeContato);

        /**
         * Configura os dados obrigatórios do SPED PIS / COFINS.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Dados_SPED")]
        public static extern int EPSON_Config_Dados_SPED(String CFOP, String AliqPis, String AliqCofins, String CodObsLancFisc, String UF);

        /**
         * Configura somente 1 vez para imprimir na Redução Z a data de envio de arquivos CAT52.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Habilita_CAT52_Auto")]
        public static extern int EPSON_Config_Habilita_CAT52_Auto(int dwAction);

        /**
         * Configura somente 1 vez para imprimir na Redução Z a data de envio de arquivos RJSSER16.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Habilita_RJSSER16_Auto")]
        public static extern int EPSON_Config_Habilita_RJSSER16_Auto(int dwAction);

        /**
        * Configura a informação da promoção cupom mania na última linha do cupom
        */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Habilita_Mensagem_Cupom_Mania")]
        public static extern int EPSON_Config_Habilita_Mensagem_Cupom_Mania(int dwAction);

        /**
         * Configura somente 1 vez para imprimir na Redução Z a data de envio de arquivos PAF-ECF.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Habilita_PAFECF_Auto")]
        public static extern int EPSON_Config_Habilita_PAFECF_Auto(int dwAction);

        /**
         * Configura os dados do laudo da preferência do desenvolvedor do PAF.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Dados_PAFECF")]
        public static extern int EPSON_Config_Dados_PAFECF(String pszDeveloperCNPJ, String pszDeveloperIE, String pszDeveloperIM, String pszDeveloperName, String pszPAFName, String pszPAFVersion, String pszPAFMD5, String pszERVersion);

        /**
         * Irá configura as linhas de envio com mais prioridade que a mensagem auto da Redução Z
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Mensagem_Aplicacao")]
        public static extern int EPSON_Config_Mensagem_Aplicacao(String pszLinha01, String pszLinha02);

        /**
         * Irá configura as linhas de envio com mais prioridade que a mensagem auto da Redução Z somente 1 vez.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Mensagem_Aplicacao_Auto")]
        public static extern int EPSON_Config_Mensagem_Aplicacao_Auto(String pszLinha01, String pszLinha02);

        /**
         * Configura somente 1 vez para imprimir na Redução Z a data de envio de arquivos Sintegra.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Habilita_Sintegra_Auto")]
        public static extern int EPSON_Config_Habilita_Sintegra_Auto(int dwAction);

        /**
         * Habilita a impressora fiscal a emitir comprovante não fiscal do Extrato Eletrônico de Despesa - EAD.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_Habilita_EAD")]
        public static extern int EPSON_Config_Habilita_EAD(bool bHabilita);

        /**
         * Configura o habilitar da redução Z automatica na impressora fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Config_ReducaoZ_Automatica")]
        public static extern int EPSON_Config_ReducaoZ_Automatica(bool bHabilita);



        /**
         * Configurar o nome da moeda utilizada nas impressões de cheque.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_Configurar_Moeda")]
        public static extern int EPSON_Cheque_Configurar_Moeda(String pszSingular, String pszPlural);

        /**
         * Configurar as coordenadas X e Y do valor e da descrição do cheque.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_Configurar_Parametros1")]
        public static extern int EPSON_Cheque_Configurar_Parametros1(String pszNumeroRegistro, String pszValorX, String pszValorY, String pszDescricao1X, String pszDescricao1Y, String pszDescricao2X, String pszDescricao2Y);

        /**
         * Configura as coordenadas X e Y do para, cidade, dia, mês, ano e adicional do cheque.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_Configurar_Parametros2")]
        public static extern int EPSON_Cheque_Configurar_Parametros2(String pszNumeroRegistro, String pszParaX, String pszParaY, String pszCidadeX, String pszCidadeY, String pszOffsetDia, String pszOffsetMes, String pszOffsetAno, String pszAdicionalX, String pszAdicionalY);

        /**
         * Imprime um cheque na estação de cheque da impressora fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_Imprimir")]
        public static extern int EPSON_Cheque_Imprimir(String pszNumeroRegistro, String pszValor, int dwCasasDecimais, String pszPara, String pszCidade, String pszDados, String pszTexto);

        /**
         * Imprime um cheque na estação de cheque da impressora fiscal.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_ImprimirEX")]
        public static extern int EPSON_Cheque_ImprimirEX(String pszNumeroRegistro, String pszValor, int dwCasasDecimais, String pszPara, String pszCidade, String pszDados, String pszTexto);

        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_Preparar_Endosso")]
        public static extern int EPSON_Cheque_Preparar_Endosso();

        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_Endosso_Estacao")]
        public static extern int EPSON_Cheque_Endosso_Estacao(String pszToX, String pszToY, int dwHorizontal);

        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_Imprimir_Endosso")]
        public static extern int EPSON_Cheque_Imprimir_Endosso(String pszLinhaTexto);

        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_Ejetar_Endosso")]
        public static extern int EPSON_Cheque_Ejetar_Endosso();

        /**
         * Cancelar o cheque que está sendo imprimindo na estação de cheque.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_Cancelar_Impressao")]
        public static extern int EPSON_Cheque_Cancelar_Impressao();

        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_Endosso_EstacaoEX")]
        public static extern int EPSON_Cheque_Endosso_EstacaoEX(String pszToX, String pszToY, int dwHorizontal, String pszText);

        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_Endosso_EstacaoCFG")]
        public static extern int EPSON_Cheque_Endosso_EstacaoCFG(String pszToX, String pszToY, int dwHorizontal, String pszText, bool bEject);

        /**
         * Realiza a leitura das informações contidas no MICR.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Cheque_Ler_MICR")]
        public static extern int EPSON_Cheque_Ler_MICR([MarshalAs(UnmanagedType.VBByRefStr)] ref string pszMICR);



        /**
         * Abre a gaveta.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Impressora_Abrir_Gaveta")]
        public static extern int EPSON_Impressora_Abrir_Gaveta();

        /**
         * Corta o papel.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Impressora_Cortar_Papel")]
        public static extern int EPSON_Impressora_Cortar_Papel();

        /**
         * Avança o papel.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Impressora_Avancar_Papel")]
        public static extern int EPSON_Impressora_Avancar_Papel(int dwLines);



        /**
         * Realiza uma impressão de documento não fiscal na estação de autenticação.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Autenticar_Imprimir")]
        public static extern int EPSON_Autenticar_Imprimir(String pszMensagem);

        /**
         * Realiza a reimpressão do último documento não fiscal impresso na estação de autenticação.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Autenticar_Reimprimir")]
        public static extern int EPSON_Autenticar_Reimprimir();



        /**
         * Envia um texto para o display do ECF.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Display_Enviar_Texto")]
        public static extern int EPSON_Display_Enviar_Texto(String pszTexto);

        /**
         * Ação para o cursor
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Display_Cursor")]
        public static extern int EPSON_Display_Cursor(int dwAcao, int dwColuna, int dwLinha);

        /**
         * Apaga uma linha dpo display.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Display_Apagar_Texto")]
        public static extern int EPSON_Display_Apagar_Texto(int dwLinha);

        /**
         * Configura o Display.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Display_Configurar")]
        public static extern int EPSON_Display_Configurar(int dwBrilho, int dwLampejo, int dwRolagem);

        /**
         * Inicializa o Display.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Display_Inicializar")]
        public static extern int EPSON_Display_Inicializar(int dwAcao);



        /**
         * Informa o <i>handle</i> da janela ao sistema, para possibilitar a atualização da mesma durante a execução dos comandos.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Sys_Informar_Handle_Janela")]
        public static extern int EPSON_Sys_Informar_Handle_Janela(IntPtr hHandle);

        /**
         * Atualiza a janela.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Sys_Atualizar_Janela")]
        public static extern int EPSON_Sys_Atualizar_Janela();

        /**
         * Função de controle para finalização ou não de entradas (tecla, mouse, etc) até que o arquivo especificado exista.
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Sys_Aguardar_Arquivo")]
        public static extern int EPSON_Sys_Aguardar_Arquivo(String pszArquivo, int dwTimeout, bool bBloqueiaEntradas, bool bSincrono);

        /**
         * Controle para finalização ou não de entradas (tecla, mouse, etc).
         */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Sys_Bloquear_Entradas")]
        public static extern int EPSON_Sys_Bloquear_Entradas(bool bBloqueiaEntradas);

        /**
         * Cria log de execucao
         * */
        [System.Runtime.InteropServices.DllImport("BRPrinterEpson.dll", EntryPoint = "EPSON_Sys_Log")]
        public static extern int EPSON_Sys_Log(String pszPath, int dwAction);


        /**
         * Imprimir na Impressora Não Fiscal Epson .
         */
        public static bool PrinterToECF(string stringToPrint)
        {
            // Every step still runs after an earlier one fails, so later commands are sent even
            // when the port did not open. A failure anywhere is reported once at the end.
            bool isError = false;
            //Abre a porta de comunicação com a impressora fiscal.
            if (BRPrinterEpson.EPSON_Serial_Abrir_PortaEX() != 0)
                isError = true;

            //Inicia uma jornada do relatório fiscal.
            if (BRPrinterEpson.EPSON_RelatorioFiscal_Abrir_Jornada() != 0)
                isError = true;

            //Abre relatório gerencial na impressora fiscasl.
            if (BRPrinterEpson.EPSON_NaoFiscal_Abrir_Relatorio_Gerencial("1") != 0)
                isError = true;

            //Poderá funcionar em mais ou menos de 40 caractéres.
            //Obs: Acima de 46 a impressora corta a palavra
            if (BRPrinterEpson.EPSON_NaoFiscal_Imprimir_LinhaEX(stringToPrint) != 0)
                isError = true;

            // The paper-cut flag comes from the global printer configuration, and only the value 1
            // enables cutting.
            if (BRPrinterEpson.EPSON_NaoFiscal_Fechar_Relatorio_Gerencial(GlobalVars.GlobalXConfigPrinterBrBE.PaperCutAutomatically == 1 ? true : false) != 0)
                isError = true;

            //Fecha a porta serial.
            if (BRPrinterEpson.EPSON_Serial_Fechar_Porta() != 0)
                isError = true;

            if (isError)
            {
                // On any failure, any open fiscal receipt is cancelled in whatever state it is in.
                // This is sent after the port has already been closed.
                BRPrinterEpson.EPSON_Fiscal_Cancelar_CupomEX();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Abre a porta serial com os parametros do arquivo SITEF.ini
        /// </summary>
        public static int AbrirPortaSerial()
        {
            return BRPrinterEpson.EPSON_Serial_Abrir_PortaEX();
        }

        /// <summary>
        /// Fecha a porta serial
        /// </summary>
        public static int FecharPortaSerial()
        {
            return BRPrinterEpson.EPSON_Serial_Fechar_Porta();
        }

        /// <summary>
        /// Abre a jornada fiscal, assim as funcionalidades ficaram disponiveis na impressora
        /// </summary>
        public static int AbrirJornadaFiscal()
        {
            return BRPrinterEpson.EPSON_RelatorioFiscal_Abrir_Jornada();
        }

        /// <summary>
        /// Abre o cupom fiscal para venda.
        /// </summary>
        /// <param name="cnpj">CNPJ do cliente</param>
        /// <param name="razaoSocial">Nome do cliente</param>
        /// <param name="address1">Endereço 1</param>
        /// <param name="address2">Endereço 2</param>
        public static int AbrirCupomFiscal(string cnpj, string razaoSocial, string address1, string address2)
        {
            // A null first address line is replaced by an empty string; the other text fields are
            // passed unchanged. The last argument 2 is the position code given to the DLL.
            return BRPrinterEpson.EPSON_Fiscal_Abrir_Cupom(cnpj, razaoSocial, (address1 == null ? "" : address1), address2, 2);
        }

        /// <summary>
        /// Fecha o cupom fiscal aberto.
        /// </summary>
        public static int FecharCupomFiscal()
        {
            return BRPrinterEpson.EPSON_Fiscal_Fechar_Cupom((GlobalVars.GlobalXConfigPrinterBrBE.PaperCutAutomatically == 1 ? true : false), false);
        }

        /// <summary>
        /// Efetua a venda de um item do cupom fiscal.
        /// </summary>
        /// <param name="itemId">Identifificação do item sendo vendido</param>
        /// <param name="itemDescricao">Descrição do item a ser vendido</param>
        /// <param name="quantidade">Quantidade de itens</param>
        /// <param name="total">Subtotal da quantidade * valor do item</param>
        /// <param name="taxaId">Índice da alíquota do ICMS.</param>
        public static int VenderItem(string itemId, string itemDescricao, decimal quantidade, decimal total, int taxaId)
        {
            // The quantity is sent with 3 implied decimals and the price with 2, so 1.5 units at
            // 12.50 become "1500" and "1250". These decimal counts must match FormatQuantity and
            // FormatPrice. BRPrinter passes the line's unit price (RetailPrice) in total, which
            // goes in the unit-price argument.
            return EPSON_Fiscal_Vender_Item(itemId, FormatDescription(itemDescricao), FormatQuantity(quantidade), 3, MainWindow.GetUnitOfSaleFromItem(itemId, false), FormatPrice(total), 2, Function.GetTaxDescription(taxaId), 1);
        }

        /// <summary>
        /// Aplica o desconto ao cupom fiscal aberto.
        /// </summary>
        /// <param name="valor">Valor a ser descontado</param>
        /// <param name="desconto">Indica se é desconto</param>
        public static int AplicarDesconto(decimal valor, bool desconto)
        {
            // The last argument true makes the value a percentage, so 10 means 10 percent and is
            // sent as "1000" with 2 decimals.
            return BRPrinterEpson.EPSON_Fiscal_Desconto_Acrescimo_Subtotal(
                        FormatPrice(valor), 2, desconto, true);
        }

        /// <summary>
        /// Aplica o desconto ao cupom fiscal aberto.
        /// </summary>
        /// <param name="valor">Valor em dinheiro que será descontado</param>
        /// <param name="desconto">Indica se é desconto</param>
        public static int AplicarDescontoValor(decimal valor, bool desconto)
        {
            // The last argument false makes the value a money amount in cents, so 5.00 is sent as
            // "500".
            return BRPrinterEpson.EPSON_Fiscal_Desconto_Acrescimo_Subtotal(
                        FormatPrice(valor), 2, desconto, false);
        }

        /// <summary>
        /// Efetua o pagamento do cupom fiscal com o valor inteiro.
        /// </summary>
        /// <param name="pagamentoId">Identificação de um pagamento cadastra na impressora.</param>
        public static int EfetuarPagamento(int pagamentoId, decimal valorRecebido, decimal valorMinimo, decimal valorServico)
        {
            // The amount paid is the sum of the three values, for example 50.00 + 2.00 + 5.00
            // gives "5700" with 2 implied decimals. The payment is identified by its description.
            return BRPrinterEpson.EPSON_Fiscal_Pagamento(Function.GetPaymentDescription(pagamentoId), FormatPrice(valorRecebido + valorMinimo + valorServico), 2, "", "");
        }

        /// <summary>
        /// Imprime no cupom fiscal os tributos aproximados, o número do pedido e o da mesa
        /// </summary>
        public static int InserirNumeroPedido(int numPedido, int numMesa, decimal totalTaxes, decimal percentage, List<string> versaoDemo)
        {
            // Values are formatted with two decimals and any '.' is turned into ',' for printing,
            // so 3.5 becomes "3,50". This holds only where the current culture writes '.'.
            string totalTaxesStr = totalTaxes.ToString("0.00").Replace(".", ",");
            string percentageStr = percentage.ToString("0.00").Replace(".", ",");
            // int.MinValue means there is no order number; only the table line is printed then.
            if (numPedido == int.MinValue)
            {
                // versaoDemo must contain at least three entries, or the indexing throws before
                // anything is printed. The message call takes exactly eight lines.
                return BRPrinterEpson.EPSON_Fiscal_Imprimir_Mensagem("--------------------------------------------------------",
                    String.Format("Val Aprox Tributos R${0} ({1}%) Fonte: IBPT", totalTaxesStr, percentageStr),
                    String.Format("NUMERO DA MESA: {0}", numMesa),
                    versaoDemo[0], versaoDemo[1], versaoDemo[2], "", "");
            }
            else
            {
                return BRPrinterEpson.EPSON_Fiscal_Imprimir_Mensagem("--------------------------------------------------------",
                    String.Format("Val Aprox Tributos R${0} ({1}%) Fonte: IBPT", totalTaxesStr, percentageStr),
                    "--------------------------------------------------------",
                    String.Format("NUMERO DO PEDIDO: {0}", numPedido),
                    String.Format("NUMERO DA MESA: {0}", numMesa),
                    versaoDemo[0], versaoDemo[1], versaoDemo[2]);
            }
        }

        /// <summary>
        /// Cancela um cupom fiscal aberto.
        /// </summary>
        public static int CancelarCupomFiscal()
        {
            return BRPrinterEpson.EPSON_Fiscal_Cancelar_CupomEX();
        }

        /// <summary>
        /// Imprime o X.
        /// </summary>
        public static int LeituraX()
        {
            return BRPrinterEpson.EPSON_RelatorioFiscal_LeituraX();
        }

        /// <summary>
        /// Imprime uma Redução Z.
        /// </summary>
        public static int ReducaoZ()
        {
            // Argument 2 is passed as the daylight-saving mode for the Z reduction.
            return BRPrinterEpson.EPSON_RelatorioFiscal_RZEX(2);
        }

        /// <summary>
        /// Realiza a leitura da memória fiscal no intervalo das datas determinadas.
        /// </summary>
        /// <param name="dateIni">Data inicial</param>
        /// <param name="dateFim">Data fim</param>
        /// <param name="isSimple">Indica se o cupom é simples</param>
        public static int LeituraMemoriaFiscal(DateTime dateIni, DateTime dateFim, bool isSimple)
        {
            string initialDate = FormatDate(dateIni);
            string endDate = FormatDate(dateFim);
            string buffer = string.Empty;
            if (isSimple)
            {
                // The print type is 5 when the simple form is requested and 7 otherwise. The
                // buffer is empty and the sizes are 0, so nothing is read back.
                return BRPrinterEpson.EPSON_RelatorioFiscal_Leitura_MF(initialDate, endDate, 5, ref buffer, "", 0, 0);
            }
            return BRPrinterEpson.EPSON_RelatorioFiscal_Leitura_MF(initialDate, endDate, 7, ref buffer, "", 0, 0);
        }

        /// <summary>
        /// Obtém a tabela de descrição dos totalizadores não fiscais.
        /// </summary>
        public static int TotalizadoresNaoFiscais(ref string szRetorno)
        {
            return BRPrinterEpson.EPSON_Obter_Tabela_NaoFiscais(ref szRetorno);
        }

        /// <summary>
        /// Obtém o estado da impressora.
        /// </summary>
        public static string EstadoImpressora()
        {
            // The ref strings are pre-sized to the lengths the DLL writes: 16, 16, 4 and 100
            // characters. Shorter buffers would truncate the status fields.
            string szEstadoImpressora = new string(' ', 16);
            string szEstadoFiscal = new string(' ', 16);
            string szRetornoComando = new string(' ', 4);
            string szMsgErro = new string(' ', 100);
            BRPrinterEpson.EPSON_Obter_Estado_ImpressoraEX(ref szEstadoImpressora, ref szEstadoFiscal, ref szRetornoComando, ref szMsgErro);
            return string.Format("Estado Impressora: {0}\nEstado Fiscal: {1}\nRetorno Comando: {2}\nErro: {3}", szEstadoImpressora, szEstadoFiscal, szRetornoComando, szMsgErro);
        }

        /// <summary>
        /// Realiza uma sangria.
        /// </summary>
        /// <param name="value">Valor a ser retirado</param>
        public static int Sangria(string value)
        {
            decimal sangValue = RalnoRa.Utils.StringUtils.StringToDecimal(value);
            return BRPrinterEpson.EPSON_NaoFiscal_Sangria(FormatPrice(sangValue), 2);
        }

        /// <summary>
        /// Realiza um fundo de troco.
        /// </summary>
        /// <param name="value">Valor a ser acrescentado</param>
        public static int Suprimento(string value)
        {
            decimal supValue = RalnoRa.Utils.StringUtils.StringToDecimal(value);
            return BRPrinterEpson.EPSON_NaoFiscal_Fundo_Troco(FormatPrice(supValue), 2);
        }

        /// <summary>
        /// Gera o arquivo da Nota Fiscal Paulista Epson.
        /// </summary>
        public static int NotaFiscalPaulista(DateTime dateInitial, DateTime dateFinal)
        {
            // Despite the names, dtFinal holds the start date and dtInitial the end date, so the
            // start date is passed first.
            string dtFinal = FormatDate(dateInitial);
            string dtInitial = FormatDate(dateFinal);
            string pszArquivoSaida = RalnoRa.Utils.Constant.PathECF + "NFPaulista_EPSON";
            return BRPrinterEpson.EPSON_Obter_Dados_MF_MFD(dtFinal, dtInitial, 0, 0, (int)EPSONMode.SINTEGRA, 0, pszArquivoSaida);
        }

        /// <summary>
        /// Gera o arquivo do Cupom Mania Epson.
        /// </summary>
        public static int CupomMania(DateTime dateInitial, DateTime dateFinal)
        {
            // The names are swapped here too; the start date is still passed first.
            string dtFinal = FormatDate(dateInitial);
            string dtInitial = FormatDate(dateFinal);
            string pszArquivoSaida = RalnoRa.Utils.Constant.PathECF + "CupomMania_EPSON";
            return BRPrinterEpson.EPSON_Obter_Dados_MF_MFD(dtFinal, dtInitial, 0, 0, (int)EPSONMode.CUPOM_MANIA, 0, pszArquivoSaida);
        }

        /// <summary>
        /// Abre a gaveta de dinheiro.
        /// </summary>
        public static int AbrirGaveta()
        {
            // The port is opened without checking the result, and it is left open after the drawer
            // command.
            AbrirPortaSerial();
            return BRPrinterEpson.EPSON_Impressora_Abrir_Gaveta();
        }

        /// <summary>
        /// Obtém o Nome, CNPJ e Cidade do cliente.
        /// </summary>
        public static string ObterDadosCliente()
        {
            string customerCNPJ = string.Empty;
            string customerName = string.Empty;
            string customerCity = string.Empty;
            string pszDadosUsuario = new string(' ', 50);
            AbrirPortaSerial();
            int iRetorno = BRPrinterEpson.EPSON_Obter_Dados_Usuario(ref pszDadosUsuario);
            if (!string.IsNullOrEmpty(pszDadosUsuario) && iRetorno == 0)
            {
                // The user data is split on single spaces, and fields 0, 3 and 6 are used. Runs of
                // padding produce empty fields, so the indexes depend on exact spacing, and a
                // short reply throws IndexOutOfRange.
                string[] dadosCliente = pszDadosUsuario.Split(' ');
                customerCNPJ = dadosCliente[0];
                customerName = dadosCliente[3];
                customerCity = dadosCliente[6];
            }
            Console.WriteLine(customerCNPJ);
            Console.WriteLine(customerName);
            Console.WriteLine(customerCity);
            // Only the CNPJ is returned; the name and city are only written to the console.
            return customerCNPJ;
        }

        /// <summary>
        /// Verifica se já foi executada a redução Z do dia.
        /// </summary>
        public static bool VerificaReducaoZ(Boolean showMsg)
        {
            AbrirPortaSerial();
            // The buffer must be 67 characters, because the flags below are read from its last
            // three positions.
            string pszDados = new string(' ', 67);
            EPSON_Obter_Dados_Jornada(ref pszDados);

            if (!string.IsNullOrEmpty(pszDados))
            {
                // The three status characters are read from the end of the padded buffer, so this
                // relies on the DLL filling all 67 characters; a shorter reply would shift which
                // flag is read as open, pending Z or Z count.
                string estado = pszDados.Substring(pszDados.Length - 3, 1);
                string reducaoZ = pszDados.Substring(pszDados.Length - 2, 1);
                string numReducaoZ = pszDados.Substring(pszDados.Length - 1, 1);
                if (estado == "1")
                {
                    // With the fiscal day open and the second flag '0', no Z reduction is pending
                    // and sales may continue.
                    if (reducaoZ == "0")
                    {
                        return true;
                    }
                    if (showMsg)
                    {
                        MessageDG.ShowInfo(ItemsSelectionWT.GetInstance().mainWindow, "Redução Z", "Redução Z pendente." + "\n" + "Acesse o Menu Fiscal e execute a Redução Z.");
                    }

                    return false;
                }
                else if (numReducaoZ == "0")
                {
                    if (showMsg)
                    {
                        MessageDG.ShowInfo(ItemsSelectionWT.GetInstance().mainWindow, "Redução Z", "A Redução Z já foi executada." + "\n" + "É necessário aguardar novo dia fiscal para gerar cupons fiscais.");
                    }
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Insere a forma de pagamento para a impressora fiscal
        /// </summary>
        /// <param name="strPayment">Descrição da forma de pagamento</param>
        public static int InserirFormaPagamento(string strPayment)
        {
            // false registers the payment form as not linked. The printer assigns the number,
            // unlike the variant that takes it explicitly.
            return EPSON_Config_Forma_PagamentoEX(false, strPayment);
        }

        /// <summary>
        /// Obtém os contadores de documentos fiscais e não fiscais.
        /// </summary>
        public static string ObterContadores()
        {
            AbrirPortaSerial();
            string nrCupoms = "";
            string pszDados = new string(' ', 84);
            EPSON_Obter_Contadores(ref pszDados);
            if (!string.IsNullOrEmpty(pszDados))
            {
                // The document counter used here is the six characters at offset 72 of the
                // 84-character reply.
                nrCupoms = pszDados.Substring(72, 6);
            }
            return nrCupoms;
        }

        /// <summary>
        /// Obtém o subtotal da venda, atualizando valores.
        /// </summary>
        public static decimal ObterSubtotal()
        {
            AbrirPortaSerial();
            decimal subTotal = 0;
            string pszSubTotal = new string(' ', 12);
            EPSON_Fiscal_Obter_SubTotal(ref pszSubTotal);
            if (!string.IsNullOrEmpty(pszSubTotal))
            {
                // The printer returns the subtotal as an integer count of cents, for example
                // "1250". The last two digits are split off and re-joined with a '.', giving
                // 12.50. A value with fewer than two digits makes Substring throw.
                decimal sub = Convert.ToDecimal(pszSubTotal);
                string strSub = sub.ToString();
                string str = strSub.Substring(0, strSub.Length - 2);
                string centavos = strSub.Substring(strSub.Length - 2, 2);
                // The joined string is parsed with the invariant culture, so '.' is always read
                // as the decimal mark.
                subTotal = Convert.ToDecimal(str + "." + centavos, CultureInfo.InvariantCulture);
            }
            return subTotal;
        }

        /// <summary>
        /// Obtém a tabela de meios de pagamentos da impressora fiscal.
        /// </summary>
        public static List<PaymentTypeBE> GetPaymentMethods(Gtk.Dialog menuFiscalDg)
        {
            List<PaymentTypeBE> paymentsPrinter = new List<PaymentTypeBE>();
            try
            {
                PaymentTypeBE paymentType;
                string pszTabelaPagamentos = new string(' ', 880);
                string strCut = string.Empty;
                EPSON_Serial_Abrir_PortaEX();
                int commandReturn = EPSON_Obter_Tabela_Pagamentos(ref pszTabelaPagamentos);
                // An empty table after the call switches the system to manual payment entry. This
                // is checked apart from the return code, so the flag is set even when the command
                // itself reported success.
                if (string.IsNullOrEmpty(pszTabelaPagamentos))
                {
                    GlobalVars.GlobalGetManualPaymentBR = true;
                    if (menuFiscalDg != null)
                    {
                        MessageDG.ShowInfo(menuFiscalDg, "Impressora Fiscal", "Erro de acentos, modo manual ativado. Os Modos de Pagamentos devem ser cadastrados manualmente nas configurações.");
                    }
                }
                if (commandReturn == 0 && !string.IsNullOrEmpty(pszTabelaPagamentos))
                {
                    // The port is closed only on the success path; on failure or an empty table it
                    // stays open.
                    EPSON_Serial_Fechar_Porta();

                    // The payment table is read in 44-character records. The i + 44 < Length test
                    // skips any record that ends exactly at the end of the buffer, so the last
                    // full record of an 880-character buffer (offset 836) is never parsed.
                    for (int i = 0; i < pszTabelaPagamentos.Length; i = i + 44)
                    {
                        if (i + 44 < pszTabelaPagamentos.Length)
                        {
                            string teste = pszTabelaPagamentos.Substring(i, 44);
                            if (!string.IsNullOrEmpty(teste) && teste.Length > 0)
                            {
                                // The last character of each record is dropped and '#' is used as
                                // the separator, so a description containing '#' would split into
                                // extra entries.
                                strCut = strCut + teste.Substring(0, teste.Length - 1) + "#";
                            }
                        }
                    }
                    string[] values = strCut.Split('#');
                    foreach (string str in values)
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            paymentType = new PaymentTypeBE();
                            // Each record starts with a two-digit payment number followed by a
                            // 15-character description. A non-numeric prefix throws, and the catch
                            // then returns null for the whole table.
                            paymentType.Id = Convert.ToInt32(str.Substring(0, 2));
                            paymentType.Description = str.Substring(2, 15).Trim();
                            paymentType.RequiresExchange = false;
                            // Blank descriptions mark unused slots in the printer table and are
                            // not returned.
                            if (!string.IsNullOrEmpty(paymentType.Description))
                            {
                                paymentsPrinter.Add(paymentType);
                            }
                        }
                    }
                }
                return paymentsPrinter;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Obtém a tabela de descrição de alíquotas.
        /// </summary>
        public static List<XConfigTaxesBE> GetTaxes()
        {
            List<XConfigTaxesBE> taxesPrinter = new List<XConfigTaxesBE>();
            try
            {
                XConfigTaxesBE taxe;
                int count = 1;
                string pszTabelaAliquotas = new string(' ', 553);
                string strCut = string.Empty;
                EPSON_Serial_Abrir_PortaEX();
                if (EPSON_Obter_Tabela_Aliquotas(ref pszTabelaAliquotas) == 0)
                {
                    EPSON_Serial_Fechar_Porta();

                    // The tax table is read in 23-character records. As with payments, a record
                    // ending exactly at the buffer end is skipped; with 553 characters, offsets 0
                    // to 529 are read.
                    for (int i = 0; i < pszTabelaAliquotas.Length; i = i + 23)
                    {
                        if (i + 23 < pszTabelaAliquotas.Length)
                        {
                            string teste = pszTabelaAliquotas.Substring(i, 23);
                            strCut = strCut + teste + "#";
                        }
                    }
                    string[] values = strCut.Split('#');
                    foreach (string str in values)
                    {
                        if (!string.IsNullOrEmpty(str))
                        {
                            taxe = new XConfigTaxesBE();
                            // Ids are numbered 1, 2, 3... in table order, counting only non-blank
                            // codes, so an id is a position in this list, not a printer slot
                            // number.
                            taxe.Id = count;
                            // A record holds a two-character tax code and then a four-digit rate,
                            // for example "T1" and "1800" for 18.00 percent.
                            taxe.Description = str.Substring(0, 2).Trim();
                            taxe.Tax = String.IsNullOrEmpty(str.Substring(2, 4).Trim()) ? 0.0M : FormatTax(str.Substring(2, 4).Trim());
                            taxe.DocumentDescription = "";
                            if (!string.IsNullOrEmpty(taxe.Description))
                            {
                                taxesPrinter.Add(taxe);
                                count++;
                            }
                        }
                    }
                    if (taxesPrinter.Count > 0)
                    {
                        // The final parsed entry is always discarded, whatever it contains.
                        taxesPrinter.RemoveAt(taxesPrinter.Count - 1);
                    }
                    return taxesPrinter;
                }
                // Null here means the printer command failed, while an empty list means it
                // succeeded with no codes; callers can tell the two apart.
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns 0, 1 or 2 from the day-journey flags, and opens and closes the port itself.
        /// </summary>
        public static int VerifyReductionZ()
        {
            int result = 0;
            string pszDados = new string(' ', 70);
            EPSON_Serial_Abrir_PortaEX();
            EPSON_Obter_Dados_Jornada(ref pszDados);
            if (!String.IsNullOrEmpty(pszDados))
            {
                // Fixed offsets 65 and 66 assume the 70-character buffer layout. The result is 1
                // when the first flag is '1', 2 when that flag is not set and the next is '0', and
                // 0 otherwise, including on an empty reply.
                if (pszDados[65] == '1')
                {
                    result = 1;
                }
                else if (pszDados[66] == '0')
                {
                    result = 2;
                }
            }
            EPSON_Serial_Fechar_Porta();
            return result;
        }

        /// <summary>
        /// Executa a rezução Z.
        /// </summary>
        public static void ExecuteReductionZ()
        {
            // A missing or empty fiscal printer list means there is nothing to reduce.
            if (GlobalVars.GlobalListPrintersFCONTA == null)
            {
                return;
            }

            if (GlobalVars.GlobalListPrintersFCONTA.Count == 0)
            {
                return;
            }

            // The question is shown only when all configuration conditions hold. Because of
            // short-circuit evaluation, the dialog never appears otherwise.
            if (GlobalVars.GlobalIsBrazil && GlobalVars.GlobalFiscalPrinterBR && (GlobalVars.GlobalXConfigPrinterBrBE.ReductionZonClosingDay == 1) &&
                (MessageDG.ShowQuestionYesNo(null, "Redução Z", "A Redução Z fechará o dia fiscal e somente poderão ser emitidas faturas no próximo dia. Tem certeza que deseja executar a Redução Z ?") == MessageDG.MessageResponse.Yes))
            {
                // Any printer name other than "EPSONFB" is sent down the other driver's path.
                if (BRPrinter.VerifyFiscalPrinterName(GlobalVars.GlobalListPrintersFCONTA) == "EPSONFB")
                {
                    BRPrinterEpson.EPSON_Serial_Abrir_PortaEX();
                    BRPrinterEpson.EPSON_RelatorioFiscal_RZEX((int)EPSONHourSummer.NOT_APPLY);
                    BRPrinterEpson.EPSON_Serial_Fechar_Porta();
                }
                else
                {
                    BRPrinterBematech.AbrirPortaSerial();
                    BRPrinterBematech.ReducaoZ();
                    BRPrinterBematech.FecharPortaSerial();
                }
            }
        }

        /// <summary>
        /// Formata a quantidade para ser gravada na ECF.
        /// Se 2.000 retorna 2000.
        /// </summary>
        public static string FormatQuantity(decimal quantity)
        {
            // The culture's currency decimal separator is removed, so 2.000 becomes "2000". If the
            // number format and currency separators differ in the current culture, the mark stays
            // in the string.
            string replaceNumber = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
            return quantity.ToString("0.000").Replace(replaceNumber, "");
        }

        /// <summary>
        /// Formata o preço para ser gravada na ECF.
        /// Se 12.50 retorna 1250.
        /// </summary>
        public static string FormatPrice(decimal price)
        {
            string replaceNumber = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
            // 12.50 becomes "1250". Negative values keep their '-' sign, and large values keep any
            // digits without grouping, because the format "0.00" has no group separator.
            return price.ToString("0.00").Replace(replaceNumber, "");
        }

        /// <summary>
        /// Formata o tax para ser gravado na ECF.
        /// Se 18.00 retorna 1800.
        /// </summary>
        public static string FormatTax(decimal tax)
        {
            string replaceNumber = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator;
            // 18.00 becomes "1800", in the same way as FormatPrice.
            return tax.ToString("0.00").Replace(replaceNumber, "");
        }

        /// <summary>
        /// Remove os caracteres não suportados pela impressora
        /// </summary>
        public static string FormatDescription(string description)
        {
            return StringUtils.GetClearString(description);
        }

        /// <summary>
        /// Formata de ECF para decimal
        /// Se 1800 retorna 18.00
        /// </summary>
        public static decimal FormatTax(string tax)
        {
            if (!String.IsNullOrEmpty(tax))
            {
                // A four-digit code is read as two integer digits and two decimals, so "1800"
                // gives 18 + 0 * 0.01 = 18.00 and "0750" gives 7.50.
                if (tax.Length == 4)
                {
                    decimal preInteger = RalnoRa.Utils.StringUtils.StringToDecimal(tax.Substring(0, 2));
                    decimal decimals = RalnoRa.Utils.StringUtils.StringToDecimal(tax.Substring(2, 2));
                    return preInteger + (decimals * 0.01M);
                }
                else if (tax.Length >= 2)
                {
                    // Codes of length 2 or 3 use only the first two digits, so "075" gives 75.
                    return RalnoRa.Utils.StringUtils.StringToDecimal(tax.Substring(0, 2)); ;
                }

                // A one-character code gives 0.
                return 0.0M;
            }
            return 0.0M;
        }

        /// <summary>
        /// Transforma data para o formato correto da Epson
        /// </summary>
        public static string FormatDate(DateTime date)
        {
            string day;
            if (date.Day.ToString().Length <= 1)
            {
                day = "0" + date.Day.ToString();
            }
            else
            {
                day = date.Day.ToString();
            }

            string month;
            if (date.Month.ToString().Length > 1)
            {
                month = date.Month.ToString();
            }
            else
            {
                month = "0" + date.Month.ToString();
            }

            string year = date.Year.ToString();

            // The date is written as ddMMyyyy, for example 5 March 2024 becomes "05032024". A year
            // below 1000 would give fewer than eight characters.
            return day + month + year;
        }

        /// <summary>
        /// Splits the reply into lines of cut characters each. The final segment is dropped when it
        /// ends at or before the end of the text, so for a 10-character string with cut 5 only the
        /// first line is returned. Null data throws on Trim.
        /// </summary>
        public static string FormatReturnReports(string data, int cut)
        {
            string stringCut = "";
            if (string.IsNullOrEmpty(data.Trim()))
            {
                stringCut = "Nenhuma mensagem de retorno";
            }
            else
            {
                for (int i = 0; i < data.Length; i = i + cut)
                {
                    if (i + cut < data.Length)
                    {
                        string teste = data.Substring(i, cut);
                        stringCut = stringCut + teste + "\n";
                    }
                }
            }
            return stringCut;
        }

        /// <summary>
        /// Builds readable printer and fiscal status text from the status query. The bit-by-bit
        /// decoding runs only when that query returns 0.
        /// </summary>
        public static BRPrinterEpsonBE GetReturnDll(int functionReturn, string functionName)
        {
            BRPrinterEpsonBE returnDll = new BRPrinterEpsonBE();
            try
            {
                string szEstadoImpressora = new string(' ', 16);
                string szEstadoFiscal = new string(' ', 16);
                string szRetornoComando = new string(' ', 4);
                string szMsgErro = new string(' ', 100);
                // The caller's return code is overwritten by this status query, so the branches
                // below reflect the status query, not the command being described.
                functionReturn = BRPrinterEpson.EPSON_Obter_Estado_ImpressoraEX(ref szEstadoImpressora, ref szEstadoFiscal, ref szRetornoComando, ref szMsgErro);
                Console.WriteLine(szEstadoImpressora);
                Console.WriteLine(szEstadoFiscal);
                Console.WriteLine(szRetornoComando);
                Console.WriteLine(szMsgErro);
                returnDll.CommandName = functionName;
                returnDll.ErrorMessage = szMsgErro;
                if (functionReturn != 0)
                {
                    if (!string.IsNullOrEmpty(szRetornoComando))
                    {
                        returnDll.CommandReturn += GetReturnMessage(szRetornoComando);
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(szRetornoComando))
                    {
                        returnDll.CommandReturn += GetReturnMessage(szRetornoComando);
                    }
                    // The text is appended without a separator, so the first flag runs into
                    // "sucesso".
                    returnDll.PrinterState = "Comando enviado com sucesso";
                    // Each position of the 16-character printer status is a flag. Positions 4, 12
                    // and 13 are not read, and positions 5 and 6 form a two-character station
                    // code.
                    if (szEstadoImpressora.Substring(0, 1) == "1")
                    {
                        returnDll.PrinterState += "Impressora Offline - ";
                    }
                    else
                    {
                        returnDll.PrinterState += "Impressora Online - ";
                    }
                    if (szEstadoImpressora.Substring(1, 1) == "1")
                    {
                        returnDll.PrinterState += "Erro de impressão - ";
                    }
                    if (szEstadoImpressora.Substring(2, 1) == "1")
                    {
                        returnDll.PrinterState += "Tampa superior aberta - ";
                    }
                    if (szEstadoImpressora.Substring(3, 1) == "1")
                    {
                        returnDll.PrinterState += "Gaveta = 1 - ";
                    }
                    else
                    {
                        returnDll.PrinterState += "Gaveta = 0 - ";
                    }
                    if (szEstadoImpressora.Substring(5, 2) == "00")
                    {
                        returnDll.PrinterState += "Estação recibo - ";
                    }
                    else if (szEstadoImpressora.Substring(5, 2) == "01")
                    {
                        returnDll.PrinterState += "Estação cheque - ";
                    }
                    else if (szEstadoImpressora.Substring(5, 2) == "10")
                    {
                        returnDll.PrinterState += "Estação Autenticação - ";
                    }
                    else if (szEstadoImpressora.Substring(5, 2) == "11")
                    {
                        returnDll.PrinterState += "Leitura do MICR - ";
                    }
                    if (szEstadoImpressora.Substring(7, 1) == "1")
                    {
                        returnDll.PrinterState += "Aguardando retirada do papel - ";
                    }
                    if (szEstadoImpressora.Substring(8, 1) == "1")
                    {
                        returnDll.PrinterState += "Aguardando inserção do papel - ";
                    }
                    if (szEstadoImpressora.Substring(9, 1) == "1")
                    {
                        returnDll.PrinterState += "Sensor inferior da estação de cheque Acionado - ";
                    }
                    if (szEstadoImpressora.Substring(10, 1) == "1")
                    {
                        returnDll.PrinterState += "Sensor superior da estação do cheque Acionado - ";
                    }
                    if (szEstadoImpressora.Substring(11, 1) == "1")
                    {
                        returnDll.PrinterState += "Sensor de autenticação Acionado - ";
                    }
                    if (szEstadoImpressora.Substring(14, 1) == "1")
                    {
                        returnDll.PrinterState += "Sem papel - ";
                    }
                    if (szEstadoImpressora.Substring(15, 1) == "1")
                    {
                        returnDll.PrinterState += "Pouco papel - ";
                    }

                    returnDll.FiscalState = "";
                    // The first two characters give the fiscal mode, position 3 technical
                    // intervention, positions 4 and 5 fiscal memory state, position 8 the sales
                    // period, and positions 12 to 15 the open document type. Unlisted codes add
                    // nothing.
                    if (szEstadoFiscal.Substring(0, 2) == "00")
                    {
                        returnDll.FiscalState += "Modo bloqueado - ";
                    }
                    else if (szEstadoFiscal.Substring(0, 2) == "10")
                    {
                        returnDll.FiscalState += "Modo manufatura (Não-Fiscalizado) - ";
                    }
                    else if (szEstadoFiscal.Substring(0, 2) == "11")
                    {
                        returnDll.FiscalState += "Modo Fiscalizado - ";
                    }
                    if (szEstadoFiscal.Substring(3, 1) == "1")
                    {
                        returnDll.FiscalState += "Modo de Intervenção Técnica - ";
                    }
                    else
                    {
                        returnDll.FiscalState += "Modo de operação normal - ";
                    }
                    if (szEstadoFiscal.Substring(4, 2) == "00")
                    {
                        returnDll.FiscalState += "Memória Fiscal em operação normal - ";
                    }
                    else if (szEstadoFiscal.Substring(4, 2) == "01")
                    {
                        returnDll.FiscalState += "Memória Fiscal em esgotamento - ";
                    }
                    else if (szEstadoFiscal.Substring(4, 2) == "10")
                    {
                        returnDll.FiscalState += "Memória Fiscal cheia - ";
                    }
                    // This check stands alone rather than being part of the chain above, but its
                    // value cannot match the earlier cases, so the result is the same.
                    if (szEstadoFiscal.Substring(4, 2) == "11")
                    {
                        returnDll.FiscalState += "Erro de leitura/escrita da Memória Fiscal - ";
                    }
                    if (szEstadoFiscal.Substring(8, 1) == "1")
                    {
                        returnDll.FiscalState += "Período de vendas aberto - ";
                    }
                    else
                    {
                        returnDll.FiscalState += "Período de vendas fechado - ";
                    }
                    if (szEstadoFiscal.Substring(12, 4) == "0000")
                    {
                        returnDll.FiscalState += "Documento fechado - ";
                    }
                    else if (szEstadoFiscal.Substring(12, 4) == "0001")
                    {
                        returnDll.FiscalState += "Cupom Fiscal aberto - ";
                    }
                    else if (szEstadoFiscal.Substring(12, 4) == "0010")
                    {
                        returnDll.FiscalState += "Comprovante de Crédito ou Débito - ";
                    }
                    else if (szEstadoFiscal.Substring(12, 4) == "0011")
                    {
                        returnDll.FiscalState += "Estorno de Comprovante de Crédito ou Débito - ";
                    }
                    else if (szEstadoFiscal.Substring(12, 4) == "0100")
                    {
                        returnDll.FiscalState += "Relatório Gerencial - ";
                    }
                    else if (szEstadoFiscal.Substring(12, 4) == "1000")
                    {
                        returnDll.FiscalState += "Comprovante Não-Fiscal - ";
                    }
                    else if (szEstadoFiscal.Substring(12, 4) == "1001")
                    {
                        returnDll.FiscalState += "Cheque ou autenticação - ";
                    }
                }
                return returnDll;
            }
            catch (Exception ex)
            {
                // On any exception the partly filled object is returned after logging.
                Log.Write(ex);
                return returnDll;
            }
        }

        /// <summary>
        /// Obtém a messagem de retorno da DLL
        /// </summary>
        /// <param name="msgId">Identificação da mensagem</param>
        public static string GetReturnMessage(string msgId)
        {
            // Keys are the four-character hexadecimal codes in uppercase, as loaded below. An
            // unknown code gives an empty string.
            if (MainWindow.BRPrinterEpsonMessageReturn.ContainsKey(msgId))
            {
                return MainWindow.BRPrinterEpsonMessageReturn[msgId];
            }
            return "";
        }

        /// <summary>
        /// Carrega a tabela de retorno da Impressora Epson
        /// </summary>
        public static Dictionary<string, string> LoadMessageReturnDictionay()
        {
            // Built once as the lookup for GetReturnMessage. Codes are four uppercase hexadecimal
            // digits grouped by leading byte, for example "0A" for sale operations and "0E" for
            // non-fiscal ones.
            return new Dictionary<string, string>() { { "0000", "Resultado sem erro" },
                { "0001", "Erro interno" }, { "0002", "Erro de iniciação do equipamento" }, { "0003", "Erro de processo interno" },
                { "0101", "Comando inválido para o estado atual" }, { "0102", "Comando invalido para o documento atual" }, { "0106", "Comando aceito apenas fora de intervenção" }, { "0107", "Comando aceito apenas dentro de intervenção" }, { "0108", "Comando inválido durante processo de scan" }, { "0109", "Excesso de intervenções" },
                { "0201", "Comando com frame inválido" }, { "0202", "Comando inválido" }, { "0203", "Campos em excesso" }, { "0204", "Campos em falta" }, { "0205", "Campo não opcional" }, { "0206", "campo alfanumérico inválido" }, { "0207", "Campo alfabético invalido" }, { "0208", "Campo numérico invalido" }, { "0209", "Campo binário invalido" }, { "020A", "Campo imprimível invalido" }, { "020B", "Campo hexadecimal invalido" }, { "020C", "Campo data invalido" }, { "020D", "Campo hora invalida" }, { "020E", "Campo com atributos de impressão inválidos" }, { "020F", "Campo booleano invalido" }, { "0210", "Campo com tamanho invalido" }, { "0211", "Extensão de comando invalida" }, { "0212", "Código de barra não permitido" }, { "0213", "Atributo de impressão não permitido" }, { "0214", "Atributo de impressão inválidos" }, { "0215", "Código de barras incorretamente definido" }, { "0217", "Comando invalido para a porta selecionada" },
                { "0301", "Erro de Hardware" }, { "0302", "Impressora não está pronta" }, { "0303", "Erro de Impressão" }, { "0304", "Falta de papel" }, { "0305", "Pouco papel disponível" }, { "0306", "Erro em carga ou expulsão do papel" }, { "0307", "Característica não suportada pela impressora" }, { "0308", "Erro de display" }, { "0309", "Sequência de scan invalida" }, { "030A", "Número de área de recorte invalido" }, { "030B", "Scanner não preparado" }, { "030C", "Qualidade de logotipo não suportada pela impressora" }, { "030E", "Erro de leitura do microcódigo" },
                { "0401", "Número de série inválido" }, { "0402", "Requer dados de fiscalização já configurados" },
                { "0501", "Data hora não configurada" }, { "0502", "Data invalida" }, { "0503", "Data em intervalo invalido" }, { "0504", "Nome de caixa invalido" }, { "0505", "Numero de caixa invalido" }, { "0508", "Dados de cabeçalho ou rodapé inválidos" }, { "0509", "Excesso de fiscalização" }, { "050C", "Número máximo de meios de pagamento já definidos" }, { "050D", "Meio de pagamento já definido" }, { "050E", "Meio de pagamento inválido" },
                { "050F", "Descrição do meio de pagamento invalido" }, { "0510", "Valor máximo de desconto invalido" }, { "0513", "Logotipo do usuário invalido" }, { "0514", "Sequência de logotipo invalido" }, { "0515", "Configuração de display invalida" }, { "0516", "Dados do MIRC invalidos" }, { "0517", "Campo de endereço invalido" }, { "0518", "Nome da loja não definido" }, { "0519", "Dados fiscais não definidos" }, { "051A", "Número seqüencial do ECF invalido" }, { "051B", "Simbologia do GT inválida, devem ser todos diferentes" }, { "051C", "Número de CNPJ inválido" }, { "051D", "Senha de fiscalização invalida" }, { "051E", "Último documento deve ser uma redução Z" }, { "051F", "Símbolo da moeda igual ao atualmente cadastrado" }, { "0520", "Identificação da alíquota não cadastrada" }, { "0521", "Alíquota não cadastrada" },
                { "0601", "Memória de fita detalhe esgotada" }, { "0605", "Memória de serie invalido para a memória de fita detalhe" }, { "0606", "Memória de fita detalhe não iniciada" }, { "0607", "Memória de fita detalhe não pode estar iniciada" }, { "0608", "Número de série da memória de fita detalhe não confere" }, { "0609", "Erro interno da memória de fita detalhe" },
                { "0701", "Valor inválido para o numero do registro" }, { "0702", "Valor inválido para o número do item" }, { "0703", "Intervalo invalido para a leitura da MFD" }, { "0704", "Número de usuário invalido para MFD" },
                { "0801", "Comando invalido com jornada fiscal fechada" }, { "0802", "Comando invalido com jornada fiscal aberta" }, { "0803", "Memória fiscal esgotada" }, { "0804", "Jornada fiscal deve ser fechada" }, { "0805", "Não há meios de pagamento definidos" }, { "0806", "Não há meios de pagamento utilizados na jornada fiscal" }, { "0807", "Jornada fiscal sem movimento de vendas" }, { "0808", "Intervalo de jornada fiscal invalido" }, { "0809", "Existem mais dados para serem lidos" }, { "080A", "Não existem mais dados para serem lidos" }, { "080B", "Não pode abrir jornada fiscal" }, { "080C", "Não pode fechar jornada fiscal" }, { "080D", "Limite máximo do período fiscal atingido" }, { "080E", "Limite máximo do período fiscal não atingido" }, { "080F", "Abertura da jornada fiscal não permitida" },
                { "0901", "Valor muito grande" }, { "0902", "Valor muito pequeno" }, { "0903", "Itens em excesso" }, { "0904", "Alíquotas em excesso" }, { "0905", "Desconto ou acréscimos em excesso" }, { "0906", "Meios de pagamento em excesso" }, { "0907", "Item não encontrado" }, { "0908", "Meio de pagamento não encontrado" }, { "0909", "Total nulo" }, { "090C", "Tipo de pagamento não definido" }, { "090F", "Alíquota não encontrada" }, { "0910", "Alíquota invalida" }, { "0911", "Excesso de meios de pagamento com CDC" }, { "0912", "Meio de pagamento com CDC já emitido" }, { "0913", "Meio de pagamento com CDC ainda não emitido" }, { "0914", "Leitura da memória fiscal – intervalo CRZ inválido" }, { "0915", "Leitura da memória fiscal – intervalo de data inválido" },
                { "0A01", "Operação não permitida após desconto / acréscimo" }, { "0A02", "Operação não permitida após registro de pagamentos" }, { "0A03", "Tipo de item invalido" }, { "0A04", "Linha de descrição em branco" }, { "0A05", "Quantidade muito pequena" }, { "0A06", "Quantidade muito grande" }, { "0A07", "Total do item com valor muito alto" }, { "0A08", "Operação não permitida antes do registro de pagamentos" }, { "0A09", "Registro de pagamento incompleto" }, { "0A0A", "Registro de pagamento finalizado" }, { "0A0B", "Valor pago invalido" }, { "0A0C", "Valor de desconto ou acréscimo não permitido" }, { "0A0E", "Valor não pode ser zero" }, { "0A0F", "Operação não permitida antes do registro de itens" }, { "0A11", "Cancelamento de desconto e acréscimo somente para item atual" }, { "0A12", "Não foi possível cancelar último cupom fiscal" }, { "0A13", "Último cupom fiscal não encontrado" }, { "0A14", "Último comprovante não fiscal não encontrado" }, { "0A15", "Cancelamento de CDC necessária" }, { "0A16", "Número de item em cupom fiscal invalido" }, { "0A17", "Operação somente permitida após subtotalização" }, { "0A18", "Operação somente permitida durante a venda de itens" }, { "0A19", "Operação não permitida em item com desconto ou acréscimo" }, { "0A1A", "Dígitos de quantidade inválidos" }, { "0A1B", "Dígitos de valor unitário inválido" }, { "0A1C", "Não há desconto ou acréscimo a cancelar" }, { "0A1D", "Não há item para cancelar" }, { "0A1E", "Desconto ou acréscimo somente no item atual" }, { "0A1F", "Desconto ou acréscimo já efetuado" }, { "0A20", "Desconto ou acréscimo nulo não permitido" }, { "0A21", "Valor unitário inválido" }, { "0A22", "Quantidade inválida" }, { "0A23", "Código de item invalido" }, { "0A24", "Descrição invalida" }, { "0A25", "Operação de desconto ou acréscimo não permitida" }, { "0A26", "Mensagem promocional já impressa" }, { "0A27", "Mensagem promocional não pode ser impressa" }, { "0A28", "Dados do consumidor já impresso" }, { "0A29", "Dados do consumidor somente no fim do documento" }, { "0A2A", "Dados do consumidor somente no inicio do documento" }, { "0A2B", "Comando inválido para o item" },
                { "0E01", "Número de linhas em documento excedido" }, { "0E02", "Número do relatório invalido" }, { "0E03", "Operação não permitida após registro de itens" }, { "0E04", "Registro de valor nulo não permitido" }, { "0E05", "Não há desconto a cancelar" }, { "0E06", "Não há acréscimo a cancelar" }, { "0E07", "Operação somente permitida após subtotalização" }, { "0E08", "Operação somente permitida durante registro de itens" }, { "0E09", "Operação não fiscal inválida" }, { "0E0A", "Último comprovante não fiscal não encontrado" }, { "0E0B", "Meio de pagamento não encontrado" }, { "0E0C", "Não foi possível imprimir nova via" }, { "0E0D", "Não foi possível realizar reimpressão" }, { "0E0E", "Não foi possível imprimir nova parcela" }, { "0E0F", "Não há mais parcelas a imprimir" }, { "0E10", "Registro de item não fiscal invalido" }, { "0E11", "Desconto ou acréscimo já efetuado" }, { "0E12", "Valor de desconto ou acréscimo inválido" }, { "0E13", "Não foi possível cancelar o item" }, { "0E14", "Itens em excesso" }, { "0E15", "Operação no fiscal não cadastrada" }, { "0E16", "Excesso de relatórios operações não fiscais cadatradas" }, { "0E17", "Relatório não encontrado" }, { "0E18", "Comando não permitido" }, { "0E19", "Comando não permitido em operações não fiscais para movimento de monetário" }, { "0E1A", "Comando permitido apenas em operações não fiscais para movimento de monetário" }, { "0E1B", "Número de parcelas invalido para a emissão de CCD" }, { "0E1C", "Operação não fiscal já cadastrada" }, { "0E1D", "Relatório gerencial já cadastrado" }, { "0E1E", "Relatório gerencial inválido" },
                { "3001", "Configuração de cheque não registrada" }, { "3002", "Configuração de cheque não encontrada" }, { "3003", "Valor do cheque já impresso" }, { "3004", "Nominal não cheque já impresso" }, { "3005", "Linhas adicionais do cheque já impresso" }, { "3006", "Autenticação já impressa" }, { "3007", "Número máximo de autenticações já impresso" },
                { "FFFF", "Erro desconhecido" } };
        }
    }
}
