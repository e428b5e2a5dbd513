/*
 * Card brands, each with a numeric value and a display name. The values run from 1 to 27, with 99
 * for any other brand, so casting a member to int yields its number.
 */
using System.ComponentModel.DataAnnotations;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.NFe.Base.Enum;

public enum FiscalCardBrand
{
    /// <summary>
    /// Leading zeros such as 01 are plain integer literals, so Visa's value is 1, not a string
    /// "01".
    /// </summary>
    [EnumDisplayName("Visa")]
    Visa = 01,
    
    [EnumDisplayName("Mastercard")]
    Mastercard = 02,
    
    [EnumDisplayName("American Express")]
    AmericanExpress = 03,
    
    [EnumDisplayName("Sorocred")]
    Sorocred = 04,
    
    [EnumDisplayName("Diners Club")]
    DinersClub = 05,
    
    [EnumDisplayName("Elo")]
    Elo = 06,
    
    [EnumDisplayName("Hipercard")]
    Hipercard = 07,
    
    [EnumDisplayName("Aura")]
    Aura = 08,
    
    [EnumDisplayName("Cabal")]
    Cabal = 09,
    
    [EnumDisplayName("Alelo")]
    Alelo = 10,
    
    [EnumDisplayName("Banes Card")]
    BanesCard = 11,
    
    [EnumDisplayName("CalCard")]
    CalCard = 12,
    
    [EnumDisplayName("Credz")]
    Credz = 13,
    
    [EnumDisplayName("Discover")]
    Discover = 14,
    
    [EnumDisplayName("GoodCard")]
    GoodCard = 15,
    
    [EnumDisplayName("GreenCard")]
    GreenCard = 16,
    
    [EnumDisplayName("Hiper")]
    Hiper = 17,
    
    [EnumDisplayName("JcB")]
    JcB = 18,
    
    [EnumDisplayName("Mais")]
    Mais = 19,
    
    [EnumDisplayName("MaxVan")]
    MaxVan = 20,
    
    [EnumDisplayName("Policard")]
    Policard = 21,
    
    [EnumDisplayName("RedeCompras")]
    RedeCompras = 22,
    
    [EnumDisplayName("Sodexo")]
    Sodexo = 23,
    
    [EnumDisplayName("ValeCard")]
    ValeCard = 24,
    
    [EnumDisplayName("Verocheque")]
    Verocheque = 25,
    
    [EnumDisplayName("VR")]
    VR = 26,
    
    [EnumDisplayName("Ticket")]
    Ticket = 27,
    
    /// <summary>
    /// Others sits at 99, apart from the 1–27 run. A new brand therefore needs its own unused
    /// value, not the one after Others.
    /// </summary>
    [EnumDisplayName("Outros")]
    Others = 99
}
