using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// Customers' personal data as the POS's customer screens treat it (036 CustomerUI,
    /// CustomerChooserUI, GDPRConfigUI): fields masked by level for a user who lacks the level, a
    /// customer's data shown and forgotten, its consent asked, answered and kept.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PersonalDataTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();
        private readonly List<UserGroupBE> _groups = GlobalVars.GlobalListEmployeeGroup;

        public void Dispose()
        {
            GlobalVars.GlobalListEmployeeGroup = _groups;
            SensitiveData entitySettings = SensitiveDataManager.GetData(typeof(Entity));
            foreach (string prop in entitySettings.SensitiveProps.Keys.ToList())
                entitySettings.SetSensitiveData(prop, 0);
            _db.Dispose();
        }

        /// <summary>A user of a group that sees the given levels (a "SensitiveData_Show_N" key).</summary>
        private static UserBE UserSeeing(int levelsMask)
        {
            var group = new UserGroupBE { Id = 77 };
            if (levelsMask != 0)
                group.Permissions.Add("SensitiveData_Show_" + levelsMask, new UserActionConfigBE());
            GlobalVars.GlobalListEmployeeGroup = new List<UserGroupBE> { group };
            var user = new UserBE { Id = 77, GroupId = 77 };
            user.ReloadPermissions();
            return user;
        }

        /// <summary>
        /// Vat at level 1 and Phone1 at level 2 (saved and read back): a user who sees level 2
        /// only has Vat masked; an administrator nothing; a customer whose type keeps level 2 only
        /// shows its Vat.
        /// </summary>
        [Fact]
        public void FieldsAreMaskedByTheLevelsTheUserSees()
        {
            SensitiveData settings = SensitiveDataManager.GetData(typeof(Entity));
            Assert.NotNull(settings);
            settings.SetSensitiveData("Vat", 1);
            settings.SetSensitiveData("Phone1", 2);
            settings.Save();
            SensitiveDataManager.Load(true);
            Assert.Equal(2, SensitiveDataManager.GetData(typeof(Entity)).GetSensitiveLevel("Phone1"));

            UserBE previous = SystemSettings.CurrentUser;
            try
            {
                SystemSettings.CurrentUser = UserSeeing(SensitiveData.LevelBit(2));
                Assert.Equal(4, SensitiveDataManager.CurrentUserSensitiveDataLevel);
                Assert.NotEqual(SensitiveData.MaxUserSensitiveLevel, SensitiveDataManager.CurrentUserSensitiveDataLevel);
                Assert.True(SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Vat"));
                Assert.False(SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Phone1"));
                Assert.False(SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Name"));

                var customer = new EntityProvider(_db.Context).Get("C1");
                customer.Types = new Dictionary<int, EntityTypes> { { 1, new EntityTypes { Id = 1, SensitiveLevel = SensitiveData.LevelBit(2) } } };
                Assert.False(SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Vat", customer, true));

                SystemSettings.CurrentUser = UserSeeing(0);
                Assert.True(SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Phone1"));

                SystemSettings.CurrentUser = new UserBE { IsAdmin = true };
                Assert.Equal(SensitiveData.MaxUserSensitiveLevel, SensitiveDataManager.CurrentUserSensitiveDataLevel);
                Assert.False(SensitiveDataManager.IsPropertySensitiveData(typeof(Entity), "Vat"));
            }
            finally
            {
                SystemSettings.CurrentUser = previous;
            }
        }

        /// <summary>
        /// The customer's kept data lists its personal fields; forgetting it empties the fields
        /// marked with a level and marks it forgotten.
        /// </summary>
        [Fact]
        public void CustomersDataIsShownAndForgotten()
        {
            SensitiveData settings = SensitiveDataManager.GetData(typeof(Entity));
            settings.SetSensitiveData("Vat", 1);
            Entity customer = new EntityProvider(_db.Context).Get("C1");

            PersonalDataFile file = SensitiveDataManager.GetSensitiveDataToShow(customer);
            Assert.Equal("Customer", file.Title);
            Assert.Contains(file.Fields, x => x.Value == "123456789");
            Assert.Contains("123456789", file.ToString());

            SensitiveDataManager.ClearSensitiveDataToForget(customer);
            Assert.Equal(string.Empty, customer.Vat);
            Assert.Equal("Customer", customer.Name);
            Assert.Equal(EntityConsentmentState.Forgetness, customer.EntityConsentmentStatus);
        }

        /// <summary>
        /// A scanned consent, as the customer screen registers it: the month's batch is made once,
        /// the answer stored, the consent kept and put back on the loaded customers; syncing the
        /// answers agrees the customer, and a later answer to nothing refuses.
        /// </summary>
        [Fact]
        public void ConsentIsAnsweredKeptAndSynced()
        {
            GlobalVars.GDPR.Questions = new Dictionary<int, string> { { 1, "Marketing" }, { 2, "Profiling" } };
            string batch = SensitiveDataManager.CreateNewConsentmentBatchId(GlobalVars.GDPR.Questions, "");
            Assert.False(string.IsNullOrEmpty(batch));
            Assert.Equal(batch, SensitiveDataManager.CreateNewConsentmentBatchId(GlobalVars.GDPR.Questions, ""));
            Assert.Equal(2, new GDPREntityConsentmentBatchProvider(_db.Context).Get(batch).Questions.Count);

            Entity customer = GlobalVars.GlobalListEntity.Single(x => x.KeyId == "C1");
            IPersonalDataHolder person = customer;
            Assert.True(new GDPREntityConsentmentResponseProvider(_db.Context).Save(new GDPREntityConsentmentResponse
            {
                BatchId = batch,
                EntityId = person.EntityId,
                ResponseDate = DateTime.Now.AddMinutes(-5),
                Type = GDPRConsentPaths.ManualScanned,
                Answers = 3
            }));
            customer.EntityConsentmentStatus = EntityConsentmentState.Approved;
            Assert.True(SensitiveDataManager.UpdateEntityConsentmentStatus(customer));
            Assert.Equal(EntityConsentmentState.Agreed, SensitiveDataManager.GetEntityConsentmentStatus(person.EntityId));

            customer.EntityConsentmentStatus = EntityConsentmentState.Undefined;
            SensitiveDataManager.LoadConsentmentStatuses();
            Assert.Equal(EntityConsentmentState.Agreed, customer.EntityConsentmentStatus);

            Assert.True(new GDPREntityConsentmentResponseProvider(_db.Context).Save(new GDPREntityConsentmentResponse
            {
                BatchId = batch, EntityId = person.EntityId, ResponseDate = DateTime.Now, Type = GDPRConsentPaths.SMS, Answers = 0
            }));
            Assert.True(SensitiveDataManager.SyncEntityResponse());
            Assert.Equal(EntityConsentmentState.Refused, customer.EntityConsentmentStatus);
            Assert.Equal(2, customer.Responses.Count);
            Assert.Equal(EntityConsentmentState.Refused, SensitiveDataManager.GetEntityConsentmentStatus(person.EntityId));

            var row = new PersonalDataHolder(customer) { Signed = true };
            Assert.Same(customer, row.ToIPersonalDataHolder());
            Assert.Equal("123456789", row.ContactVat);
            Assert.False(SensitiveDataManager.SendConsentmentEmails(new List<IPersonalDataHolder> { customer }));
        }
    }
}
