/*
 * Manages licence records and terminal-to-licence assignments on top of two table providers:
 * licence files are imported into the licencerepository table, and terminals are linked to
 * licences in licenceusage, one row per terminal. Most methods build a fresh provider on the
 * database read in the constructor and hand the work to it. The assignment helpers wrap their
 * lookups so that a failed read counts as no assignment. GetLicenceDataForTerminal chains the two
 * tables: it finds a terminal's licence number, then returns that licence's stored text.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Utils;
using System.IO;
using RalnoRa.License;

namespace RalnoRa.Business
{
    public class LicenceManager
    {
        /// <summary>
        /// Database given to the providers built here, except those in GetLicenceDataForTerminal;
        /// it is read once, when the manager is created.
        /// </summary>
        DbUniversal newDbConnection;

        public LicenceManager()
        {
            newDbConnection = Db.CurrentDatabase;
        }


        public void SaveCurrentLicenceToDatabase()
        {
            // The folder constant and the file name are joined by plain concatenation, so the
            // folder constant has to carry its own trailing separator.
            var path = Constant.PathLicense + Constant.LicFile;
            SaveLicenceToDatabase(path);
        }

        public string GetLicenceDataForTerminal(int terminal)
        {
            // Finds the licence assigned to the terminal, then reads that licence's stored text.
            // The providers here use Db.CurrentDatabase as it is at call time rather than the
            // field.
            var licenceNumber = GetForTerminal(terminal);
            LicenceDescriptorProvider licenceDescriptorProvider = new LicenceDescriptorProvider();
            LicenceProvider provider = new LicenceProvider();
            var licenceDescriptor = licenceDescriptorProvider.Get(licenceNumber);
            return licenceDescriptor.Data;
        }

        public void SaveLicenceToDatabase(string path)
        {
            try
            {
                // The file is parsed first only to learn its number, protection date and revision;
                // the text actually stored is the raw file contents read further down.
                var licDesc = SolroMex.LoadToPreview(path);
                LicenceDescriptorProvider licenceDescriptorProvider = new LicenceDescriptorProvider(newDbConnection);
                var currentLicenceDescriptor = licenceDescriptorProvider.Get(licDesc.Number);

                // An existing row is replaced only when the stored copy is not valid or the file
                // is newer. For example, stored revision 4 with file revision 5 replaces it, while
                // an equal revision and date keep the stored copy.
                if (currentLicenceDescriptor != null)
                {
                    LicenceProvider provider = new LicenceProvider();
                    var currentLicenceData = provider.GetFromJson(currentLicenceDescriptor.Data);

                    if (currentLicenceData.ValidLicense == false
                        || licDesc.ActiveProtectionDate > currentLicenceData.ActiveProtectionDate
                        || licDesc.Revision > currentLicenceData.Revision)
                    {
                        LicenceDescriptor licenceDescriptor = new LicenceDescriptor();
                        licenceDescriptor.LicenceNumber = licDesc.Number;
                        licenceDescriptor.Data = File.ReadAllText(path);
                        // false selects the UPDATE path, since a row with this number already
                        // exists.
                        licenceDescriptorProvider.Save(licenceDescriptor, false);
                    }
                }
                else
                {
                    LicenceDescriptor licenceDescriptor = new LicenceDescriptor();
                    licenceDescriptor.LicenceNumber = licDesc.Number;
                    licenceDescriptor.Data = File.ReadAllText(path);
                    // true selects INSERT, because no row carries this number yet.
                    licenceDescriptorProvider.Save(licenceDescriptor, true);
                }

            }
            catch (Exception ex)
            {
                // Any failure, from reading or parsing the file to the database write, is logged
                // and swallowed, so callers get no sign that nothing was saved.
                Log.Write("Unable to save licence to database.");
                Log.Write(ex);
            }

        }

        public bool TerminalsAvailableForLicence(string licenceNumber)
        {
            LicenceUsageProvider licenceUsageProvider = new LicenceUsageProvider(newDbConnection);
            var licenceUsageList = licenceUsageProvider.GetAllForLicence(licenceNumber);

            // With MaxTerminalNumber 3 and two usage rows the licence still has room; a third row
            // makes this false.
            if (licenceUsageList.Count < SolroMex.MaxTerminalNumber)
                return true;
            
            return false;

        }

        /// <summary>
        /// Assign the given terminal to the given licence number.
        /// </summary>
        /// <param name="licenceNumber">XD License number.</param>
        /// <param name="terminalNumber">Terminal number.</param>
        public void AssignTerminal(string licenceNumber, int terminalNumber)
        {
            LicenceUsage licenceUsage = new LicenceUsage();
            licenceUsage.LicenceNumber = licenceNumber;
            licenceUsage.Terminal = terminalNumber;

            LicenceUsageProvider licenceUsageProvider = new LicenceUsageProvider(newDbConnection);

            // A lookup that throws is treated like a missing row, so the terminal is then
            // inserted.
            LicenceUsage currentObject = null;
            try
            {
                currentObject = licenceUsageProvider.Get(terminalNumber);
            }
            catch (Exception) { }

            // Rows are keyed by terminal: an existing row for this terminal is moved to the new
            // licence by UPDATE, whatever licence it held before.
            if (currentObject == null)
                licenceUsageProvider.Save(licenceUsage, true);
            else
                licenceUsageProvider.Save(licenceUsage, false);
        }

        /// <summary>
        /// Clear assignment for given Terminal
        /// </summary>
        public void ClearAssignment(int terminalNumber)
        {
            LicenceUsageProvider licenceUsageProvider = new LicenceUsageProvider(newDbConnection);
            LicenceUsage licenceUsage = new LicenceUsage();
            // Only the terminal is set because the provider deletes by terminal number alone.
            licenceUsage.Terminal = terminalNumber;
            licenceUsageProvider.Delete(licenceUsage);
        }

        /// <summary>
        /// Check if the given terminal is already assigned to a licence.
        /// </summary>
        /// <param name="terminalNumber">Terminal to check assignment</param>
        public bool IsAlreadyAssigned(int terminalNumber)
        {
            LicenceUsageProvider licenceUsageProvider = new LicenceUsageProvider(newDbConnection);
            LicenceUsage currentObject = null;

            // Errors from the lookup are swallowed, so a database failure reports the terminal as
            // unassigned.
            try
            {
                currentObject = licenceUsageProvider.Get(terminalNumber);
            }
            catch (Exception) { }

            if (currentObject == null)
                return false;
            else
                return true;
        }

        public List<LicenceUsage> GetAllForLicence(string licenceNumber)
        {
            LicenceUsageProvider licenceUsageProvider = new LicenceUsageProvider(newDbConnection);
            return licenceUsageProvider.GetAllForLicence(licenceNumber);
        }

        public string GetForTerminal(int terminalNumber)
        {
            LicenceUsageProvider licenceUsageProvider = new LicenceUsageProvider(newDbConnection);
            LicenceUsage currentObject = null;

            // As in IsAlreadyAssigned, a failed lookup gives null, the same result as no
            // assignment.
            try
            {
                currentObject = licenceUsageProvider.Get(terminalNumber);
            }
            catch (Exception) { }


            if (currentObject == null)
                return null;

            return currentObject.LicenceNumber;
        }


        public void Save(LicenceUsage usage)
        {
            // The new row takes its licence from usage but its terminal from IniFile.Terminal,
            // while the row deleted first is the one for usage.Terminal.
            LicenceUsage licenceUsage = new LicenceUsage();
            licenceUsage.LicenceNumber = usage.LicenceNumber;
            licenceUsage.Terminal = IniFile.Terminal;

            LicenceUsageProvider licenceUsageProvider = new LicenceUsageProvider(newDbConnection);

            // Delete runs before the INSERT so that, when usage.Terminal equals IniFile.Terminal,
            // the insert does not meet that terminal's previous row.
            licenceUsageProvider.Delete(usage);

            licenceUsageProvider.Save(licenceUsage, true);
        }

        public List<string> GetAllLicenceRepository()
        {
            LicenceDescriptorProvider licenceDescriptorProvider = new LicenceDescriptorProvider(newDbConnection);
            // Returns every non-empty licence number in the repository, or null when the query
            // yields no table.
            return licenceDescriptorProvider.GetAllNumbers();
        }
    }
}
