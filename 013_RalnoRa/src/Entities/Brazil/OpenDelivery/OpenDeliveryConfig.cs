/*
 * Holds the settings of an Open Delivery integration and the helpers its setup screens use.
 * OpenDeliveryConfig is the abstract base that each platform subclass fills in. It writes itself
 * to JSON but leaves credentials, URLs and parsing to the subclass. Store data, service schedules
 * and payment mappings live in its nested lists. OpenDeliveryPaymentMatchConfig combines the
 * stored payment mappings with the fixed code tables of OpenDeliveryPaymentMatchTranslation to
 * build the label lists and checks that drive type, method and brand selection. OpenDeliveryToken
 * keeps an access token and decides when it still counts as valid.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business.Brazil.OpenDelivery;
using RalnoRa.Entities.AirMenu;
using RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.OpenDelivery
{
     /// <summary>
     /// Implements IConfig. A concrete subclass must supply the client credentials, both URLs, the
     /// platform value and Deserialize.
     /// </summary>
     public abstract class OpenDeliveryConfig : IConfig
     {
          #region Public Properties

          /// <summary>
          /// This is the runtime type name, so each platform subclass is stored under its own Id,
          /// while SecondaryId ties the record to the terminal number read from IniFile.
          /// </summary>
          public string Id => GetType().Name;

          public string SecondaryId => IniFile.Terminal.ToString();

          public bool Active { get; set; }
          
          /// <summary>
          /// The credentials and URLs marked [JsonIgnore] come from the subclass and are never
          /// written by Serialize.
          /// </summary>
          [JsonIgnore]
          public abstract string ClientId { get; }
          
          [JsonIgnore]
          public abstract string ClientSecret { get; }

          public string MerchantId { get; set; }

          public bool IsMerchantIdAlreadyAssociated { get; set; }

          public bool BeepOnNewOrder { get; set; }

          public bool AutoAccept { get; set; }

          public bool PrintScontaInAutoAccept { get; set; }

          public MediaProcessInfo CustomSoundInfo { get; set; }

          public Guid UpdateObjectsId { get; set; }
          
          [JsonIgnore]
          public abstract string BaseUrl { get; }

          [JsonIgnore]
          public abstract string TokenUrl { get; }

          public int PriceLine { get; set; } = 1; // Preço do DELIVERY

          /// /////////////////////////////////////////////////////////////////////////////////
          /// Informações do PDV
          /// /////////////////////////////////////////////////////////////////////////////////

          public string Name { get; set; }
          public string DocumentIdentifier { get; set; }
          public string CorporateName { get; set; }
          public string Description { get; set; }

          public double AveragePreparationTime { get; set; }

          public string Country { get; set; }

          public string State { get; set; }

          public string City { get; set; }

          public string District { get; set; }

          public string Street { get; set; }

          public string AddressNumber { get; set; }

          public string PostalCode { get; set; }

          public string Complement { get; set; }

          public string Latitude { get; set; }

          public string Longitude { get; set; }

          public string ContactEmail { get; set; }

          public string ContactPhone { get; set; }

          public string LogoImageUrl { get; set; }

          public string InternalImageUrl { get; set; }
          /// <summary>
          /// These collections start empty rather than null, so callers can add items to a new
          /// instance straight away.
          /// </summary>
          public List<OpenDeliveryPaymentMatch> PaymentsMatch { get; set; } = new List<OpenDeliveryPaymentMatch>();

          public OpenDeliveryPrice MinOrderValue { get; set; } = new OpenDeliveryPrice();

          public List<string> MerchantCategories { get; set; } = new List<string>();

          public List<OpenDeliveryServiceConfig> Services { get; set; } = new List<OpenDeliveryServiceConfig>();

          #endregion

          #region Public Methods

          /// <summary>
          /// Any serialization exception is swallowed and returned as an empty string, so callers
          /// must treat "" as a failure.
          /// </summary>
          public string Serialize()
          {
               try
               {
                    return JsonConvert.SerializeObject(this);
               }
               catch
               {
                    return string.Empty;
               }
          }
          
          public abstract bool Deserialize(string objectString);

          #endregion

          #region Abstract Properties

          public abstract OpenDeliveryPlatform OpenDeliveryPlatform { get; }

          #endregion
     }

     public class OpenDeliveryServiceConfig
     {
          public int Code { get; set; }

          public bool IsActive { get; set; }

          public OpenDeliveryMerchantService ServiceType { get; set; }

          public string MenuId { get; set; }

          public List<OpenDeliveryScheduleInterval> Schedules { get; set; } = new List<OpenDeliveryScheduleInterval>();

          /// <summary>
          /// A new service starts inactive and has no schedule intervals.
          /// </summary>
          public OpenDeliveryServiceConfig (int code, OpenDeliveryMerchantService serviceType)
          {
               this.Code = code;
               this.ServiceType = serviceType;
               this.IsActive = false;
               this.Schedules = new List<OpenDeliveryScheduleInterval>();
          }

          /// <summary>
          /// This value is derived from ServiceType and is not written to JSON.
          /// </summary>
          [JsonIgnore]
          public string ServiceName => ServiceType.GetEnumDisplayName();
     }

     public class OpenDeliveryScheduleInterval
     {
          public AirMenuSchedule DaysOfWeek { get; set; }

          /// <summary>
          /// Minutes after midnight at which the interval opens. Together with DurationMinutes,
          /// these are the only times that are serialized.
          /// </summary>
          public int StartMinutes { get; set; }

          public int DurationMinutes { get; set; }

          [JsonIgnore]
          public DateTime OpeningTime
          {
               // Maps StartMinutes onto 1900-01-01, so 600 gives 10:00. The setter takes the
               // minutes since that date and drops any seconds, so a time on a later day gives
               // more than 1440.
               get => new DateTime(1900, 1, 1, 0, 0, 0).AddMinutes(StartMinutes);
               set => StartMinutes = (int)(value - new DateTime(1900, 1, 1, 0, 0, 0)).TotalMinutes;
          }

          [JsonIgnore]
          public DateTime ClosingTime
          {
               // The result can fall on the next day: a start of 1320 with a duration of 240 reads
               // as 1900-01-02 02:00.
               get => OpeningTime.AddMinutes(DurationMinutes);
               // A closing time earlier than the opening time is taken as the next day. Example:
               // open 22:00 and close 02:00 is stored as 240 minutes, so it reads back as 02:00.
               // Set OpeningTime first, because the duration is measured from the current start.
               set
               {
                    var minutes = (int)(value - OpeningTime).TotalMinutes;
                    DurationMinutes = minutes < 0 ? minutes + 24 * 60 : minutes;
               }
          }

          public OpenDeliveryScheduleInterval()
          {
               // DaysOfWeek is set to the enum's zero value.
               this.DaysOfWeek = 0;
               this.StartMinutes = 0;
               this.DurationMinutes = 0;
          }
     }
     
     /// <summary>
     /// Representa a API de um orderPayment
     /// Ref.: https://github.com/opendelivery/api-reference/blob/master/Orders/OrdersModel.md#orderpayment
     /// </summary>
     public class OpenDeliveryPaymentMatch
     {
          public int PaymentId { get; set; }

          public string PaymentType { get; set; }

          public string PaymentMethod { get; set; }
          
          public string PaymentBrand { get; set; }
     }
     
     /// <summary>
     /// Classe com os Valores possíveis de cada campo da classe OpenDeliveryPaymentMatch
     /// Referência: https://github.com/opendelivery/api-reference/blob/master/Orders/OrdersModel.md#orderpayment
     /// </summary>
     public static class OpenDeliveryPaymentMatchTranslation
     {
          /// <summary>
          /// Display placeholders placed in front of choice lists. They are never payment codes and
          /// are only compared by their exact text.
          /// </summary>
          public const string Na = "<Não aplicável>";
          public const string Any = "<Qualquer>";

          /// <summary>
          /// Each call builds a new dictionary keyed by protocol code, with the display label as
          /// the value.
          /// </summary>
          public static IReadOnlyDictionary<string, string> GetTypes() => new Dictionary<string, string>
          {
               { "PREPAID", "Pagamento via plataforma" }, //O pagamento de um pedido é pré pago, ou seja efetuado através de uma plataforma terceira (DELIVERY)
               { "PENDING", "Pagamento via entregador" }  //O pagamento de um pedido ainda está pendente, ou seja a forma de pagamento será no recebimento do pedido
          };

          public static IReadOnlyDictionary<string, string> GetMethods() => new Dictionary<string, string>
          {
               { "CASH", "Dinheiro" },
               { "CREDIT", "Cartão de crédito" },
               { "DEBIT", "Cartão de débito" },
               { "MEAL_VOUCHER", "Vale refeição" },
               { "FOOD_VOUCHER", "Vale alimentação" },
               { "DIGITAL_WALLET", "Carteira digital" },
               { "PIX", "Pix" },
               { "CREDIT_DEBIT", "Cartão (crédito/débito)" },
               { "COUPON", "Cupom" },
               { "REDEEM", "Resgate fidelidade" },
               { "PREPAID_REDEEM", "Resgate pré-pago" },
               { "OTHER", "Outro" },
          };

          public static IReadOnlyDictionary<string, string> GetBrands() => new Dictionary<string, string>
          {
               { "VISA", "Visa" },
               { "MASTERCARD", "Mastercard" },
               { "DINERS", "Diners" },
               { "AMEX", "American Express" },
               { "HIPERCARD", "Hipercard" },
               { "ELO", "Elo" },
               { "AURA", "Aura" },
               { "DISCOVER", "Discover" },
               { "VR_BENEFICIOS", "VR Benefícios"},
               { "SODEXO", "Sodexo" },
               { "TICKET", "Ticket" },
               { "GOOD_CARD", "Good Card" },
               { "BANESCARD", "Banescard" },
               { "SOROCARD", "Sorocred" },
               { "POLICARD", "Policard" },
               { "VALECARD", "Valecard" },
               { "AGICARD", "Agicard" },
               { "JCB", "JCB" },
               { "CREDSYSTEM", "CredSystem" },
               { "CABAL", "Cabal" },
               { "GREEN_CARD", "Green Card" },
               { "VEROCHEQUE", "Verocheque" },
               { "AVISTA", "Avista" },
               { "OTHER", "Outro" }
          };
          
          /// <summary>
          /// Lists, for each payment type, the method codes it accepts. The empty string entry
          /// stands for "any method" in OpenDeliveryPaymentMatchConfig.ExistMatch.
          /// </summary>
          public static IReadOnlyDictionary<string, HashSet<string>> GetMatches() => new Dictionary<string, HashSet<string>>
          {
               { "PREPAID", new HashSet<string> { string.Empty , "CASH", "CREDIT", "DEBIT", "MEAL_VOUCHER", "FOOD_VOUCHER", "DIGITAL_WALLET", "PIX", "CREDIT_DEBIT", "COUPON", "REDEEM", "PREPAID_REDEEM", "OTHER" } },
               { "PENDING", new HashSet<string> { string.Empty , "CASH", "CREDIT", "DEBIT", "MEAL_VOUCHER", "FOOD_VOUCHER", "DIGITAL_WALLET", "PIX", "CREDIT_DEBIT", "COUPON", "REDEEM", "PREPAID_REDEEM", "OTHER" } }
          };
     }

     /// <summary>
     /// Screens pass display labels, and this class maps them back to codes through the translation
     /// tables, matching each label exactly.
     /// </summary>
     public class OpenDeliveryPaymentMatchConfig
     {
          private readonly Dictionary<string, string> _types;
          private readonly Dictionary<string, string> _methods;
          private readonly Dictionary<string, string> _brands;
          /// <summary>
          /// Maps type code to method code to the brand codes already mapped for that pair. The
          /// brand sets start empty and are filled only from the stored matches.
          /// </summary>
          private readonly Dictionary<string, Dictionary<string, HashSet<string>>> _matches;
          private string _na => OpenDeliveryPaymentMatchTranslation.Na;
          private string _any = OpenDeliveryPaymentMatchTranslation.Any;

          public OpenDeliveryPaymentMatchConfig(List<OpenDeliveryPaymentMatch> existingMatches)
          {
               _types = OpenDeliveryPaymentMatchTranslation.GetTypes().ToDictionary(x => x.Key, x => x.Value);
               _methods = OpenDeliveryPaymentMatchTranslation.GetMethods().ToDictionary(x => x.Key, x => x.Value);
               _brands = OpenDeliveryPaymentMatchTranslation.GetBrands().ToDictionary(x => x.Key, x => x.Value);
               // Turns each type's set of method codes, including the empty code, into a
               // dictionary from method to an empty brand set.
               _matches = OpenDeliveryPaymentMatchTranslation.GetMatches().
                    ToDictionary(t => t.Key, t => t.Value.ToDictionary(m => m, m => new HashSet<string>()));

               // Only matches whose type and method codes both exist in the tables are loaded; the
               // rest are dropped, and a repeated brand is kept once. A null brand is stored as is
               // and later matches the "not applicable" choice.
               foreach (var existingMatch in existingMatches)
               {
                    if (_matches.ContainsKey(existingMatch.PaymentType) &&
                        _matches[existingMatch.PaymentType].ContainsKey(existingMatch.PaymentMethod) &&
                        !_matches[existingMatch.PaymentType][existingMatch.PaymentMethod].Contains(existingMatch.PaymentBrand))
                    {
                         _matches[existingMatch.PaymentType][existingMatch.PaymentMethod].Add(existingMatch.PaymentBrand);
                    }
               }
          }

          /// <summary>
          /// first is the index the caller should preselect; here it is the first type label.
          /// </summary>
          public string[] GetTypes(out int first)
          {
               first = 0;
               return _types.Values.ToArray();
          }

          /// <summary>
          /// Returns the method labels for the chosen type label, with Any prepended and the empty
          /// code left out; a code without a label is shown as the code itself. For PREPAID this
          /// gives Any plus 12 labels, with first = 1. An unknown type label gives only the Na
          /// placeholder, with first = -1.
          /// </summary>
          public string[] GetMethods(string typeValue, out int first)
          {
               if (TryGetTypeKey(typeValue, out var typeKey))
               {
                    var list = _matches[typeKey].Keys.Where(x => !string.IsNullOrEmpty(x)).
                         Select(y => _methods.ContainsKey(y) ? _methods[y] : y).ToList();
                    list.Insert(0, _any);
                    first = list.Count > 1 ? 1 : 0;
                    return list.ToArray();
               }

               first = -1;
               return new[] { _na };
          }

          /// <summary>
          /// Brand choices come from the brands already matched for the pair, not from the full
          /// brand list. A pair with no stored matches therefore yields only Any, with first = 0.
          /// Unknown labels, the Any method label and cash give Na, with first = -1.
          /// </summary>
          public string[] GetBrands(string typeValue, string methodValue, out int first)
          {
               if (!TryGetTypeKey(typeValue, out var typeKey) ||
                   !TryGetMethodKey(methodValue, out var methodKey) ||
                   "CASH".Equals(methodKey, StringComparison.OrdinalIgnoreCase))
               {
                    first = -1;
                    return new[] { _na };
               }
               
               var list = _matches[typeKey][methodKey].Where(x => !string.IsNullOrEmpty(x)).
                    Select(y => _brands.ContainsKey(y) ? _brands[y] : y).ToList();
               list.Insert(0, _any);
               first = list.Count > 1 ? 1 : 0;
               return list.ToArray();
          }
          
          /// <summary>
          /// Maps the three labels to codes and reports whether that combination is among the
          /// loaded matches. The codes are handed back so the caller can store them.
          /// </summary>
          public bool ExistMatch(string typeValue, string methodValue, string brandValue,
               out string typeKey, out string methodKey, out string brandKey)
          {
               if (TryGetTypeKey(typeValue, out typeKey))
               {
                    // Choosing Any as the method checks the empty-method entry, which holds the
                    // brands stored with an empty method code, and returns true if it has any.
                    if (_any.Equals(methodValue))
                    {
                         methodKey = string.Empty;
                         brandKey = null;
                         return _matches[typeKey][methodKey].Any();
                    }
                    if (TryGetMethodKey(methodValue, out methodKey))
                    {
                         // "Not applicable" maps to null and "any" maps to the empty key. Any
                         // other brand is looked up by its display label, and a label not in the
                         // brand list is compared in upper case.
                         brandKey = _na.Equals(brandValue) ? null :
                              _any.Equals(brandValue) ? string.Empty :
                              _brands.FirstOrDefault(x => x.Value.Equals(brandValue)).Key ?? brandValue.ToUpperInvariant();
                         return _matches[typeKey][methodKey].Contains(brandKey);
                    }
               }

               // Reached when the type label or the method label is not recognized, including the
               // Na placeholder. The result is true, with null keys.
               methodKey = null;
               brandKey = null;
               return true;
          }

          private bool TryGetTypeKey(string typeValue, out string key)
          {
               // FirstOrDefault returns a default pair with a null Key when no label matches, so a
               // missing or null label returns false.
               var result = _types.FirstOrDefault(x => x.Value.Equals(typeValue));
               key = result.Key;
               return !string.IsNullOrEmpty(key);
          }
          
          private bool TryGetMethodKey(string methodValue, out string key)
          {
               var result = _methods.FirstOrDefault(x => x.Value.Equals(methodValue));
               key = result.Key;
               return !string.IsNullOrEmpty(key);
          }
     }

     /// <summary>
     /// Token data read from JSON, where the property names map the snake_case fields.
     /// </summary>
     public class OpenDeliveryToken
     {
          [JsonProperty(PropertyName = "access_token")]
          public string AccessToken { get; set; }

          [JsonProperty(PropertyName = "token_type")]
          public string TokenType { get; set; }

          [JsonProperty(PropertyName = "expires_in")]
          public int ExpiresIn { get; set; }

          /// <summary>
          /// Set when the object is created, including during deserialization unless the JSON
          /// carries its own value.
          /// </summary>
          public DateTime CreatedDate { get; set; } = DateTime.UtcNow;
          
          public bool IsValid()
          {
               if (String.IsNullOrEmpty(AccessToken))
                    return false;

               // Expiry is CreatedDate plus ExpiresIn seconds, so with 3600 the token counts as
               // valid for 55 minutes.
               DateTime date = CreatedDate.AddSeconds(ExpiresIn);
               
               // negative margin of five minutes so it doesn't expire in flight
               return DateTime.UtcNow < date.AddMinutes(-5);
          }
     }
     
}
