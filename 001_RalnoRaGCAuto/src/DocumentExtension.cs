/*
 * Keeps a vehicle's stored mileage in step with saved item transaction documents. After a save,
 * OnSaved reads the vehicle key and the mileage through the entity's indexer paths and runs a
 * direct SQL update on that vehicle's extra-fields row. The other hooks have empty bodies, and
 * validation always succeeds.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Plugins;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using System;
using RalnoRa.Resources;
using RalnoRa.Data;

namespace RalnoRa.GC.Auto
{
    /// <summary>
    /// Entity extension for ItemTransactionDocument
    /// </summary>
    public class DocumentExtension : IEntityExtensions<ItemTransactionDocument>
    {
        public void Finalize(ViewModelBase<ItemTransactionDocument> viewModel)
        {
        }

        public void Initialize(ViewModelBase<ItemTransactionDocument> viewModel)
        {
        }

        public void OnCreate(ItemTransactionDocument entity)
        {
        }

        public void OnDelete(ItemTransactionDocument entity)
        {
        }

        public void OnSaved(ItemTransactionDocument entity, bool isNew)
        {
            // atualizar os kms da fi
            try
            {
                // Runs only when the configured business area is 1, which is the same value
                // ExecuteImport stores when the module is activated.
                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.BusinessArea == 1)//Auto
                {
                    string xdFreeId = (string)entity["ExtraTableReferences.XDfree01.KeyId"];
                    string kms = (string)entity["ReceptionAuto.Kms"];
                    // A missing or "0" reception reading falls back to the exit reading. If that
                    // reading is also null or empty, no update is issued.
                    if (string.IsNullOrEmpty(kms) || kms=="0")
                        kms = (string)entity["ReceptionAuto.KmsSaida"];

                    if (!string.IsNullOrEmpty(kms))
                    {
                        //actualizar kms no veiculo
                        string command = "Update extrainfo_xdfree01_extrafields set kms=@p_kms where xdfree01_keyid=@p_xdfreeId and kms<@p_kms;";

                        // The row changes only when its stored kms compares below the new value,
                        // so a lower reading never overwrites a higher one. For example, a stored
                        // 120000 and a document value of 118000 leave the row as it is. Any
                        // failure here, including a failed string cast above, is swallowed by the
                        // empty catch, so the save itself is unaffected.
                        Db.CurrentDatabase.ExecuteCommand(command,
                            Db.CurrentDatabase.CreateParameter("@p_xdfreeId", xdFreeId),
                            Db.CurrentDatabase.CreateParameter("@p_kms", kms));
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns success unconditionally, so this extension never blocks a save or a delete,
        /// whatever forDelete is.
        /// </summary>
        public FunctionResponse OnValidating(ItemTransactionDocument entity, bool forDelete)
        {
            return new FunctionResponse() { Success = true };
        }
    }
}
