using System;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// A customer saved and read back as the POS's customer screen (036 CustomerUI) fills it: the
    /// delivery address details, the municipal code, the e-invoice and document type choices, the
    /// public entity broker, the Qero subscription and the reason to be forgotten survive a save,
    /// a change and a reload (single read and full list), on SQLite and on MariaDB.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class CustomerDataTests
    {
        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySql)]
        public void CustomerKeepsThePosFields(int type)
        {
            if (type == DatabaseType.MySql && !SalesDatabase.MySqlConfigured())
                return;

            using (var db = new SalesDatabase(type))
            {
                var customers = new EntityProvider(db.Context);
                var customer = new Entity
                {
                    KeyId = "C2",
                    Name = "Maria",
                    Vat = "501964843",
                    Address = "Rua A",
                    AddressLine2 = "2nd floor",
                    PortNumber = "12B",
                    Neighborhood = "Centro",
                    Complement = "Back door",
                    Reference = "Near the church",
                    DeliveryRegionId = 3,
                    MunicipalCode = 3550308,
                    ElectronicInvoice = true,
                    DocumentType = 0,
                    FEAPBroker = 2,
                    IdentificationIssuerCountry = "BR",
                    IdentificationNumberInd = 9,
                    QeroSubscriber = true,
                    QeroSubscriptionDate = new DateTime(2026, 3, 1, 10, 0, 0),
                    CreationDate = DateTime.Today
                };
                Assert.True(customers.Save(customer, true));

                Entity stored = customers.Get("C2");
                Assert.Equal(new[] { "2nd floor", "12B", "Centro", "Back door", "Near the church", "BR" },
                    new[] { stored.AddressLine2, stored.PortNumber, stored.Neighborhood, stored.Complement, stored.Reference, stored.IdentificationIssuerCountry });
                Assert.Equal(new[] { 3, 3550308, 0, 2, 9 }, new[] { stored.DeliveryRegionId, stored.MunicipalCode, stored.DocumentType, stored.FEAPBroker, stored.IdentificationNumberInd });
                Assert.True(stored.ElectronicInvoice);
                Assert.True(stored.QeroSubscriber);
                Assert.Equal(new DateTime(2026, 3, 1, 10, 0, 0), stored.QeroSubscriptionDate);

                stored.ElectronicInvoice = false;
                stored.DocumentType = -1;
                stored.Neighborhood = "Sé";
                stored.ForgetfulnessReason = "Asked at the counter";
                Assert.True(customers.Save(stored, false));

                Entity listed = customers.GetAll().Single(x => x.KeyId == "C2");
                Assert.False(listed.ElectronicInvoice);
                Assert.Equal(-1, listed.DocumentType);
                Assert.Equal("Sé", listed.Neighborhood);
                Assert.Equal("Asked at the counter", listed.ForgetfulnessReason);

                // A customer saved without these fields gets the defaults (no e-invoice, document
                // type not chosen).
                Assert.True(customers.Save(new Entity { KeyId = "C3", Name = "Plain" }, true));
                Entity plain = customers.Get("C3");
                Assert.False(plain.ElectronicInvoice);
                Assert.Equal(-1, plain.DocumentType);
                Assert.Equal(string.Empty, plain.Neighborhood);
            }
        }
    }
}
