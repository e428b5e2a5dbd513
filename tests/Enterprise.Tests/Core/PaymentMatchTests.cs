using System.Collections.Generic;
using RalnoRa.Entities.Brazil.IFood;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The new payment match of the iFood screen (036 IFoodConfigNewPaymentUI): the choices offered
    /// for a type and method, and the platform keys a choice is stored under (the ones iFood orders
    /// are matched by), refused when that combination is already matched.
    /// </summary>
    public class PaymentMatchTests
    {
        [Fact]
        public void NewIFoodMatchOffersTheTypesMethodsAndKeepsThePlatformKeys()
        {
            var config = new IFoodPaymentMatchConfig(new List<IFoodPaymentMatch>
            {
                new IFoodPaymentMatch { PaymentId = 1, IFoodPaymentType = "OFFLINE", IFoodPaymentMethod = "CASH", IFoodPaymentBrand = null }
            });
            string offline = IFoodPaymentMatchTranslation.GetTypes()["OFFLINE"];
            string online = IFoodPaymentMatchTranslation.GetTypes()["ONLINE"];

            string[] methods = config.GetMethods(offline, out int firstMethod);
            Assert.Equal(IFoodPaymentMatchTranslation.Any, methods[0]);
            Assert.Contains("Dinheiro", methods);
            Assert.Equal(1, firstMethod);
            Assert.Equal(new[] { IFoodPaymentMatchTranslation.Na }, config.GetBrands(offline, "Dinheiro", out int firstBrand));
            Assert.Equal(-1, firstBrand);
            Assert.Contains("Visa", config.GetBrands(online, "Cartão de Crédito", out _));

            Assert.True(config.ExistMatch(offline, "Dinheiro", IFoodPaymentMatchTranslation.Na, out _, out _, out _));
            Assert.False(config.ExistMatch(online, "Cartão de Crédito", "Visa", out string type, out string method, out string brand));
            Assert.Equal(new[] { "ONLINE", "CREDIT", "VISA" }, new[] { type, method, brand });
            Assert.False(config.ExistMatch(online, IFoodPaymentMatchTranslation.Any, null, out _, out string anyMethod, out string noBrand));
            Assert.Equal(string.Empty, anyMethod);
            Assert.Null(noBrand);
            Assert.True(config.ExistMatch("Unknown", "Dinheiro", "Visa", out _, out _, out _));
        }
    }
}
