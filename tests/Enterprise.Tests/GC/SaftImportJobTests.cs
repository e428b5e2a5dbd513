using System.Collections.Generic;
using System.IO;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The SAF-T data import (the back office's import wizard's work): a small SAF-T (PT) file is
    /// read and its customer and product stored; a second run skips the existing codes and a run
    /// with the update rule rewrites them from the file.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SaftImportJobTests
    {
        private const string File1 =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<AuditFile xmlns=\"urn:OECD:StandardAuditFile-Tax:PT_1.04_01\">" +
            "<Header><AuditFileVersion>1.04_01</AuditFileVersion><TaxRegistrationNumber>599999993</TaxRegistrationNumber><CompanyName>Loja Exemplo</CompanyName></Header>" +
            "<MasterFiles>" +
            "<Customer><CustomerID>SAFT1</CustomerID><AccountID>Desconhecido</AccountID><CustomerTaxID>501964843</CustomerTaxID><CompanyName>Cliente do SAFT</CompanyName>" +
            "<BillingAddress><AddressDetail>Rua Direita 10</AddressDetail><City>Porto</City><PostalCode>4000-001</PostalCode><Country>PT</Country></BillingAddress></Customer>" +
            "<Product><ProductType>P</ProductType><ProductCode>SAFTP1</ProductCode><ProductDescription>Artigo do SAFT</ProductDescription><ProductNumberCode>SAFTP1</ProductNumberCode></Product>" +
            "</MasterFiles>" +
            "<SourceDocuments><SalesInvoices><Invoice><InvoiceNo>FT A/1</InvoiceNo><InvoiceType>FT</InvoiceType><CustomerID>SAFT1</CustomerID>" +
            "<Line><ProductCode>SAFTP1</ProductCode><Quantity>2</Quantity><UnitPrice>1.5</UnitPrice></Line></Invoice></SalesInvoices></SourceDocuments>" +
            "</AuditFile>";

        [Fact]
        public void ACustomerAndAProductOfASaftFileAreStoredAndExistingCodesFollowTheRule()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, File1);
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    AuditFile saft = AuditFile.Load(path);
                    Assert.Equal("Loja Exemplo", saft.Header.CompanyName);
                    Assert.Equal("FT", saft.SourceDocuments.SalesInvoices.Invoice[0].InvoiceType);
                    Assert.Equal(2m, saft.SourceDocuments.SalesInvoices.Invoice[0].Line[0].Quantity);

                    var log = new List<string>();
                    var importer = new SaftDataImporter((operation, status, key, message) => log.Add(status + " " + key + " " + message));
                    Assert.Equal(1, importer.ImportCustomers(saft, SaftImportExisting.Skip, null));
                    Assert.Equal(1, importer.ImportItems(saft, SaftImportExisting.Skip, null));

                    Entity customer = new EntityProvider().Get("SAFT1");
                    Assert.Equal("Cliente do SAFT", customer.Name);
                    Assert.Equal("501964843", customer.Vat);
                    Assert.Equal("Porto", customer.City);
                    Assert.True(customer.IsCustomer);
                    Assert.Equal("Artigo do SAFT", new ItemProvider().Get("SAFTP1").Description);

                    saft.MasterFiles.Customer[0].CompanyName = "Cliente renomeado";
                    Assert.Equal(0, importer.ImportCustomers(saft, SaftImportExisting.Skip, null));
                    Assert.Equal("Cliente do SAFT", new EntityProvider().Get("SAFT1").Name);
                    Assert.Contains("Skipped SAFT1 Cliente renomeado", log);

                    Assert.Equal(1, importer.ImportCustomers(saft, SaftImportExisting.Update, null));
                    Assert.Equal("Cliente renomeado", new EntityProvider().Get("SAFT1").Name);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
