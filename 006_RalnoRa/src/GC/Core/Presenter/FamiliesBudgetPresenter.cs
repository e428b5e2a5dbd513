/*
 * Produces twelve monthly net amounts for an item family together with all of its descendant
 * subfamilies, read from document lines in the database captured at construction. The subfamily
 * ids come from a recursive walk over GlobalVars.GlobalListItemGroups and are joined with the
 * family id into a comma list for an SQL IN clause. Both queries add a line's TotalAmount when its
 * document type has CashierFlow 1, subtract it when CashierFlow is 2, count nothing otherwise, and
 * only consider types whose CheckingAccountFlow is not 0. UpdateValuesFromDocument uses the totals
 * of one year and GetAverageMonthAmount the per-month average across years, both handing the list
 * to applyValuesAndTax. When a query fails, the error is logged and null is passed on instead of a
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.Presenter
{
   public class FamiliesBudgetPresenter : BudgetPresenter
    {
        /// <summary>
        /// Read once in the constructor, so a later change of Db.CurrentDatabase does not affect
        /// this instance.
        /// </summary>
        private DbUniversal _currentDb;

        public FamiliesBudgetPresenter()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Atualiza os campos de receitas e despesas de um item.
        /// </summary>
        /// <param name="item">Item a ter os campos atulizados</param>
        /// <param name="yearBudgetGen">Ano a ser buscado a partir dos documentos</param>
        public void UpdateValuesFromDocument(BusinessAccountBudget item, int yearBudgetGen)
        {
            List<Decimal> listsTotals = new List<Decimal>(12);

            listsTotals = GetTotalAmount(item.EntityId, yearBudgetGen);

            // Index 0 of the list is January and index 11 is December.
            applyValuesAndTax(item, listsTotals, 0m);
        }

        //*********************************************************************************
        /// <summary>
        /// Recupera os valores médios de receita e despesa mensal para o item
        /// informado, com base nos dados da base atual.
        /// </summary>
        /// <param name="item">Item a ter os campos atulizados</param>
        public BusinessAccountBudget GetAverageMonthAmount(BusinessAccountBudget item, int EntityId)
        {
            List<Decimal> sumTotalsList = new List<Decimal>(12);

            // The family is chosen by the EntityId argument, not by a field of item; item is
            // changed in place and the same object is returned.
            sumTotalsList = GetAverageMonthFamilyAmount(EntityId);
            applyValuesAndTax(item, sumTotalsList, 0m);
            

            return item;
        }
        //*********************************************************************************
        /// <summary>
        /// retorna uma lista com o saldo mensal das familias
        /// </summary>
        /// <param name="EntityId">Id da familia a ser buscado</param>
        /// <param name="year">ano a ser buscado</param>
        /// <returns>uma lista de decimal indicando o somatório dos movimentos mensais realizados em documentos das familias</returns>
        public override List<decimal> GetTotalAmount(int EntityId, int year)
        {
            List<Decimal> totalValue = new List<Decimal>(12);
            totalValue = getTotalBalanceFamily(EntityId, year);

            return totalValue;
        }

        /// <summary>
        /// Sums the signed document amounts per calendar month of the given year for the family and
        /// all its descendants.
        /// </summary>
        private List<decimal> getTotalBalanceFamily(int EntityId, int year)
        {
            // Twelve zero slots so that months without documents stay 0 and every month has an
            // index.
            var values = new List<decimal>(12) { 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m };   

            List<int> subfamiliasIds = new List<int>();
            subfamiliasIds = FindSubFamilyIds(EntityId);
            String sqlFamilyString = EntityId.ToString();
            // For EntityId 4 with subfamilies 7 and 9 the string becomes "4,7,9"; the family id is
            // always first, so the list is never empty.
            for (int i = 0; i < subfamiliasIds.Count; i++)
            {
	            sqlFamilyString = String.Format("{0},{1}", sqlFamilyString, subfamiliasIds[i]);
            }

            // Groups only by month because the year is already fixed in the WHERE clause, giving
            // at most twelve rows.
            string sql = @"Select
                              sum(case
                                      when XConfigDocumentsTypes.CashierFlow = 1 then documentsbodys.TotalAmount
                                      when XConfigDocumentsTypes.CashierFlow = 2 then -1 *  documentsbodys.TotalAmount
                                      else 0.000
                                  end) AS TotalMonth,
                              Month(documentsbodys.CreationDate) as Month
                            from documentsbodys
                            INNER join XConfigDocumentsTypes on  
                              documentsbodys.DocumentTypeId = XConfigDocumentsTypes.Id  
                            where
                              Year(documentsbodys.CreationDate) = " + year.ToString() + @"   
                              and (documentsbodys.ItemGroupId in (" + sqlFamilyString + @"))
                              and XConfigDocumentsTypes.CheckingAccountFlow <> 0 
                             group by 
                             Month(documentsbodys.CreationDate)";

            try
            {
                DataTable dt = _currentDb.GetDataTable(sql);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    
                    // Rows with a null month or null total are skipped, leaving that month at 0.
                    if (!row.IsNull("Month") && !row.IsNull("TotalMonth"))
                    {
                        int month = Convert.ToInt32(row["Month"].ToString());
                        decimal total = Convert.ToDecimal(row["TotalMonth"].ToString());
                        
                        // Replaces the slot for the month: month 3 goes to index 2.
                        values.RemoveAt(month - 1);
                        values.Insert(month - 1, total);
                    }
                }
                return values;            
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Averages each calendar month's net amount over the years in which that month had
        /// matching documents.
        /// </summary>
        private List<decimal> GetAverageMonthFamilyAmount(int EntityId)
        {
            var values = new List<decimal>() { 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m, 0m };
            
            List<int> subfamiliasIds = new List<int>();
            subfamiliasIds = FindSubFamilyIds(EntityId);
            String sqlFamilyString = EntityId.ToString();
            for (int i = 0; i < subfamiliasIds.Count; i++)
            {
	            sqlFamilyString = String.Format("{0},{1}", sqlFamilyString, subfamiliasIds[i]);
            }

            // The inner query yields one net total per year and month; the outer one sums those
            // per month and counts how many years contributed. March with 100 in one year and 50
            // in another gives TotalMonth 150 and Counter 2, stored as 75.00.
            string sql = @"
                        SELECT
                          sum(TotalMonth) as TotalMonth,
                          Month,
                          count(Month) as Counter
                        from(
                            Select
                              sum(case
                                      when XConfigDocumentsTypes.CashierFlow = 1 then documentsbodys.TotalAmount
                                      when XConfigDocumentsTypes.CashierFlow = 2 then -1 *  documentsbodys.TotalAmount
                                      else 0.000
                                  end) AS TotalMonth,
                              Month(documentsbodys.CreationDate) as Month
                            from documentsbodys
                            INNER join XConfigDocumentsTypes on  
                              documentsbodys.DocumentTypeId = XConfigDocumentsTypes.Id  
                            where
                              (documentsbodys.ItemGroupId in (" + sqlFamilyString + @"))
                              and XConfigDocumentsTypes.CheckingAccountFlow <> 0 
                             group by
                             YEAR(documentsbodys.CreationDate),
                             Month(documentsbodys.CreationDate)
                        )innerTable
                        group by Month;";

            try
            {
                DataTable dt = _currentDb.GetDataTable(sql);
                int month;
                int counter = 0;
                decimal total = 0m;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    
                    if (!row.IsNull("Month") && !row.IsNull("TotalMonth") && !row.IsNull("Counter"))
                    {
                        month = Convert.ToInt32(row["Month"].ToString());
                        total = Convert.ToDecimal(row["TotalMonth"].ToString());
                        counter = Convert.ToInt32(row["Counter"].ToString());

                        values.RemoveAt(month - 1);
                        // Counter counts non-null months, so it is at least 1 for any row that
                        // reaches this line; Math.Round to 2 decimals uses the default to-even
                        // rule, so 0.125 becomes 0.12.
                        values.Insert(month - 1, (Math.Round(total / counter, 2)));
                    }
                }
                return values;            
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Retorna os ids de todas as subfamílias, a qualquer nível, da família indicada
        /// </summary>
        /// <param name="EntityId">Id da familia</param>
        public List<int> FindSubFamilyIds(int EntityId)
        {
            List<int> subFam = new List<int>();

            // Takes the direct children first, then appends every deeper descendant: if 1 has
            // children 2 and 3 and 2 has child 4, the result for 1 is [2, 3, 4]. The recursion
            // ends only at groups without children, so parent links must not form a cycle.
            var itemFamily = GlobalVars.GlobalListItemGroups.FindAll(delegate(ItemGroupBE x) { return x.IdParent == EntityId; });
            foreach (ItemGroupBE family in itemFamily)
                subFam.Add(family.Id);

            if (subFam.Count > 0)
            {
                List<int> childSubFam = new List<int>();
                for (int i = 0; i < subFam.Count; i++)
                    childSubFam.AddRange(FindSubFamilyIds(subFam[i]));

                if (childSubFam.Count > 0)
                    subFam.AddRange(childSubFam);
            }

            return subFam;
        }

        /// <summary>
        /// Reads every distinct year of CreationDate in documentsbodys with no family filter; a
        /// null year is added as 0, and the order is whatever the database returns.
        /// </summary>
        public List<int> getYearsWithFamilyDocuments()
        {
            List<int> FamilyDocumentsYears = new List<int>();
            int yearFamilyDoc;

            string sql = "select distinct year(CreationDate) as Year "+
                         "from documentsbodys;";

            try
            {
                DataTable dt = _currentDb.GetDataTable(sql);

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow row = dt.Rows[i];
                    yearFamilyDoc = 0;

                    if (!row.IsNull("Year"))
                    {
                        yearFamilyDoc = Convert.ToInt32(row["Year"].ToString());
                    }

                    FamilyDocumentsYears.Add(yearFamilyDoc);
                }

                return FamilyDocumentsYears;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

        }
        /// <summary>
        /// Deleta o registro na tabela dos valores referentes ao orçamento pela descrição do item
        /// </summary>
        /// <param name="EntityId"> Id do item a ser deletado</param>
        /// <param name="EntityDescription"> Descrição do item a ser deletado</param>
        public void DeleteByDescriptionEntityId(int EntityId, string EntityDescription)
        {
            // Creates a new BudgetProvider on each call and delegates the deletion to it.
            BudgetProvider _providerbudgetProvider = new BudgetProvider();

            _providerbudgetProvider.DeleteByDescriptionEntityId(EntityId, EntityDescription);
        }

        public override List<decimal> GetTotalAmount(int EntityId, int year, RalnoRa.Utils.EntityAccessResult access)
        {
            return null;
        }

        public override BusinessAccountBudget GetTotalAmountForNullEntity(int year, EntityAccessResult access = EntityAccessResult.None)
        {
            return null;
        }

        /// <summary>
        /// Busca o total do ano passado do BA; não faz nada, porque nao é usado para familias
        /// </summary>
        /// <param name="item">Item a ser acessado</param>
        /// <param name="year">Ano a ser procurado</param>
        public override void GetTotalAmountForNullEntity(BusinessAccountBudget item, int year) { }
    }
}
