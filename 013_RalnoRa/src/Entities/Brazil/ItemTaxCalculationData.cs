using System;

namespace RalnoRa.Entities.Brazil
{
     /// <summary>
     /// Esta classe serve para armazenar os dados do item necessários para realizar o calculo das tag fiscais
     /// de não cumulativo das notas fiscais eletrônicas.
     /// </summary>
     public class ItemTaxCalculationData
     {
          /// <summary>
          /// Construtor padrão da classe ItemTaxCalculationData, aqui definimos os parametros base utilizados
          /// para realizar o calculo também armazenamos o item base referente ao calculo.
          /// </summary>
          public ItemTaxCalculationData(
               ItemBE item, 
               decimal total, 
               decimal quantity, 
               decimal discount, 
               decimal additionalValue)
          {
               // The constructor stores the values as given, so the caller must pass the total
               // already multiplied by quantity; nothing here checks sign or range.
               this.Total = total;
               this.Quantity = quantity;
               this.Discount = discount;
               this.AdditionalValue = additionalValue;
               this.Item = item;
          }

          /// <summary>
          /// Retorna o total sendo o total o valor unitário multiplicado pela quantidade.
          /// Este calculo é realizado no momento do recebimento do objeto.
          /// </summary>
          public decimal Total
          {
               get; private set;
          }

          /// <summary>
          /// Retorna a quantidade que foi encaminhada.
          /// Este calculo é realizado no momento do recebimento do objeto.
          /// </summary>
          public decimal Quantity
          {
               get; private set;
          }

          /// <summary>
          /// Retorna o desconto que foi recebido.
          /// Este calculo é realizado no momento do recebimento do objeto.
          /// </summary>
          public decimal Discount
          {
               get; private set;
          }

          /// <summary>
          /// Valor dos adicionais deste item, o mesmo deve ser passado quando existirem adicionais neste item.
          /// Este calculo é realizado no momento do recebimento do objeto.
          /// </summary>
          public decimal AdditionalValue
          {
               get; private set;
          }

          /// <summary>
          /// Item base deste calculo onde será encaminhado o calculo das tag fiscais.
          /// Este calculo é realizado no momento do recebimento do objeto.
          /// </summary>
          public ItemBE Item
          {
               get; private set;
          }

          /// <summary>
          /// Este calculo serve para realizar o calculo da base de calculo para impostos, para isto
          /// definimos que o calculo somara o total, em seguida somara os adicionais e subtrairemos
          /// desta formula os descontos disponíveis.
          /// </summary>
          public decimal GetTaxBase()
          {
               // Example: total 100.00, additional 5.555, discount 10.00 gives 95.555, rounded
               // away from zero to 95.56. A discount larger than total plus additional gives a
               // negative base.
               return Math.Round((this.Total + this.AdditionalValue) - this.Discount, 2, MidpointRounding.AwayFromZero);
          }

          /// <summary>
          /// Este calculo serve para realizar o calculo da base de calculo para impostos, para isto
          /// definimos que o calculo somara o total, em seguida somara os adicionais e subtrairemos
          /// desta formula os descontos disponíveis. Em seguida, caso exista um valor para o icms teremo subtraido 
          /// o mesmo do calculo de base, caso não tenhamos um valor apenas retornaremos o calculo de base.
          /// </summary>
          public decimal GetPisTaxBase(decimal icmsValue)
          {
               // Only a nonzero ICMS value is subtracted. Example: base 95.56 with ICMS 17.20
               // gives 78.36. A negative ICMS value would raise the base.
               return icmsValue != 0 ? Math.Round(this.GetTaxBase() - icmsValue, 2, MidpointRounding.AwayFromZero) : this.GetTaxBase();
          }

          /// <summary>
          /// Este calculo serve para realizar o calculo da base de calculo para impostos, para isto
          /// definimos que o calculo somara o total, em seguida somara os adicionais e subtrairemos
          /// desta formula os descontos disponíveis. Em seguida, caso exista um valor para o icms teremo subtraido 
          /// o mesmo do calculo de base, caso não tenhamos um valor apenas retornaremos o calculo de base.
          /// </summary>
          public decimal GetCofinsTaxBase(decimal icmsValue)
          {
               // This is the same formula as the PIS base, so any change to one should be mirrored
               // in the other to keep both bases equal for the same ICMS value.
               return icmsValue != 0 ? Math.Round(this.GetTaxBase() - icmsValue, 2, MidpointRounding.AwayFromZero) : this.GetTaxBase();
          }



     }
}
