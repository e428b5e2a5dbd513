/*
 * Links point-of-sale customers and sales documents to a remote loyalty service through a lazily
 * built QeroManager. A phone-number lookup or a sign-up form picks or creates the customer. The
 * subscriber's balance is kept in _qeroSubscriberBalance, which ProcessPoints turns into a money
 * discount. HoldMovement stores the campaign discounts returned for a pending sale in _campaigns,
 * SetDiscountsToAdvancedDiscountSettings turns them into per-line discounts, and
 * CancelHoldMovement releases them. InsertMovement records the finished sale, and RefundDocument
 * reports returns and voids on a background task. The two fields are shared by all these methods,
 * so a hold must exist before its discounts are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Framework;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;

namespace RalnoRa.Loyalty_Processor
{
    /// <summary>
    /// Holds at most one loaded balance and one held set of campaign discounts at a time, so
    /// loading or holding for another customer or sale replaces the previous one.
    /// </summary>
    public class QeroProcessor : ILoyaltyProcessor
    {
        #region Public Properties

        /// <summary>
        /// Balance from the last successful lookup. It is null when a lookup threw or after
        /// ResetBalanceAndCampaigns. HasBalance, GetAvailablePoints and ProcessPoints read only
        /// this cached value and never query the service.
        /// </summary>
        private QeroSubscriberBalance _qeroSubscriberBalance { get; set; }

        /// <summary>
        /// Campaign discounts returned by the last successful HoldMovement. CancelHoldMovement,
        /// InsertMovement and ResetBalanceAndCampaigns set it back to null.
        /// </summary>
        private QeroCampaignDiscounts _campaigns { get; set; }

        public bool Active { get; set; }

        public string Name => "Qero";

        public bool IntegrateLocalPoints { get; set; }

        /// <summary>
        /// Money value of one point. ConvertQeroPointsToAmount multiplies by it, and
        /// SaveQeroPointsDiscountDocument divides by it. A zero value makes that division throw,
        /// and InsertMovement's catch then absorbs the error.
        /// </summary>
        public decimal PointsToAmountRatio { get; set; }

        public bool UsePointsAsPaymentType { get; set; }
        /// <summary>
        /// Set to true once HoldMovement gets a result, false when the hold throws, and false again
        /// when CancelHoldMovement's service call returns.
        /// </summary>
        public bool IsHoldSuccessful { get; set; }

        #endregion

        #region Manager

        /// <summary>
        /// The manager is built on the first access to Value, and that same instance serves every
        /// later call from this processor.
        /// </summary>
        private Lazy<QeroManager> _manager { get; } = new Lazy<QeroManager>(() =>
        {
            return new QeroManager();
        });

        #endregion
        #region Action property from the Clientes.cs to set the entity
        /// <summary>
        /// Callback that receives the picked or newly saved local customer together with the
        /// database context. When it is null, the ?. skips the call.
        /// </summary>
        public Action<Entity, DbUniversal> CustomerSetter { get; set; }
        #endregion
        /// <summary>
        /// Asks for a phone number; the validator rejects numbers that
        /// QeroManager.ValidatePhoneNumber throws on. If exactly one in-memory customer's mobile
        /// ends with it, that customer is chosen. Otherwise the given customer, or a new one, is
        /// marked as a subscriber and its balance is fetched. When the fetch fails, the marks are
        /// undone and the user may retry. Returns the typed number, or the passed-in number when
        /// the dialog is cancelled or left empty.
        /// </summary>
        public string GetCustomerIdentifier(DbUniversal dbContext, ref Entity customer, ref string customerIdentifier, string number = "")
        {
            var phoneNumber = number;

            var dataRequestItems = new Dictionary<string, DataRequestItem>() {
                {
                    "QeroPhoneNumber", new RequestItem<string>(Language.Translate(40980), phoneNumber)
                    {
                        CaptionPosition = LabelPosition.Left
                    }
                }
            };

            // Any exception from the manager's check is shown with its message, and the validator
            // returns false so RequestData treats the entry as invalid.
            var checkPhoneNumberDefinition = new RequestItemValidator(items =>
            {
                try
                {
                    _manager.Value.ValidatePhoneNumber(dataRequestItems["QeroPhoneNumber"].Value.ToString());
                }
                catch (Exception ex)
                {
                    MessageDispatcher.Show(ex.Message, Language.Translate(40981));
                    return false;
                }

                return true;
            });

            // All three conditions must hold: the dialog was confirmed, a value exists, and it is
            // not empty.
            if (MessageDispatcher.RequestData("Qero", dataRequestItems["QeroPhoneNumber"], checkPhoneNumberDefinition) &&
                dataRequestItems["QeroPhoneNumber"].Value != null &&
                !string.IsNullOrEmpty(dataRequestItems["QeroPhoneNumber"].Value.ToString()))
            {
                phoneNumber = dataRequestItems["QeroPhoneNumber"].Value.ToString();

                // Matching is by suffix, and only the entered number is trimmed. Entering 5678
                // matches a stored 1235678, so short entries can match several customers.
                var posibleCustomers = GlobalVars.GlobalListEntity.FindAll(x =>
                    !string.IsNullOrEmpty(x.MobilePhone1) &&
                    x.MobilePhone1.EndsWith(phoneNumber.Trim()));

                // Zero matches or several matches both fall through to the remote lookup below.
                if (posibleCustomers?.Count == 1)
                {
#region added here to set the entity to the current customer
                    // The setter runs before the ref parameter is updated, so it receives the
                    // matched entity while customer still holds the caller's previous value.
                    CustomerSetter?.Invoke(posibleCustomers[0], dbContext);
#endregion
                    customer = posibleCustomers[0];
                }
                else
                {
                    if (customer == null)
                    {
                        customer = new Entity();
                    }

                    customer.QeroSubscriber = true;
                    customer.MobilePhone1 = phoneNumber;
                    customerIdentifier = phoneNumber;

                    // GetQeroSubscriberBalance runs synchronously while the waiting dialog is
                    // shown. Afterwards the token is cancelled if still active and then disposed;
                    // the same pattern follows every waiting dialog in this class.
                    var cancellationToken = MessageDispatcher.ShowWaitingDialog("A ligar ao Qero...", true);
                    GetQeroSubscriberBalance(customer);

                    if (cancellationToken != null)
                    {
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            cancellationToken.Cancel();
                        }

                        cancellationToken.Dispose();
                        cancellationToken = null;
                    }

                    // A null balance means the lookup threw. The subscriber flag, the phone and
                    // the identifier are cleared so the caller doesn't get a half-linked customer.
                    if (_qeroSubscriberBalance == null)
                    {
                        customer.QeroSubscriber = false;
                        customer.MobilePhone1 = "";
                        customerIdentifier = "";

                        if (MessageDispatcher.Show(
                            Language.Translate(40983),
                            Language.Translate(40984),
                            MessageButton.YesNo,
                            MessageImage.Question,
                            MessageResult.Yes) == MessageResult.Yes)
                        {
                            // The retry form is pre-filled with the same number. The recursive
                            // call's return value is dropped, so its outcome reaches the caller
                            // only through the ref customer and customerIdentifier.
                            GetCustomerIdentifier(dbContext, ref customer, ref customerIdentifier, phoneNumber);
                        }
                    }
                }
            }

            return phoneNumber;
        }

        /// <summary>
        /// Shows a sign-up form, pre-filled from currentEntity when one is given. On confirmation
        /// it registers a remote subscriber unless a balance already exists for the phone, then
        /// either saves a local customer into actualEntity or only sets customerIdentifier. It
        /// returns the phone as entered, the pre-filled phone when the dialog is cancelled, or the
        /// result of the retry after a registration error.
        /// </summary>
        public string CreateSubscriptionCustomer(DbUniversal dbContext, ref Entity actualEntity, ref string customerIdentifier, Entity currentEntity = null, bool createOnXD = true)
        {
            var tempEntity = new Entity();

            var name = "";
            var phone = "";
            var email = "";
            // DateTime.MinValue stays as the birthday when there is no currentEntity to copy from.
            var birthdayDate = DateTime.MinValue;
            var sex = new List<string>
            {
                "M",
                "F"
            };

            var sexType = "";
            var address = "";
            var postalCode = "";
            var state = "";
            var vat = "";

            var createXDCustomer = createOnXD;
            if (currentEntity != null)
            {
                name = currentEntity.Name;
                phone = currentEntity.MobilePhone1;
                email = currentEntity.ContactEmail;
                birthdayDate = currentEntity.DateOfBirth;

                // Gender true is shown as "F" and false as "M". The mapping back further down sets
                // Gender only for "F".
                if (currentEntity.Gender)
                {
                    sexType = "F";
                }
                else
                {
                    sexType = "M";
                }

                address = currentEntity.Address;
                postalCode = currentEntity.PostalCode;
                state = currentEntity.State;
                vat = currentEntity.Vat;
            }

            var dataRequestItems = new Dictionary<string, DataRequestItem>()
            {
                {
                    "QeroName", new RequestItem<string>(Language.Translate(40985), name)
                    {
                        CaptionPosition = LabelPosition.Left,
                        IsRequired = true
                    }
                },
                {
                    "QeroPhoneNumber", new RequestItem<string>(Language.Translate(40986), phone)
                    {
                        CaptionPosition = LabelPosition.Left,
                        IsRequired = true
                    }
                },
                {
                    "QeroEmail", new RequestItem<string>(Language.Translate(40987), email)
                    {
                        CaptionPosition = LabelPosition.Left
                    }
                },
                {
                    "QeroBirthdayDate", new RequestItem<DateTime>(Language.Translate(40988), birthdayDate)
                    {
                        CaptionPosition = LabelPosition.Left
                    }
                },
                {
                    "QeroSex", new RequestItemOptions<string>(Language.Translate(40989), sexType, sex, "", "")
                    {
                        CaptionPosition = LabelPosition.Left
                    }
                },
                {
                    "QeroAddress", new RequestItem<string>(Language.Translate(40990), address)
                    {
                        CaptionPosition = LabelPosition.Left
                    }
                },
                {
                    "QeroPostalCode", new RequestItem<string>(Language.Translate(40991), postalCode)
                    {
                        CaptionPosition = LabelPosition.Left
                    }
                },
                {
                    "QeroState", new RequestItem<string>(Language.Translate(40992), state)
                    {
                        CaptionPosition = LabelPosition.Left
                    }
                },
                {
                    "QeroVat", new RequestItem<string>(Language.Translate(40993), vat)
                    {
                        CaptionPosition = LabelPosition.Left
                    }
                },
                {
                    "CreateClienteXD", new RequestItem<bool>(Language.Translate(40994), createXDCustomer)
                    {
                        CaptionPosition = LabelPosition.Left
                    }
                }
            };

            // Runs on confirmation and checks in order: the phone is numeric, the service accepts
            // it, then the customer fields. If any check fails, a message is shown and false is
            // returned.
            var checkPhoneNumberDefinition = new RequestItemValidator(items =>
            {
                try
                {
                    // Surrounding spaces, "+" and "-" are removed before parsing, so "+12-34"
                    // passes as 1234. Letters, inner spaces, a null value or a number beyond the
                    // Int64 range all throw and land in the catch.
                    Convert.ToInt64(dataRequestItems["QeroPhoneNumber"].Value.ToString().Trim().Replace("+", "")
                        .Replace("-", ""));
                }
                catch
                {
                    MessageDispatcher.Show(Language.Translate(40995));

                    return false;
                }

                try
                {
                    _manager.Value.ValidatePhoneNumber(dataRequestItems["QeroPhoneNumber"].Value.ToString());
                }
                catch (Exception ex)
                {
                    MessageDispatcher.Show(ex.Message, Language.Translate(40996));
                    return false;
                }

                // The checkbox is read at validation time, so the required-field checks follow its
                // current state. They apply only when it is ticked and the CustomerFields setting
                // is on.
                createXDCustomer = (bool) dataRequestItems["CreateClienteXD"].Value;
                if (createXDCustomer && GlobalVars.GlobalXConfigBE.CustomerFields)
                {
                    if (string.IsNullOrEmpty(dataRequestItems["QeroAddress"].Value.ToString()))
                    {
                        MessageDispatcher.Show(Language.Translate(40997));
                        return false;
                    }

                    if (string.IsNullOrEmpty(dataRequestItems["QeroPostalCode"].Value.ToString()))
                    {
                        MessageDispatcher.Show(Language.Translate(40998));
                        return false;
                    }

                    if (string.IsNullOrEmpty(dataRequestItems["QeroState"].Value.ToString()))
                    {
                        MessageDispatcher.Show(Language.Translate(40999));
                        return false;
                    }

                    if (string.IsNullOrEmpty(dataRequestItems["QeroVat"].Value.ToString()))
                    {
                        MessageDispatcher.Show(Language.Translate(41000));
                        return false;
                    }

                    // tempEntity has not been filled at this point, so the VAT is checked against
                    // the Country a new Entity carries.
                    if (!FunctionValidation.ValidateVat(dataRequestItems["QeroVat"].Value.ToString(), tempEntity.Country))
                    {
                        MessageDispatcher.Show(Language.Translate(41001));
                        return false;
                    }
                }

                return true;
            });

            // The validator is placed in the second group's content, which is how RequestData
            // comes to run it alongside the fields.
            var items = new[]
            {
                new RequestItemGroup(Language.Translate(41002))
                {
                    Orientation = ItemGroupOrientation.Vertical,
                    AllowGroupActivation = false,
                    Content = new List<BaseRequestItem>()
                    {
                        dataRequestItems["QeroName"],
                        dataRequestItems["QeroPhoneNumber"],
                        dataRequestItems["QeroEmail"],
                        dataRequestItems["QeroBirthdayDate"],
                        dataRequestItems["QeroSex"],
                        dataRequestItems["QeroAddress"],
                        dataRequestItems["QeroPostalCode"],
                        dataRequestItems["QeroState"],
                        dataRequestItems["QeroVat"],
                    }
                },
                new RequestItemGroup(Language.Translate(41003))
                {
                    Orientation = ItemGroupOrientation.Vertical,
                    AllowGroupActivation = false,
                    Content = new List<BaseRequestItem>()
                    {
                        dataRequestItems["CreateClienteXD"],
                        checkPhoneNumberDefinition
                    }
                }
            };

            if (MessageDispatcher.RequestData("Qero", 450, 520, items))
            {
                var cancellationToken =
                    MessageDispatcher.ShowWaitingDialog(Language.Translate(41004), true);

                // The checkbox is read again because the user may change it after the last
                // validation run.
                createXDCustomer = (bool) dataRequestItems["CreateClienteXD"].Value;

                // Each value is copied only when it is non-empty, so a field cleared in the form
                // keeps the value it was pre-filled with.
                if (dataRequestItems["QeroName"].Value != null &&
                    !string.IsNullOrEmpty(dataRequestItems["QeroName"].Value.ToString()))
                {
                    name = dataRequestItems["QeroName"].Value.ToString();
                }

                if (dataRequestItems["QeroPhoneNumber"].Value != null &&
                    !string.IsNullOrEmpty(dataRequestItems["QeroPhoneNumber"].Value.ToString()))
                {
                    phone = dataRequestItems["QeroPhoneNumber"].Value.ToString();
                }

                if (dataRequestItems["QeroEmail"].Value != null &&
                    !string.IsNullOrEmpty(dataRequestItems["QeroEmail"].Value.ToString()))
                {
                    email = dataRequestItems["QeroEmail"].Value.ToString();
                }

                if (dataRequestItems["QeroBirthdayDate"].Value != null &&
                    !string.IsNullOrEmpty(dataRequestItems["QeroBirthdayDate"].Value.ToString()))
                {
                    // The date is round-tripped through its string form, so Convert.ToDateTime
                    // parses it with the current culture.
                    birthdayDate = Convert.ToDateTime(dataRequestItems["QeroBirthdayDate"].Value.ToString());
                }

                if (dataRequestItems["QeroSex"].Value != null &&
                    !string.IsNullOrEmpty(dataRequestItems["QeroSex"].Value.ToString()))
                {
                    sexType = dataRequestItems["QeroSex"].Value.ToString();
                }

                if (dataRequestItems["QeroAddress"].Value != null &&
                    !string.IsNullOrEmpty(dataRequestItems["QeroAddress"].Value.ToString()))
                {
                    address = dataRequestItems["QeroAddress"].Value.ToString();
                }

                if (dataRequestItems["QeroPostalCode"].Value != null &&
                    !string.IsNullOrEmpty(dataRequestItems["QeroPostalCode"].Value.ToString()))
                {
                    postalCode = dataRequestItems["QeroPostalCode"].Value.ToString();
                }

                if (dataRequestItems["QeroState"].Value != null &&
                    !string.IsNullOrEmpty(dataRequestItems["QeroState"].Value.ToString()))
                {
                    state = dataRequestItems["QeroState"].Value.ToString();
                }

                if (dataRequestItems["QeroVat"].Value != null &&
                    !string.IsNullOrEmpty(dataRequestItems["QeroVat"].Value.ToString()))
                {
                    vat = dataRequestItems["QeroVat"].Value.ToString();
                }

                tempEntity.Name = name;
                tempEntity.MobilePhone1 = phone;
                tempEntity.ContactEmail = email;
                tempEntity.DateOfBirth = birthdayDate;
                // For "M" or an empty choice, Gender keeps the default of a new Entity.
                if (sexType == "F")
                {
                    tempEntity.Gender = true;
                }

                tempEntity.Address = address;
                tempEntity.PostalCode = postalCode;
                tempEntity.State = state;
                // City receives the same value as State.
                tempEntity.City = state;
                tempEntity.Vat = vat;

                // This stays null when the phone already has a balance, which means no new
                // subscriber is created.
                QeroSubscriber qeroSubscriber = null;
                try
                {
                    var hasBalance = false;
                    // Any failure of the balance lookup is treated as "not yet subscribed", so
                    // creation is attempted. Only an error from CreateSubscriber reaches the outer
                    // catch.
                    try
                    {
                        hasBalance = _manager.Value.GetSubscriberBalance(tempEntity.MobilePhone1) != null;
                    }
                    catch
                    {
                    }

                    if (!hasBalance)
                    {
                        qeroSubscriber = _manager.Value.CreateSubscriber(tempEntity);
                    }
                }
                catch (Exception exception)
                {
                    if (cancellationToken != null)
                    {
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            cancellationToken.Cancel();
                        }

                        cancellationToken.Dispose();
                        cancellationToken = null;
                    }

                    MessageDispatcher.Show(exception.Message, Language.Translate(41005));

                    // On failure the form is shown again, pre-filled with what was entered, and
                    // runs recursively. Its result is returned.
                    return CreateSubscriptionCustomer(dbContext, ref actualEntity, ref customerIdentifier, tempEntity, createXDCustomer);
                }

                // Local save path. It applies the entity type returned by Get(0) when one exists,
                // assigns the next free customer id if none is set, and marks the customer as
                // subscribed.
                if (createXDCustomer)
                {
                    var entityTypesProvider = new EntityTypesProvider(dbContext);
                    var entityTypes = entityTypesProvider.Get(0);
                    var entityProvider = new EntityProvider(dbContext);

                    if (entityTypes != null)
                    {
                        tempEntity.SetDefinitionsEntityType(entityTypes);
                    }

                    if (string.IsNullOrEmpty(tempEntity.KeyId))
                    {
                        tempEntity.KeyId = entityProvider.GetNextFreeCustomerId();
                    }

                    tempEntity.QeroSubscriber = true;
                    // Backdating the date by one hour means documents created up to an hour before
                    // sign-up still pass RefundDocument's check that the subscription date is not
                    // after the document date.
                    tempEntity.QeroSubscriptionDate = DateTime.Now.AddHours(-1);

                    // Only a successful save triggers OnCreate, clears IsNew and adds the entity
                    // to memory. CustomerSetter and actualEntity are assigned whether or not the
                    // save succeeded.
                    if (entityProvider.Save(tempEntity, true))
                    {
                        DataOperationsManager.OnCreate(tempEntity);
                        tempEntity.IsNew = false;
                        GlobalVars.AddEntityToMemory(tempEntity);
                    }

#region added here to set the entity to the current customer
                    CustomerSetter?.Invoke(tempEntity , dbContext);
#endregion
                    actualEntity = tempEntity;
                }
                else
                {
                    // Without a local customer, actualEntity is left untouched. The identifier
                    // becomes the new subscriber's SecundaryId, or the typed phone when the
                    // subscriber already existed.
                    tempEntity.QeroSubscriber = true;
                    tempEntity.MobilePhone1 = qeroSubscriber?.SecundaryId ?? tempEntity.MobilePhone1;
                    customerIdentifier = tempEntity.MobilePhone1;
                }

                if (cancellationToken != null)
                {
                    if (!cancellationToken.IsCancellationRequested)
                    {
                        cancellationToken.Cancel();
                    }

                    cancellationToken.Dispose();
                    cancellationToken = null;
                }
            }

            return phone;
        }

        /// <summary>
        /// Stricter than IsSubscriber: the customer also needs a non-empty mobile phone, which is
        /// the key every service call uses.
        /// </summary>
        public bool ValidateSubscriber(Entity customer)
        {
            return (customer != null && !string.IsNullOrEmpty(customer.MobilePhone1) && customer.QeroSubscriber);
        }
        /// <summary>
        /// Releases any earlier hold first, so at most one hold is open. With an empty line list
        /// nothing is held and IsHoldSuccessful is not set here. Any exception, including one from
        /// a null customer, leaves _campaigns null and the flag false.
        /// </summary>
        public void HoldMovement(Entity customer, DocumentHeaderBE documentHeader, List<DocumentBodyBE> documentBodyList)
        {
            CancelHoldMovement();
            if (documentBodyList.Count > 0)
            {
                try
                {
                    _campaigns = _manager.Value.HoldMovement(customer.MobilePhone1, documentHeader, documentBodyList);
                    IsHoldSuccessful = true;

                }
                catch
                {
                    IsHoldSuccessful = false;
                }
            }
        }

        /// <summary>
        /// Returns true when nothing was held. Otherwise it returns the service's answer, or false
        /// if the call threw. _campaigns is cleared in every case, so a failed cancel is not
        /// retried.
        /// </summary>
        public bool CancelHoldMovement()
        {
            bool ret = _campaigns == null;

            if (_campaigns != null)
            {
                try
                {
                    ret = _manager.Value.CancelHoldMovement(_campaigns.SubscriberId, _campaigns.AmountGross);
                    IsHoldSuccessful = false;

                }
                catch
                {
                    ret = false;
                }

                _campaigns = null;
            }

            return ret;
        }

        /// <summary>
        /// Checks only the flag, unlike ValidateSubscriber, which also requires a phone.
        /// </summary>
        public bool IsSubscriber(Entity customer)
        {
            return customer != null && (customer.QeroSubscriber);
        }

        /// <summary>
        /// Returns the available points and stores the balance for later use. On any error it logs,
        /// clears the stored balance and returns 0. A real balance of 0 also returns 0, so
        /// HasBalance is what tells the two cases apart.
        /// </summary>
        public decimal GetSubscriberBalance(Entity customer)
        {
            decimal qeroAvailable = 0;
            try
            {
                _qeroSubscriberBalance = _manager.Value.GetSubscriberBalance(customer.MobilePhone1);
                customer.BalanceData ??= new EntityBalance();
                customer.BalanceData.LoyaltyPointsBalance = _qeroSubscriberBalance.Available;
                qeroAvailable = _qeroSubscriberBalance.Available;
            }
            catch (Exception exception)
            {
                Log.Write(new Exception("Unable to get Qero subscriber balance.", exception));

                _qeroSubscriberBalance = null;
            }

            return qeroAvailable;
        }

        /// <summary>
        /// Raw points rather than money. It returns 0 when no balance is loaded.
        /// </summary>
        public decimal GetAvailablePoints()
        {
            return _qeroSubscriberBalance?.Available ?? 0;
        }

        public bool HasBalance()
        {
            return _qeroSubscriberBalance != null;
        }

        public void ResetBalanceAndCampaigns()
        {
            _campaigns = null;
            _qeroSubscriberBalance = null;
        }

        /// <summary>
        /// The null-conditional chain yields null for a missing hold or list, and null &gt; 0 is
        /// false.
        /// </summary>
        public bool HasDiscounts()
        {
            return _campaigns?.Percentages?.Count > 0;
        }

        /// <summary>
        /// Requires a hold, because _campaigns is dereferenced without a check; HasDiscounts guards
        /// this. For each campaign product, every non-offer line with that item id (compared
        /// case-insensitively) gets its own line-level percentage setting. The amount is the
        /// percentage of the line total rounded to two places away from zero, using retail price
        /// for tax-included documents and net price otherwise. Example: 10% on 3 × 1.235 gives
        /// 3.705, which rounds to 3.71, so the amount is 0.371, left unrounded.
        /// </summary>
        public void SetDiscountsToAdvancedDiscountSettings(List<AdvancedDiscountSettings> settings, DocumentHeaderBE documentHeader, List<DocumentBodyBE> listDocumentTable)
        {
            List<AdvancedDiscountSettings> npDsList = new();
            AdvancedDiscountSettings npDS;

            foreach (QeroDiscountsPercentages qdp in _campaigns.Percentages)
            {
                List<DocumentBodyBE> npDBE = listDocumentTable.Where(x => x.ItemKeyId.Equals(qdp.ProductId, StringComparison.InvariantCultureIgnoreCase) && x.IsOffer == OfferMethod.None).ToList();

                if (npDBE != null && npDBE.Count > 0)
                {
                    foreach (DocumentBodyBE dbBE in npDBE)
                    {
                        npDS = new AdvancedDiscountSettings()
                        {
                            Id = Guid.NewGuid(),
                            Changes = AdvancedDiscountSettings.ChangeType.DiscountPercentage,
                            AffectedObjectId = dbBE.Guid,
                            AffectedObjectType = AdvancedDiscountSettings.AffectedType.Line,
                            OfferedItemKeyId = qdp.ProductId,
                            DiscountPercentage = Convert.ToDecimal(qdp.Percentage),
                        };

                        if (documentHeader.HasTaxIncludedPrices)
                        {
                            npDS.Amount = npDS.DiscountPercentage / 100 * Math.Round(dbBE.Quantity * dbBE.RetailPrice, 2, MidpointRounding.AwayFromZero);
                        }
                        else
                        {
                            npDS.Amount = npDS.DiscountPercentage / 100 * Math.Round(dbBE.Quantity * dbBE.NetPrice, 2, MidpointRounding.AwayFromZero);
                        }

                        npDsList.Add(npDS);
                    }
                }
            }

            if (settings == null)
            {
                settings = new List<AdvancedDiscountSettings>();
            }

            if (npDsList.Count > 0)
            {
                settings.AddRange(npDsList);
            }
        }

        /// <summary>
        /// Acts only when a positive balance is loaded. It shows the total, the spendable money
        /// amount and an input that starts at 0. On confirmation a non-negative entry is written to
        /// discountAmount, and a negative one leaves it unchanged. Cancelling returns Success
        /// false. With no balance it returns Success true and leaves discountAmount unchanged.
        /// </summary>
        public FunctionResponse ProcessPoints(decimal total, ref decimal discountAmount)
        {
            var functionResponse = new FunctionResponse(true);

            if (_qeroSubscriberBalance != null && _qeroSubscriberBalance.Available > 0)
            {
                // The dialog shows money, not points: only the allowed percentage of the balance
                // is converted at PointsToAmountRatio.
                var qeroAmount = ConvertQeroPointsToAmount(_qeroSubscriberBalance.Available, _qeroSubscriberBalance.MaxPointsUsePercentage);

                var qeroUsedAmount = 0.0M;
                var dataRequestItems = new Dictionary<string, DataRequestItem>()
                {
                    {
                        "QeroDiscountAmount", new RequestItem<decimal>("Descontar: ", qeroUsedAmount)
                        {
                            CaptionPosition = LabelPosition.Left
                        }
                    }
                };

                var items = new[]
                {
                    new RequestItemGroup("Descontar")
                    {
                        Orientation = ItemGroupOrientation.Vertical,
                        AllowGroupActivation = false,
                        Content = new List<BaseRequestItem>()
                        {
                            new RequestItem<decimal>("Total: ", total)
                            {
                                CaptionPosition = LabelPosition.Left,
                                IsReadOnly = true,
                                AllowEdit = false
                            },
                            new RequestItem<decimal>("Disponível: ", qeroAmount)
                            {
                                CaptionPosition = LabelPosition.Left,
                                IsReadOnly = true,
                                AllowEdit = false
                            },
                            dataRequestItems["QeroDiscountAmount"],
                        }
                    }
                };

                if (MessageDispatcher.RequestData("Qero", items))
                {
                    if (dataRequestItems["QeroDiscountAmount"].Value != null &&
                        !string.IsNullOrEmpty(dataRequestItems["QeroDiscountAmount"].Value.ToString()))
                    {
                        // A null or empty entry keeps qeroUsedAmount at 0, so confirming without
                        // typing sets the discount to 0.
                        qeroUsedAmount = Convert.ToDecimal(dataRequestItems["QeroDiscountAmount"].Value);
                    }

                    if (qeroUsedAmount >= 0)
                    {
                        discountAmount = qeroUsedAmount;
                    }
                }
                else
                {
                    functionResponse.Success = false;
                }
            }

            return functionResponse;
        }

        /// <summary>
        /// Clears the held campaigns before anything else, even when there are no lines. When
        /// points were spent, the discount document is saved before the sale is sent, so a failure
        /// saving it also stops the movement. Every exception is swallowed.
        /// </summary>
        public void InsertMovement(DbUniversal dbContext, Entity customer, DocumentHeaderBE documentHeader, List<DocumentBodyBE> documentBodyList)
        {
            _campaigns = null;

            if (documentBodyList.Count <= 0)
            {
                return;
            }

            try
            {
                if (documentHeader.LoyaltyDiscountAmount > 0)
                {
                    SaveQeroPointsDiscountDocument(dbContext, customer, documentHeader);
                }

                _manager.Value.InsertMovement(customer.MobilePhone1, documentHeader, documentBodyList);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Additions expire after the number of days between now and the same date two years later,
        /// which is 730 or 731 depending on leap days. Other movement types send 0. Exceptions from
        /// the manager reach the caller.
        /// </summary>
        public void SetPointsManually(Entity customer, int points, LoyaltyPointMovementType movement, LoyaltyManualPointMovementReason reason, string docId = null)
        {
            var pointsExpirationInDays = 0;
            if (movement == LoyaltyPointMovementType.Add)
            {
                var today = DateTime.Now;
                pointsExpirationInDays = (today.AddYears(2).Subtract(today)).Days;
            }
            _manager.Value.SetPointsManually(customer.MobilePhone1, points, movement, reason, pointsExpirationInDays, docId);
        }

        /// <summary>
        /// Fire-and-forget: the loop runs on a separate task, and the caller is not told the
        /// outcome. Each return object supplies either a full document, which is converted to a
        /// header and lines, or a header, lines and customer. Only documents not dated before the
        /// customer's subscription are reported.
        /// </summary>
        public void RefundDocument(List<LoyaltyProcessorReturnObject> listReturns)
        {
            Task.Factory.StartNew(() =>
            {
                foreach (var returnObject in listReturns)
                {
                    if (returnObject.Document != null)
                    {
                        // When the document has no entity, the lifted comparison is false and the
                        // object is skipped.
                        if (returnObject.Document.Entity?.QeroSubscriptionDate <= returnObject.Document.CreateDate)
                        {
                            if (returnObject.IsVoid)
                            {
                                // This runs outside the try, so any exception it raises ends the
                                // task before the remaining return objects are handled.
                                VoidRelatedDiscountDocuments(returnObject.DocumentReferences);
                            }

                            try
                            {
                                var header = new DocumentHeaderBE();
                                var detailList = new List<DocumentBodyBE>();

                                header.FromItemTransaction(returnObject.Document);

                                foreach (var detail in returnObject.Document.Details)
                                {
                                    var docBody = new DocumentBodyBE();
                                    docBody.FillFromSalesDocumentDetail(detail, returnObject.Document);
                                    detailList.Add(docBody);
                                }

                                _manager.Value.ReturnMovement(returnObject.Document.Entity.MobilePhone1, header, detailList, returnObject.IsVoid, returnObject.OriginalDocIdentifier);
                            }
                            catch (Exception exception)
                            {
                                Log.Write(new Exception("Unable to refund Qero document.", exception));
                            }
                        }
                    }
                    else if (returnObject.Header != null && returnObject.DocumentBodyList != null && returnObject.Customer != null)
                    {
                        // Written as "not after" so that a document created exactly at the
                        // subscription date still qualifies.
                        if (!(returnObject.Customer.QeroSubscriptionDate > returnObject.Header.CreationDate))
                        {
                            if (returnObject.IsVoid)
                            {
                                VoidRelatedDiscountDocuments(returnObject.DocumentReferences);
                            }

                            try
                            {
                                _manager.Value.ReturnMovement(returnObject.Customer.MobilePhone1, returnObject.Header, returnObject.DocumentBodyList, returnObject.IsVoid, returnObject.OriginalDocIdentifier);
                            }
                            catch (Exception exception)
                            {
                                Log.Write(new Exception("Unable to refund Qero document.", exception));
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Same lookup as GetSubscriberBalance without returning a value. GetCustomerIdentifier
        /// checks _qeroSubscriberBalance afterwards to detect failure.
        /// </summary>
        private void GetQeroSubscriberBalance(Entity customer)
        {
            try
            {
                _qeroSubscriberBalance = _manager.Value.GetSubscriberBalance(customer.MobilePhone1);

                customer.BalanceData ??= new EntityBalance();
                customer.BalanceData.LoyaltyPointsBalance = _qeroSubscriberBalance.Available;
            }
            catch (Exception exception)
            {
                Log.Write(new Exception("Unable to get Qero subscriber balance.", exception));

                _qeroSubscriberBalance = null;
            }
        }

        /// <summary>
        /// First takes the allowed percentage of the points, rounds with Math.Round's default
        /// to-even rule, then multiplies by the ratio. Example: 1234.5 points at 25% is 308.625,
        /// which rounds to 308.62, and with a ratio of 0.01 that gives 3.0862.
        /// </summary>
        private decimal ConvertQeroPointsToAmount(decimal available, decimal maxPointsUsePercentage)
        {
            return Math.Round(available * (maxPointsUsePercentage / 100), 2) * PointsToAmountRatio;
        }

        /// <summary>
        /// Builds a points discount document of the type whose InvoiceType is "DCP" and throws a
        /// translated error when no such type is configured. The manager is initialised before the
        /// setters, and Calculate runs before Save. The points come from the rounded discount
        /// divided by the ratio, with the fraction dropped: 4.99 at a ratio of 0.02 gives 249.5,
        /// which becomes 249.
        /// </summary>
        private void SaveQeroPointsDiscountDocument(DbUniversal dbContext, Entity customer, DocumentHeaderBE documentHeader)
        {
            var pointsDiscountManager = new PointsDiscountManager(dbContext);
            var pointsDiscountXConfigDocumentsType = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x =>
                x.InvoiceType.Equals("DCP"));

            if (pointsDiscountXConfigDocumentsType == null)
            {
                throw new Exception(Language.Translate(41006));
            }

            pointsDiscountManager.Init();
            pointsDiscountManager.SetType(pointsDiscountXConfigDocumentsType.Id);
            pointsDiscountManager.SetSeries(documentHeader.SerieId);
            pointsDiscountManager.SetAccount(customer);
            pointsDiscountManager.SetCustomer(customer);
            pointsDiscountManager.SetSalesmanId(SystemSettings.CurrentUser.Id);

            var originDocumentId = new DocumentIdentifier(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number);
            pointsDiscountManager.SetPointsDiscountOrigin(documentHeader.Guid, originDocumentId);
            pointsDiscountManager.SetDiscountType(PointsDiscountType.LoyaltySystem);

            var totalPoints = Math.Truncate(Math.Round(documentHeader.LoyaltyDiscountAmount, 2) / PointsToAmountRatio);

            pointsDiscountManager.SetPointsMovement(totalPoints);

            pointsDiscountManager.Calculate();
            pointsDiscountManager.Save();
        }

        /// <summary>
        /// Uses its own cloned database context. For each reference it loads the points discount
        /// document stored under the destination guid, skips references without one, and voids
        /// those it finds with the same manager. A failed void is logged, and the loop moves on to
        /// the next reference.
        /// </summary>
        private void VoidRelatedDiscountDocuments(List<DocumentReferenceBE> documentReferences)
        {
            var dbContext = Db.CurrentDatabase.Clone();
            var pointsDiscountManager = new PointsDiscountManager(dbContext);
            var pointsDiscountProvider = new PointsDiscountDocumentProvider(dbContext);

            if (documentReferences?.Count > 0)
            {
                foreach (var docReference in documentReferences)
                {
                    var pointsDiscountDocument = pointsDiscountProvider.Get(docReference.DestinationDocumentGuid);

                    if (pointsDiscountDocument != null)
                    {
                        try
                        {
                            pointsDiscountManager.SetDocument(pointsDiscountDocument);
                            pointsDiscountManager.Void();
                        }
                        catch
                        {
                            Log.Write(new Exception($"Failed to void Qero points discount document {docReference.DestinationDocumentGuid}."));
                        }
                    }
                }
            }
        }
    }
}
