/*
 * Resolves configuration objects and prices for document lines, reading shared state from
 * GlobalVars and IniFile. Document type and series are looked up in cached global lists. Eco-tax
 * lines are built in memory from each eco-tax complement of an item, priced by formula and grossed
 * up by tax, then recalculated and added to the document. The active price line comes from a fixed
 * chain of fallbacks, one of which is the happy hour search, and a refresh method raises the
 * list-changed event for the document grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.License;

namespace RalnoRa.Business
{
    public partial class DocumentControllerBO : IDocumentVisualization
  {
    /// <summary>
    /// Método que recebe o Id do Tipo e Id da Série e devolve os objectos respetivos
    /// </summary>
    public void GetDocumentTypeAndSerieObjectsById(int docTypeId, out XConfigDocumentsTypesBE docType, int docSerieId, out XConfigDocumentsSeriesBE docSerie)
    {
      // The two lookups are independent: a null global list gives a null out value, and an id that
      // is not in the list also gives null through FirstOrDefault.
      if (GlobalVars.GlobalListXConfigDocumentsTypes == null) 
        docType = null;
      else
        docType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(o => o.Id == docTypeId);
      
      if (GlobalVars.GlobalListXConfigDocumentsSeries == null)
        docSerie = null;
      else
        docSerie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(o => o.Id == docSerieId);
    }

    /// <summary>
    /// Calcula o Ecotaxa para aplicar na linha principal do documento e cria a respectiva linha (na memória) para ser guardada posteriormente
    /// </summary>
    /// <param name="body"></param>
    /// <param name="item"></param>
    public void ApplyEcotaxToBody(DocumentBodyBE body, ItemBE item)
    {
      // A null item adds no eco-tax lines.
      if (item == null)
        return;

      //Obter complementos associados ao artigo e verificar se tem Taxa Ecológica
      ItemComplementProvider icProvider = new ItemComplementProvider();
      // Only complements of the EcoTax type are fetched, and each one yields at most one new
      // document line.
      List<ItemComplementBE> itemComplements = icProvider.GetAll(item.KeyId, ComplementType.EcoTax);

      TaxCodeProvider TaxCodeProvider = new TaxCodeProvider();
      XConfigTaxesBE primaryTax = null;
      XConfigTaxesBE secondaryTax = null;
      ItemBE itemComplement = null;
      ItemEcoTax itemComplementEcoTax = null;
      ExpressionEvaluator evaluator;
      DocumentBodyBE documentBodyEcoTax = null;

      //Certificação 185 - Documento de Venda - Linha de Impostos (Modelos Comerciais)
      decimal aumentoIVA = 0;
      //-------------------------------------------------------------------------------

      for (int i = 0; i < itemComplements.Count; i++)
      {
        // Reset on every pass so taxes or gross-up from the previous complement are not carried
        // into this one.
        aumentoIVA = 0;
        primaryTax = null;
        secondaryTax = null;
        itemComplement = (GlobalVars.GlobalDictionaryItems.ContainsKey(itemComplements[i].ComplementKeyId)) ? GlobalVars.GlobalDictionaryItems[itemComplements[i].ComplementKeyId] : null;
        itemComplementEcoTax = (GlobalVars.GlobalDictionaryItemEcoTax.ContainsKey(itemComplements[i].ComplementKeyId)) ? GlobalVars.GlobalDictionaryItemEcoTax[itemComplements[i].ComplementKeyId] : null;
        // Complements missing from the global item or eco-tax dictionary produce no line.
        if (itemComplement == null || itemComplementEcoTax == null)
          continue;

        //Linha da Taxa Ecológica (Iva do artigo)
        if (!itemComplement.IsInformativeEcoTax() && !itemComplement.IsUndeductableEcoTax())
        {
          //Obter o Iva do artigo (complemento)
          primaryTax = TaxCodeProvider.GetPrimaryTax(itemComplement.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
          // Both taxes come from the complement's Tax1 code and the configured region. Informative
          // or non-deductible eco-taxes skip this, so their line gets tax ids and values of zero.
          secondaryTax = TaxCodeProvider.GetSecondaryTax(itemComplement.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
        }

        // New Id 0 and a new Guid mark the copy as a separate record, and ParentGuid ties it to
        // the main line it was cloned from.
        documentBodyEcoTax = body.Clone();
        documentBodyEcoTax.Id = 0;
        documentBodyEcoTax.Guid = Guid.NewGuid();
        documentBodyEcoTax.ParentGuid = body.Guid;
        documentBodyEcoTax.ItemKeyId = itemComplement.KeyId;
        documentBodyEcoTax.ItemDescription = itemComplement.Description;

        documentBodyEcoTax.ItemType = (int)BodyItemType.EcoTax;

        if (primaryTax != null)
        {
          documentBodyEcoTax.TaxId = primaryTax.Id;
          documentBodyEcoTax.TaxValue = primaryTax.Tax;
        }
        else
        {
          documentBodyEcoTax.TaxId = 0;
          documentBodyEcoTax.TaxValue = 0;
        }

        if (secondaryTax != null)
        {
          documentBodyEcoTax.SecondTaxId = secondaryTax.Id;
          documentBodyEcoTax.SecondTaxValue = secondaryTax.Tax;
        }
        else
        {
          documentBodyEcoTax.SecondTaxId = 0;
          documentBodyEcoTax.SecondTaxValue = 0;
        }

        // With an empty or invalid formula, Quantity and RetailPrice are not set here, so the line
        // keeps what Clone gave it and is not grossed up by tax.
        evaluator = new ExpressionEvaluator(itemComplementEcoTax.Formula);
        if (!string.IsNullOrEmpty(itemComplementEcoTax.Formula) && !evaluator.HasErrors)
        {
          decimal? value = 0;

          //Calcula o Ecotaxa
          evaluator.TrySetParamValue("Capacity", item.Capacity);
          // Formula inputs: Capacity from the item, TotalNetAmount from the main line, ItemTax
          // from the complement's Quantity and Tax from the eco-tax record.
          evaluator.TrySetParamValue("TotalNetAmount", body.TotalNetAmount);
          evaluator.TrySetParamValue("ItemTax", itemComplements[i].Quantity);
          evaluator.TrySetParamValue("Tax", itemComplementEcoTax.Tax);

          // A null result becomes 0 when passed to Convert.ToDecimal below.
          value = evaluator.GetValue();
          decimal bodyQuantity = body.Quantity;

          

          // Calculation by volumes uses the main line's VolumeCount; calculation by article
          // quantity and any other type keep the main line's Quantity.
          switch (itemComplements[i].CalculationType)
          {
            case EcoTaxCalculationType.CalculateByArticleQuantity:

              break;
            case EcoTaxCalculationType.CalculateByVolumes:
              bodyQuantity = body.VolumeCount;
              break;
            default:
              break;
          }
          
          documentBodyEcoTax.Quantity = bodyQuantity;
          documentBodyEcoTax.RetailPrice = Convert.ToDecimal(value);

          //Calcular Preço de Venda -> (PreçoDeCusto + Iva + Iva2)
          if (primaryTax != null)
          {
            aumentoIVA += primaryTax.Tax;
          }

          if (secondaryTax != null)
          {
            aumentoIVA += secondaryTax.Tax;
          }

          // Tax rates are summed, not compounded. Example: formula value 2.00 with 23% primary and
          // no secondary gives 2.00 * 1.23 = 2.46; with 23% and 5% it gives 2.00 * 1.28 = 2.56.
          documentBodyEcoTax.RetailPrice = documentBodyEcoTax.RetailPrice * (1 + (aumentoIVA / 100));
        }

        //Adiciona o Movimento do Artigo do Ecotaxa
        RecalculateBody(documentBodyEcoTax);
        // RecalculateBody runs first so the line's totals are computed before it is added to the
        // document.
        AddDocumentBody(documentBodyEcoTax, itemComplement);
      }
    }

    /// <summary>
    /// Retorna o preço activo para as linhas do documento
    /// </summary>
    /// <param name="customer"></param>
    /// <param name="tableNumber"></param>
    /// <param name="cardSerie"></param>
    /// <param name="bar"></param>
    /// <param name="dbContext"></param>
    /// <returns></returns>
    public int GetActivePriceLineId(Entity customer, int tableNumber, SeriesDiscountBE cardSerie, int bar, DbUniversal dbContext = null)
    {
      // Passes a null item, so the happy hour and price table checks run without any item filter.
      return GetActivePriceLineId(customer, tableNumber, cardSerie, bar, null, dbContext);
    }

    /// <summary>
    /// Retorna o preço activo para as linhas do documento
    /// </summary>
    /// <param name="customer"></param>
    /// <param name="tableNumber"></param>
    /// <param name="cardSerie"></param>
    /// <param name="bar"></param>
    /// <param name="item"></param>
    /// <param name="dbContext"></param>
    /// <returns></returns>
    public int GetActivePriceLineId(Entity customer, int tableNumber, SeriesDiscountBE cardSerie, int bar, ItemBE item, DbUniversal dbContext = null)
    {
      // Without an explicit context the current database is used by the price table manager and
      // the happy hour search.
      if (dbContext == null) { dbContext = Db.CurrentDatabase; }

      PriceTableManager priceTableManager = new PriceTableManager(dbContext);

      int activePriceLineId = 0;

      // With auto-recalculation on and a customer price line set, the global forced prices are
      // skipped so the customer's line can be reached below, though an active happy hour still
      // comes first.
      if (IniFile.TerminalConfiguration.AutoRecalculateDocument && customer != null && customer.PriceLine > 0)
      {
      }
      else
      {
        activePriceLineId = GlobalVars.GlobalFPreco;

        if (activePriceLineId <= 0)
        {
          activePriceLineId = GlobalVars.GlobalPriceRange;
        }
      }

      if (activePriceLineId <= 0)
      {
        activePriceLineId = GetHappyHourPriceLine(item, dbContext);
      }

      if (activePriceLineId <= 0 && customer != null && customer.PriceLine > 0)
      {
        activePriceLineId = customer.PriceLine;
      }

      if (activePriceLineId <= 0)
      {
        activePriceLineId = priceTableManager.GetActiveTerminalPriceTableId(item?.KeyId);
      }

      // A bar number with no matching entry in the bar price list leaves the id unchanged.
      if (activePriceLineId <= 0 && bar > 0 && GlobalVars.GlobalListBarPrices != null && GlobalVars.GlobalListBarPrices.Count > 0)
      {
        BarPricesBE barPrices = GlobalVars.GlobalListBarPrices.FirstOrDefault(o => o.Id == bar);
        if (barPrices != null)
        {
          activePriceLineId = barPrices.PriceId;
        }
      }

      if (activePriceLineId <= 0 && cardSerie != null && cardSerie.Price > 0)
      {
        activePriceLineId = cardSerie.Price;
      }

      // The table's price is only consulted when the maximum board number is 0 or greater than 1.
      if (GlobalVars.GlobalMaxBoardNumber == 0 || GlobalVars.GlobalMaxBoardNumber > 1)
      {
        if (activePriceLineId <= 0 && tableNumber > 0)
        {
          activePriceLineId = BoardZoneBO.GetBoardItemPrice(tableNumber);
        }
      }

      if (activePriceLineId <= 0)
      {
        // Last fallback; if it also finds nothing, the caller receives zero or less.
        activePriceLineId = priceTableManager.GetActiveGeneralPriceTableId(item?.KeyId);
      }

      return activePriceLineId;
    }

    /// <summary>
    /// Retorna a Happy Hour activa para o artigo se aplicável.
    /// </summary>
    /// <param name="product"></param>
    /// <param name="dbContext"></param>
    /// <returns></returns>
    public int GetHappyHourPriceLine(ItemBE product, DbUniversal dbContext = null)
    {
      // Stays 0 when no happy hour entry matches.
      int happyHourPriceLine = 0;

      if (dbContext == null) { dbContext = Db.CurrentDatabase; }

      DateTime currentDateTime;
      DateTime startDateTime;
      DateTime endDateTime;

      PriceTableManager priceTableManager = new PriceTableManager(dbContext);

      // Entries are checked in list order and the first one that matches ends the search through
      // break.
      foreach (HappyHourBE hour in GlobalVars.GlobalListHappyHour)
      {
        if (hour.Inactive == false && IniFile.Terminal >= hour.StartTerminal && IniFile.Terminal <= hour.EndTerminal)
        {
          // The day comes from the system clock or from the session date, always truncated to
          // midnight.
          if (hour.UseOSDate == true)
          {
            currentDateTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
          }
          else
          {
            currentDateTime = new DateTime(GlobalVars.GlobalXConfigBE.SessionDate.Year, GlobalVars.GlobalXConfigBE.SessionDate.Month, GlobalVars.GlobalXConfigBE.SessionDate.Day, 0, 0, 0);
          }

          var currentWeekDay = Utils.Utils.GetWeekDayFromDate(currentDateTime);

          if (hour.IsWeekDayActive(currentWeekDay))
          {
            startDateTime = new DateTime(hour.StartDate.Year, hour.StartDate.Month, hour.StartDate.Day, 0, 0, 0);
            endDateTime = new DateTime(hour.EndDate.Year, hour.EndDate.Month, hour.EndDate.Day, 0, 0, 0);

            // The date range is inclusive at both ends and compares days only.
            if (currentDateTime.CompareTo(startDateTime) >= 0 && currentDateTime.CompareTo(endDateTime) <= 0)
            {
              // The time of day always comes from the system clock, even when the date comes from
              // the session.
              currentDateTime = currentDateTime.AddHours(DateTime.Now.Hour);
              currentDateTime = currentDateTime.AddMinutes(DateTime.Now.Minute);
              currentDateTime = currentDateTime.AddSeconds(DateTime.Now.Second);

              startDateTime = new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day, hour.StartHour.Hour, hour.StartHour.Minute, hour.StartHour.Second);
              endDateTime = new DateTime(startDateTime.Year, startDateTime.Month, startDateTime.Day, hour.EndHour.Hour, hour.EndHour.Minute, hour.EndHour.Second);

              // A start at or after the end is an overnight window, so the end moves to the next
              // day; a current time before the start lies in the after-midnight part and also
              // moves a day. Example: 22:00-02:00 at 01:00 on day D gives start D 22:00, end D+1
              // 02:00, current D+1 01:00, inside. Equal start and end become a 24-hour window.
              if (startDateTime.CompareTo(endDateTime) >= 0)
              {
                endDateTime = endDateTime.AddDays(1);

                if (startDateTime.CompareTo(currentDateTime) > 0)
                {
                  currentDateTime = currentDateTime.AddDays(1);
                }
              }

              if (startDateTime.CompareTo(currentDateTime) <= 0 && endDateTime.CompareTo(currentDateTime) >= 0 && IniFile.Terminal >= hour.StartTerminal && IniFile.Terminal <= hour.EndTerminal)
              {
                if (product == null)
                {
                  happyHourPriceLine = hour.Price;
                  break;
                }
                else
                {
                  // Price lines above ItemPriceLines apply only if the item is configured in them;
                  // otherwise the result is 0 and the search stops without trying later entries.
                  if (hour.Price > PriceTableManager.ItemPriceLines)
                  {
                    if (!priceTableManager.IsItemConfiguredInPriceLine(hour.Price, product.KeyId))
                    {
                      happyHourPriceLine = 0;
                      break;
                    }
                    else
                    {
                      happyHourPriceLine = hour.Price;
                      break;
                    }
                  }
                  else
                  {
                    happyHourPriceLine = hour.Price;
                    break;
                  }
                }
              }
            }
          }
        }
      }

      return happyHourPriceLine;
    }


    /// <summary>
    /// Faz o refresh da grelha de visualização dos documentos
    /// </summary>
    public void RefreshEvents()
    {
      // The controller itself is passed as the event sender, with empty event arguments.
      OnListChanged(this, new EventArgs());
    }
  }
}
