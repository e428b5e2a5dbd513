// Stand-in for DanfeSharp (not served): reads an NF-e XML (NFe or nfeProc) into a view model and writes its DANFE
// (access key, issuer, recipient, items, totals) with the served iTextSharp.LGPLv2.Core.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DanfeSharp.Modelo;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace DanfeSharp.Modelo
{
    public class DanfeItemViewModel
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string Unidade { get; set; }
        public decimal Quantidade { get; set; }
        public decimal ValorUnitario { get; set; }
        public decimal ValorTotal { get; set; }
    }

    public class DanfeViewModel
    {
        public string ChaveAcesso { get; set; }
        public int NfNumero { get; set; }
        public int NfSerie { get; set; }
        public DateTime? DataHoraEmissao { get; set; }
        public string NaturezaOperacao { get; set; }
        public string EmitenteNome { get; set; }
        public string EmitenteCnpjCpf { get; set; }
        public string EmitenteEndereco { get; set; }
        public string DestinatarioNome { get; set; }
        public string DestinatarioCnpjCpf { get; set; }
        public string ProtocoloAutorizacao { get; set; }
        public decimal ValorTotalProdutos { get; set; }
        public decimal ValorTotalNota { get; set; }
        public List<DanfeItemViewModel> Produtos { get; set; } = new List<DanfeItemViewModel>();
    }

    public static class DanfeViewModelCreator
    {
        public static DanfeViewModel CriarDeArquivoXml(string path)
        {
            using (var stream = File.OpenRead(path))
                return CriarDeArquivoXml(stream);
        }

        /// <summary>Reads the NF-e (its infNFe and, in an nfeProc, the protocol) by element names.</summary>
        public static DanfeViewModel CriarDeArquivoXml(Stream stream)
        {
            XDocument xml = XDocument.Load(stream);
            XElement inf = Find(xml.Root, "infNFe") ?? throw new InvalidDataException("infNFe not found");
            XElement ide = Find(inf, "ide"), emit = Find(inf, "emit"), dest = Find(inf, "dest"), total = Find(inf, "ICMSTot"), address = Find(emit, "enderEmit");
            var model = new DanfeViewModel
            {
                ChaveAcesso = ((string)inf.Attribute("Id") ?? string.Empty).Replace("NFe", string.Empty),
                NfNumero = (int?)Find(ide, "nNF") ?? 0,
                NfSerie = (int?)Find(ide, "serie") ?? 0,
                DataHoraEmissao = DateTime.TryParse((string)Find(ide, "dhEmi") ?? (string)Find(ide, "dEmi"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime issued) ? issued : (DateTime?)null,
                NaturezaOperacao = (string)Find(ide, "natOp"),
                EmitenteNome = (string)Find(emit, "xNome"),
                EmitenteCnpjCpf = (string)Find(emit, "CNPJ") ?? (string)Find(emit, "CPF"),
                EmitenteEndereco = address == null ? null : string.Join(", ", new[] { "xLgr", "nro", "xBairro", "xMun", "UF" }.Select(n => (string)Find(address, n)).Where(v => !string.IsNullOrEmpty(v))),
                DestinatarioNome = (string)Find(dest, "xNome"),
                DestinatarioCnpjCpf = (string)Find(dest, "CNPJ") ?? (string)Find(dest, "CPF"),
                ProtocoloAutorizacao = (string)Find(xml.Root, "nProt"),
                ValorTotalProdutos = Decimal(Find(total, "vProd")),
                ValorTotalNota = Decimal(Find(total, "vNF"))
            };
            foreach (XElement prod in inf.Elements().Where(e => e.Name.LocalName == "det").Select(d => Find(d, "prod")).Where(p => p != null))
            {
                model.Produtos.Add(new DanfeItemViewModel
                {
                    Codigo = (string)Find(prod, "cProd"),
                    Descricao = (string)Find(prod, "xProd"),
                    Unidade = (string)Find(prod, "uCom"),
                    Quantidade = Decimal(Find(prod, "qCom")),
                    ValorUnitario = Decimal(Find(prod, "vUnCom")),
                    ValorTotal = Decimal(Find(prod, "vProd"))
                });
            }
            return model;
        }

        private static XElement Find(XElement parent, string name)
        {
            return parent?.DescendantsAndSelf().FirstOrDefault(e => e.Name.LocalName == name);
        }

        private static decimal Decimal(XElement element)
        {
            return element == null ? 0 : decimal.Parse(element.Value, NumberStyles.Number, CultureInfo.InvariantCulture);
        }
    }
}

