/*
 * Business layer for account categories. A lazily created shared instance, or any instance built
 * directly, forwards inserts, updates, deletes, lookups and tree and list queries to the data
 * layer and returns their results unchanged. Record operations go through static Db helpers, while
 * tree-position, deletion and next-id checks go through Db.CurrentDatabase. Only the ledger check
 * builds its own SQL, which counts BusinessAccountLedger rows for one category.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.Data;

namespace RalnoRa.Business
{
    public class AccountCategoriesBO
    {
        /// <summary>
        /// Created on the first GetInstance call and reused after that; the public constructors can
        /// still create separate instances.
        /// </summary>
        static AccountCategoriesBO _instance;

        private AccountCategoriesBE _accountCategorie;

        public static AccountCategoriesBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new AccountCategoriesBO();
            }
            return _instance;
        }

        //constructors
        public AccountCategoriesBO()
        {
        }
        public AccountCategoriesBO(AccountCategoriesBE accountCategorie)
        {
            _accountCategorie = accountCategorie;
        }

        //database functions
        public int DbInsert(AccountCategoriesBE accountCategorie)
        {
            return Db.AccountCategorieInsert(accountCategorie);
        }

        public int DbUpdate(AccountCategoriesBE accountCategorie)
        {
            return Db.AccountCategorieUpdate(accountCategorie);
        }

        public int DbDelete(AccountCategoriesBE accountCategorie)
        {
            return Db.AccountCategorieDelete(accountCategorie);
        }

        public AccountCategoriesBE DbSelect(int accountCategorieId)
        {
            return Db.AccountCategorieSelect(accountCategorieId);
        }

        public List<AccountCategoriesBE> GetAllAccountCategories()
        {
            return Db.GetAllAccountCategories();
        }

        public ArrayList GetArrayList()
        {
            return Db.GetAccountCategoriesArrayList();
        }

        public DataTable GetTreeList(int parentGroup)
        {
            return Db.GetAccountCategoriesTreeList(parentGroup);
        }

        public int GetNextSugestedId()
        {
            return Db.CurrentDatabase.GetAccountCategoriesNextSugestedId();
        }

        public bool CheckIfAccountCategorieIsPossible(int originalGroup, int destinationGroup)
        {
            return Db.CurrentDatabase.CheckIfAccountCategorieIsPossible(originalGroup, destinationGroup);
        }

        public bool CanDelete(int groupId)
        {
            return Db.CurrentDatabase.CanDeleteAccountCategorie(groupId);
        }

        public DataTable GetAllTopLevelAccountCategorie(bool order) 
        {
            return Db.CurrentDatabase.GetAllTopLevelAccountCategorie(order);
        }

        public DataTable GetSubCategoriesForId(int parentId,bool order)
        {
            return Db.CurrentDatabase.GetSubCategoriesForId(parentId, order);
        }

        public bool HasDocumentsAssociated(int creationAccountId)
        {
            try
            {
                //verifica se existem documentos associados à conta que se quer apagar
                string check = "select Count(Id) from ( "+
                               "\tselect Id from BusinessAccountLedger where AccountCategoryId = '"+creationAccountId.ToString()+"' "+
                               "\t) as tab";


                // The id is put into the query as a quoted literal inside a count over a subquery.
                // The single result row therefore holds, in its first column, the number of ledger
                // rows with that AccountCategoryId.
                DataRow rowResult = Db.CurrentDatabase.GetDataRow(check);

                // For example, category 7 with three ledger rows gives the text 3, which converts
                // to 3, so the method returns true; zero rows returns false.
                int count = Convert.ToInt32(rowResult[0].ToString());

                if (count != 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception) 
            {
                // Every failure is swallowed and reported as no documents. This includes a null
                // row from GetDataRow, which makes the indexer above throw.
                return false;
            }
        }

    }
}
