/*
 * TEF settings for the SiTef client, stored as JSON through the TefConfig base. Deserialize parses
 * the text into a temporary instance and copies its values onto the current one. Equals and
 * GetHashCode compare the stored settings so that two configs can be told apart.
 */
using Newtonsoft.Json;
using System;

namespace RalnoRa.Entities.Brazil.Tef
{
     public class SiTefConfig : TefConfig
     {
          #region Public Properties

          /// <summary>
          /// Fixed by the type and not written to JSON.
          /// </summary>
          [JsonIgnore]
          public override TefClientType ClientType => TefClientType.SiTef;

          public string SiTefServerIP { get; set; }

          public string TLSToken { get; set; }

          public string StoreId { get; set; }

          public string TerminalId { get; set; }

          #endregion

          #region Public Methods

          /// <summary>
          /// On a parse exception or a null result, such as the text "null", this returns false and
          /// leaves the instance unchanged. ClientType, Id and SecondaryId are not copied because
          /// they are computed.
          /// </summary>
          public override bool Deserialize(String objectString)
          {
               SiTefConfig configObject;

               try
               {
                    configObject = JsonConvert.DeserializeObject<SiTefConfig>(objectString);
               }
               catch (Exception)
               {
                    return false;
               }

               if (configObject is null)
                    return false;

               this.Active = configObject.Active;
               this.AutomaticDeclarationInCashier = configObject.AutomaticDeclarationInCashier;
               this.SiTefServerIP = configObject.SiTefServerIP;
               this.TLSToken = configObject.TLSToken;
               this.StoreId = configObject.StoreId;
               this.TerminalId = configObject.TerminalId;
               this.PrintStoreCouponOption = configObject.PrintStoreCouponOption;
               this.PrintClientCouponOption = configObject.PrintClientCouponOption;

               return true;
          }

          /// <summary>
          /// Equal only to another SiTefConfig with the same settings, Id and SecondaryId.
          /// </summary>
          public override bool Equals(object obj)
          {
               SiTefConfig other = obj as SiTefConfig;

               return other != null &&
                      this.Active == other.Active &&
                      this.AutomaticDeclarationInCashier == other.AutomaticDeclarationInCashier &&
                      this.SiTefServerIP == other.SiTefServerIP &&
                      this.TLSToken == other.TLSToken &&
                      this.StoreId == other.StoreId &&
                      this.TerminalId == other.TerminalId &&
                      this.PrintStoreCouponOption == other.PrintStoreCouponOption &&
                      this.PrintClientCouponOption == other.PrintClientCouponOption &&
                      this.Id == other.Id &&
                      this.SecondaryId == other.SecondaryId;
          }

          /// <summary>
          /// Starts at 41 and folds in each property in turn. TLSToken is left out, which still
          /// keeps equal objects on equal hashes because Equals checks it anyway.
          /// </summary>
          public override int GetHashCode()
          {
               int currentHashCodeValue = 41;

               currentHashCodeValue = TryComputeHashCode(this.Active, currentHashCodeValue);
               currentHashCodeValue = TryComputeHashCode(this.AutomaticDeclarationInCashier, currentHashCodeValue);
               currentHashCodeValue = TryComputeHashCode(this.SiTefServerIP, currentHashCodeValue);
               currentHashCodeValue = TryComputeHashCode(this.StoreId, currentHashCodeValue);
               currentHashCodeValue = TryComputeHashCode(this.TerminalId, currentHashCodeValue);
               currentHashCodeValue = TryComputeHashCode(this.PrintStoreCouponOption, currentHashCodeValue);
               currentHashCodeValue = TryComputeHashCode(this.PrintClientCouponOption, currentHashCodeValue);
               currentHashCodeValue = TryComputeHashCode(this.Id, currentHashCodeValue);
               currentHashCodeValue = TryComputeHashCode(this.SecondaryId, currentHashCodeValue);
               return currentHashCodeValue;
          }

          #endregion

          #region Internal Methods

          /// <summary>
          /// Multiplies the running value by 59 plus the property's hash and skips null properties.
          /// For example, 41 with Active true (hash 1) gives 41 × 60 = 2460.
          /// </summary>
          internal static int TryComputeHashCode<T>(T prop, int currentHashCodeValue)
          {
               if (!(prop is null))
                    currentHashCodeValue *= 59 + prop.GetHashCode();

               return currentHashCodeValue;
          }

          #endregion
     }
}
