using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// On MariaDB, fields the POS and back office save come back as saved: a user's fractional
    /// maximum discount (user form, UserProvider), the sub-signature hash of the configuration
    /// (XConfigProvider) and a discount series read by its id (SeriesDiscountProvider.Get).
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class MariaDbFieldsTests
    {
        [Fact]
        public void MariaDbKeepsTheSavedFields()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;

            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                var failures = new List<string>();

                var users = new UserProvider(db.Context);
                UserBE user = users.Get(1);
                user.MaxDiscount = 1.5m;
                users.Save(user, false);
                decimal maxDiscount = users.Get(1).MaxDiscount;
                if (maxDiscount != 1.5m)
                    failures.Add("UserBE.MaxDiscount=" + maxDiscount);

                var configs = new XConfigProvider(db.Context);
                XConfigBE config = configs.Get(1);
                config.SignatureHashSubPT = "AbCd1234";
                configs.Save(config, false);
                string hash = configs.Get(1).SignatureHashSubPT;
                if (hash != "AbCd1234")
                    failures.Add("XConfigBE.SignatureHashSubPT=" + hash);

                var series = new SeriesDiscountProvider(db.Context);
                series.Save(new SeriesDiscountBE { Id = 7, Name = "Cards", StartSerie = 100, EndSerie = 199, MinConsumption = 2.5m, MaxConsumption = 50m, Price = 5, Observation = "", EntryPrice = 1.25m, Active = true }, true);
                try
                {
                    SeriesDiscountBE serie = series.Get(7);
                    if (serie == null || serie.Price != 5 || serie.StartSerie != 100 || serie.EndSerie != 199 || serie.MinConsumption != 2.5m || serie.EntryPrice != 1.25m)
                        failures.Add("SeriesDiscountProvider.Get(7) read back wrong");
                }
                catch (Exception ex)
                {
                    failures.Add("SeriesDiscountProvider.Get: " + ex.Message);
                }

                Assert.True(failures.Count == 0, string.Join("; ", failures));
            }
        }
    }
}
