using System;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Every price result is rounded to GlobalCurrency.DecimalItemPlaces with
    /// MidpointRounding.AwayFromZero. Margin and percentage-based prices are not rounded.
    /// </summary>
    public static class Calculate
    {
        /// <summary>
        /// Função responsável pelo cálculo do preço sem IVA
        /// </summary>
        /// <param name="value">Preço com IVA</param>
        /// <param name="tax">Taxa de IVA</param>
        /// <returns>Preço sem IVA</returns>
        public static decimal CalculateNetPrice(decimal value, decimal tax)
        {
            // Removes tax by dividing by 1 + tax/100. For example, 123 at 23% gives 100, and 10 at
            // 23% with 2 places gives 8.13.
            value = value = Convert.ToDecimal(Math.Round(value / (1 + (tax/100)), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero));
            return value;
        }

        /// <summary>
        /// The price without tax rounded to the given decimal places. For example, 10 at 23% with
        /// 2 places gives 8.13.
        /// </summary>
        public static decimal CalculateNetPrice(decimal value, decimal tax, int decimalPlaces)
        {
            return Math.Round(value / (1 + (tax / 100)), decimalPlaces, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Função responsável pelo cálculo da margem a partir de dois valores
        /// </summary>
        /// <param name="value1">Custo sem IVA</param>
        /// <param name="value2">Preço sem IVA</param>
        /// <param name="allowNegative">Margem com valores negativos?</param>
        /// <returns>Margem à percentagem</returns>
        public static decimal CalculateMargin(decimal value1, decimal value2, bool allowNegative = false)
        {
            decimal margin = 0;

            // Any MarginType other than 0 or 1 leaves the margin at 0. With value1 80 and value2
            // 100, type 0 gives -20 and type 1 gives -25.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == 0)
            {
                // Unless allowNegative is set, both values must be positive, otherwise the result
                // is 0.
                if (allowNegative || (value2 > 0 && value1 > 0))
                {
                    if (value2 != 0)
                    {
                        margin = -1 * (1 - (value1 / value2)) * 100;
                    }
                }
            }
            else if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == 1)
            {
                if (allowNegative || (value2 > 0 && value1 > 0))
                {
                    if (value2 != 0 && value1 != 0)
                    {
                        margin = (1 - (1 / (value1 / value2))) * 100;
                    }
                }
            }

            return margin;
        }

        /// <summary>
        /// Função responsável por calcular o preço com IVA partindo do preço sem IVA e respetiva taxa
        /// </summary>
        /// <param name="value">Preço sem IVA</param>
        /// <param name="tax">Taxa de IVA</param>
        /// <returns>Preço com IVA</returns>
        public static decimal CalculateTaxIncludedPrice(decimal value, decimal tax)
        {
            // For example, 100 at 23% gives 123.00 after rounding.
            value = Math.Round(value * (1 + (tax / 100)), GlobalVars.GlobalCurrency.DecimalItemPlaces, MidpointRounding.AwayFromZero);
            return value;
        }

        /// <summary>
        /// Função responsável por calcular o novo preço com base nos valores atuais e na nova margem
        /// </summary>
        /// <param name="margin">Margem</param>
        /// <param name="price">Preço atual</param>
        /// <param name="AllowNegative"></param>
        /// <returns>Novo Preço</returns>
        public static decimal CalculatePriceByPercentage(decimal margin, decimal price, bool AllowNegative = false)
        {
            decimal result = 0;

            // This is the inverse of CalculateMargin with price as value2. Type 0 with margin -20
            // on 100 gives 80, and type 1 with margin -25 on 100 gives 80. Any other MarginType
            // returns 0.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == 0)
            {
                if (AllowNegative || (margin >= 0 && price > 0))
                {
                    result = price * (1 + (margin / 100));
                }
            }
            else if (GlobalVars.GlobalXConfigBE.OtherConfigurations.MarginType == 1)
            {
                // Under type 1 the margin must stay below 100, because at 100 the divisor 1 -
                // margin/100 is zero.
                if (AllowNegative || (margin >= 0 && margin < 100 && price > 0))
                {
                    result = price * (1 / (1 - (margin / 100)));
                }
            }

            return result;
        }

        /// <summary>
        /// Metodo para calcular o preço face a o tempo passado em horas, e contabilidade dos tempos cobrados e a cobrar
        /// O cálculo é feito com base no parâmetro "Exibir preços com IVA em documentos" para verificar se o preço é calculado com ou sem IVA
        /// </summary>
        /// <param name="item"></param>
        /// <param name="spentHours"></param>
        /// <param name="useTaxIncludedPrices"></param>
        /// <param name="price"></param>
        public static void CalculatePriceForTimeRange(ItemBE item, decimal spentHours, bool useTaxIncludedPrices, out decimal price)
        {
            price = 0;
            // Hours become whole minutes through Convert.ToInt32, which rounds to nearest. For
            // example, 1.5 h gives 90.
            TimeSpan spentTime = TimeSpan.FromHours(Convert.ToDouble(spentHours));
            int minutesSpent = Convert.ToInt32(spentTime.TotalMinutes);
            // With no intervals configured, the charge is linear, RetailPrice1 × hours, whatever
            // the value of useTaxIncludedPrices.
            if (item.FirstIntervalTime == 0 && item.SecondIntervalTime == 0)
            {
                price = item.RetailPrice1 * spentHours ;
                return;
            }

            // Up to FirstIntervalTime minutes, one flat first-interval price is charged.
            if (minutesSpent <= item.FirstIntervalTime)
            {
                if (useTaxIncludedPrices)
                {
                    XConfigTaxesBE tax = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Id == item.Tax1);
                    // A price line of 0 means NetPrice1 is used.
                    if (item.FirstIntervalPriceLine != 0)
                        price = CalculateTaxIncludedPrice(item.NetPrice(item.FirstIntervalPriceLine), tax.Tax);
                    else
                        price = CalculateTaxIncludedPrice(item.NetPrice1, tax.Tax);
                }
                else
                {
                    if (item.FirstIntervalPriceLine != 0)
                        price = item.NetPrice(item.FirstIntervalPriceLine);
                    else
                        price = item.NetPrice1;
                }

            }
            else
            {
                if (useTaxIncludedPrices)
                {
                    XConfigTaxesBE tax = GlobalVars.GlobalListTaxes.FirstOrDefault(x => x.Id == item.Tax1);
                    if (item.FirstIntervalPriceLine != 0)
                        price = CalculateTaxIncludedPrice(item.NetPrice(item.FirstIntervalPriceLine), tax.Tax);
                    else
                        price = CalculateTaxIncludedPrice(item.NetPrice1, tax.Tax);
                    int remainingMinutes = minutesSpent;
                    remainingMinutes -= item.FirstIntervalTime;
                    // With a first interval of 30 and a second of 15, 50 minutes leaves 20
                    // remaining, which gives 20/15+1 = 2 extra intervals. An exact multiple still
                    // adds one: 30 remaining gives 3.
                    int intervalCount = item.SecondIntervalTime != 0 ? remainingMinutes / item.SecondIntervalTime + 1 : 0;
                    // Tax is added per interval price before multiplying, so rounding happens once
                    // per unit price.
                    if (item.SecondIntervalPriceLine != 0)
                        price = price + CalculateTaxIncludedPrice(item.NetPrice(item.SecondIntervalPriceLine), tax.Tax) * intervalCount;
                    else
                        price = price + CalculateTaxIncludedPrice(item.NetPrice1, tax.Tax) * intervalCount;
                }
                else
                {
                    if (item.FirstIntervalPriceLine != 0)
                        price = item.NetPrice(item.FirstIntervalPriceLine);
                    else
                        price = item.NetPrice1;
                    int remainingMinutes = minutesSpent;
                    remainingMinutes -= item.FirstIntervalTime;
                    int intervalCount = item.SecondIntervalTime != 0 ? remainingMinutes / item.SecondIntervalTime + 1 : 0;
                    if (item.SecondIntervalPriceLine != 0)
                        price = price + item.NetPrice(item.SecondIntervalPriceLine) * intervalCount;
                    else
                        price = price + item.NetPrice1 * intervalCount;
                }
            }
        }
    }
}
