/*
 * Abstract base for TEF client settings stored as JSON through IConfig. Subclasses supply
 * ClientType and Deserialize, and each is stored under its type name and this terminal's number.
 */
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.Tef
{
     public abstract class TefConfig : IConfig
     {
          #region Public Properties

          public string Id => GetType().Name;
          
          public string SecondaryId => IniFile.Terminal.ToString();

          public bool Active { get; set; }

          public abstract TefClientType ClientType { get; }

          public bool AutomaticDeclarationInCashier { get; set; }

          public int PrintStoreCouponOption { get; set; }
          
          public int PrintClientCouponOption { get; set; }

          #endregion

          #region Public Methods

          /// <summary>
          /// A serialization failure returns an empty string instead of throwing.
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
     }
}
