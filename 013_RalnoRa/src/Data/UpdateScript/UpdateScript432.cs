/*
 * Splits the single shared NFCe configuration into copies, one per terminal. It reads the shared
 * NFCeConfigBE and stops with no change when that is missing or empty. Otherwise, inside one
 * transaction, each TerminalMisc entry with no NFCe configuration of its own gets a copy keyed by
 * its SecondaryId, and then the shared entry is deleted. Any failure rolls back the open
 * transaction and is rethrown wrapped in a CriticalUpdateScriptException that carries Version.
 */
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;

namespace RalnoRa.Data.UpdateScript
{
    internal class UpdateScript432 : IUpdateScript
    {
        public int Version => 432;

        public void ExecuteMySQL(MySqlDA mySqlDA)
        {
            Execute(mySqlDA);
        }

        public void ExecuteSQLite(SqliteDA sqliteDA)
        {
            Execute(sqliteDA);
        }

        private void Execute(ISqlDA context)
        {
            try
            {
                var universalDb = new DbUniversal(context);
                var configProvider = new ConfigProvider(universalDb);
                var terminalProvider = new TerminalProvider(universalDb);
                var actualNfceConfigurations = new NFCeConfigBE();
                // These reads run before StartTransaction; only the reads and writes in the loop
                // below are inside it.
                if (!configProvider.Get(actualNfceConfigurations) || IsConfigEmpty(actualNfceConfigurations))
                {
                    return;
                }
                
                var allTerminalsConfigurations = configProvider.GetAll<TerminalMisc>();
                context.StartTransaction();
                foreach (var terminal in allTerminalsConfigurations)
                {
                    // The copy takes the terminal's SecondaryId; the two changes below apply only
                    // when that terminal has no configuration yet.
                    var nextTerminalConfiguration = actualNfceConfigurations.Clone();
                    nextTerminalConfiguration.SecondaryId = terminal.SecondaryId;
                    // A terminal that already has its own configuration is left untouched, so a
                    // rerun creates nothing new for it.
                    if (!configProvider.Get(nextTerminalConfiguration))
                    {
                        // The copy is activated only when the terminal has neither SatFiscalBr nor
                        // MEIActive set; otherwise Active is left as Clone produced it.
                        if (!terminalProvider.Get(terminal.SecondaryId).SatFiscalBr && !terminal.MEIActive)
                        {
                            nextTerminalConfiguration.Active = true;
                        }
                        
                        // A BackupLocation that names a directory missing on this machine is
                        // cleared, while an empty value stays empty.
                        if (!string.IsNullOrEmpty(nextTerminalConfiguration.BackupLocation) 
                            && !System.IO.Directory.Exists(nextTerminalConfiguration.BackupLocation))
                        {
                            nextTerminalConfiguration.BackupLocation = string.Empty;
                        }
                        
                        configProvider.Save(nextTerminalConfiguration, true);
                        configProvider.Save(terminal, false);
                    }
                }
                
                // This runs even when every terminal already had its own configuration, so any
                // pass that reaches this point removes the shared entry.
                configProvider.Delete(actualNfceConfigurations);
                context.CommitTransaction();
            }
            catch (System.Exception ex)
            {
                if (context.HasActiveTransactions())
                {
                    context.RollbackTransaction();
                }

                throw new CriticalUpdateScriptException(Version, ex);
            }
        }

        /// <summary>
        /// The configuration counts as empty only when all four checks hold: no CSC, CIdToken equal
        /// to "000000", no CertificateKey and no readable certificate. If any one is filled in, the
        /// migration goes ahead.
        /// </summary>
        private bool IsConfigEmpty(NFCeConfigBE nfceConfigBe)
        {
            return string.IsNullOrEmpty(nfceConfigBe.CSC) 
                   && nfceConfigBe.CIdToken == "000000"
                   && string.IsNullOrEmpty(nfceConfigBe.CertificateKey) 
                   && GetCertificate(nfceConfigBe) == null;
        }

        /// <summary>
        /// Any exception raised while reading Certificate is treated as no certificate, so reading
        /// an unreadable one does not abort the migration.
        /// </summary>
        private System.Security.Cryptography.X509Certificates.X509Certificate2 GetCertificate(
            NFCeConfigBE nfceConfigBe)
        {
            try
            {
                return nfceConfigBe.Certificate;
            }
            catch
            {
                return null;
            }
        }
    }
}