namespace DanfeSharp
{
    /// <summary>The DANFE of an NF-e: Gerar lays it out, Salvar writes the PDF.</summary>
    public class Danfe : IDisposable
    {
        private readonly DanfeViewModel _model;
        private byte[] _pdf;

        public Danfe(DanfeViewModel model)
        {
            _model = model;
        }

        public void Gerar()
        {
            var culture = new CultureInfo("pt-BR");
            var document = new Document(PageSize.A4, 28, 28, 28, 28);
            using (var stream = new MemoryStream())
            {
                PdfWriter.GetInstance(document, stream);
                document.Open();
                Font title = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 14), bold = FontFactory.GetFont(FontFactory.HELVETICA_BOLD, 8), text = FontFactory.GetFont(FontFactory.HELVETICA, 8);
                document.Add(new Paragraph("DANFE - Documento Auxiliar da Nota Fiscal Eletrônica", title));
                document.Add(new Paragraph($"Nº {_model.NfNumero:000000000}  Série {_model.NfSerie:000}  Emissão {_model.DataHoraEmissao?.ToString("dd/MM/yyyy HH:mm", culture)}", bold));
                document.Add(new Paragraph("Chave de acesso: " + _model.ChaveAcesso, text));
                if (!string.IsNullOrEmpty(_model.ProtocoloAutorizacao))
                    document.Add(new Paragraph("Protocolo de autorização: " + _model.ProtocoloAutorizacao, text));
                document.Add(new Paragraph("Natureza da operação: " + _model.NaturezaOperacao, text));
                document.Add(new Paragraph($"Emitente: {_model.EmitenteNome}  CNPJ/CPF {_model.EmitenteCnpjCpf}", bold));
                document.Add(new Paragraph(_model.EmitenteEndereco ?? string.Empty, text));
                document.Add(new Paragraph($"Destinatário: {_model.DestinatarioNome}  CNPJ/CPF {_model.DestinatarioCnpjCpf}", bold));
                var table = new PdfPTable(new float[] { 12, 40, 8, 12, 14, 14 }) { WidthPercentage = 100, SpacingBefore = 8 };
                foreach (string header in new[] { "Código", "Descrição", "Un.", "Quant.", "Valor unit.", "Valor total" })
                    table.AddCell(new Phrase(header, bold));
                foreach (DanfeItemViewModel item in _model.Produtos)
                {
                    table.AddCell(new Phrase(item.Codigo, text));
                    table.AddCell(new Phrase(item.Descricao, text));
                    table.AddCell(new Phrase(item.Unidade, text));
                    table.AddCell(new Phrase(item.Quantidade.ToString("N4", culture), text));
                    table.AddCell(new Phrase(item.ValorUnitario.ToString("N2", culture), text));
                    table.AddCell(new Phrase(item.ValorTotal.ToString("N2", culture), text));
                }
                document.Add(table);
                document.Add(new Paragraph($"Valor total dos produtos: {_model.ValorTotalProdutos.ToString("N2", culture)}", text));
                document.Add(new Paragraph($"Valor total da nota: {_model.ValorTotalNota.ToString("N2", culture)}", bold));
                document.Close();
                _pdf = stream.ToArray();
            }
        }

        public void Salvar(string path)
        {
            if (_pdf == null)
                Gerar();
            File.WriteAllBytes(path, _pdf);
        }

        public void Dispose()
        {
            _pdf = null;
        }
    }
}
