/*
 * Builds the set of module codes that a given product is granted, starting from the product passed
 * in and adjusting it with flags read from SolroMex and GlobalVars. A first test on the program
 * line picks one of two product catalogues, each a switch that appends a fixed list of codes for
 * the named product. Shared additions follow: backup and restore codes while active protection has
 * not expired, more codes for lines other than START and for demo installs, and tester-only codes
 * last. Each entry is a Module built from an enum value's integer in decimal text, and the later
 * steps find entries by parsing that text back to a number.
 */
using System;
using System.Collections.Generic;
using RalnoRa.License;
namespace RalnoRa.Utils
{
    /// <summary>
    /// Decides which feature modules the current licence unlocks. The class holds no state, and
    /// every call rebuilds the result from the values on SolroMex and GlobalVars at that moment.
    /// </summary>
    public static partial class ModuleLoader
    {
        /// <summary>
        /// Returns a new list on each call, which the caller owns and can change without touching
        /// later results. The product chooses the case in one of the two switches, and five static
        /// values decide the extras: XDProgramLine, IsActiveProtectionExpired, BusinessModel and
        /// IsDemo on SolroMex, plus IsBetaTester on GlobalVars. A product that no case names adds
        /// nothing from the switch. The result can therefore be empty, for example for STANDARD
        /// when the else branch runs, protection has expired and the tester flag is off.
        /// </summary>
        public static List<Module> LoadModulesLicence(XDProducts product)
        {
            // Entries are appended in the order the steps below run: the product's codes first,
            // then the protection extras, then the tester codes. A List keeps that order for the
            // caller. The switches append without checking for existing codes; only the later
            // additions look for an existing code before adding one.
            List<Module> Licensedmodules = new List<Module>();
            // The program line is cast to int and compared with the literal 999999999, so this
            // branch depends on the enum's numeric value rather than on a named member. A match
            // selects the first catalogue; any other value goes to the else branch. Changing the
            // numbers behind the enum would change which catalogue a line reaches, even if the
            // member names stayed the same.
            if ((int)SolroMex.XDProgramLine == 999999999)
            {
                // Added before the switch, so every product in this catalogue gets PrintIdList,
                // including RESELLER, EVAL and EVALPROFESSIONAL, whose cases add nothing else. No
                // case in this switch lists PrintIdList again, so it appears once and always as
                // the first entry. The pattern used throughout: Convert.ToInt32 reads the enum's
                // underlying number, ToString turns it into decimal text, and Module is built from
                // that text.
                Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintIdList).ToString()));
                // There is no default case. A product not named here, such as ANNUALSVC or
                // DEVELOPER, leaves the list holding only PrintIdList before the shared additions.
                // The else branch's switch has different cases, so the same product value can
                // produce very different sets: PROFESSIONAL gets 34 codes in this branch and 2 in
                // the other.
                switch (product)
                {
                    // START gets the twelve codes from ExportMDB through AllMandatories, then nine
                    // print and social codes, and PrintActiveProtection only while protection is
                    // active. With PrintIdList from before the switch, the case leaves 22 entries,
                    // or 23 when IsActiveProtectionExpired is false. MONTHLY and FREE below carry
                    // exactly this list.
                    case XDProducts.START:
                        // These twelve codes, ExportMDB through AllMandatories, open every
                        // non-empty case of this switch in the same order. Each case holds its own
                        // copy of them, so a change meant for every product in this catalogue has
                        // to be made in each case separately.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        // From here on, START lacks PrintReceipt and ManageTicket, which the
                        // larger cases such as STANDARD add at this point. It also lacks
                        // StudentUserSelfService, TechnicalUserSelfService, PrintLabels,
                        // PrintReport, ShowDataBases, SOCIAL_TABLEDATA, FaceRecognationModules,
                        // JobSchedule and SocialAssistanceTeam.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        // SocialCombatDelinquency, SocialAccTechTeam and SocialAccEducTeam are the
                        // only social codes START gets. SOCIAL_TABLEDATA and SocialAssistanceTeam
                        // come only with the larger cases. SOCIAL_DTDRESP and SocialMinimalLevels
                        // can come only from the shared block after the switches.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        // PrintActiveProtection depends on the same flag that gates the shared
                        // block after the switches. For START, expired protection therefore
                        // withholds this code as well as the backup, restore and other extras. The
                        // property is read again at each test rather than stored, so each test
                        // sees its value at the moment of that read.
                        if (!SolroMex.IsActiveProtectionExpired)
                            Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        // C# does not let a non-empty section fall through into the next, so each
                        // case ends with break. Nothing trims or sorts the list afterwards.
                        break;
                    // STANDARD carries 33 codes, and PROFESSIONAL, ANNUAL and ENTERPRISE in this
                    // switch carry the same 33 in the same order. With PrintIdList the case yields
                    // 34 entries before the shared additions. Unlike START, MONTHLY and FREE,
                    // these cases add PrintActiveProtection whatever the protection state.
                    case XDProducts.STANDARD:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        // PrintReceipt and ManageTicket are the first codes that differ from the
                        // START list. They sit between AllMandatories and PrintCartao in STANDARD,
                        // PROFESSIONAL, ANNUALFREE, ANNUAL, ENTERPRISE, LITESOLUTION and DRIVER,
                        // and appear in none of START, MONTHLY or FREE.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        // StudentUserSelfService and TechnicalUserSelfService are added as a pair
                        // here and in every larger case of both switches. The first switch gives
                        // them only to the 32-, 33- and 37-code cases.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        // This add is unconditional, so STANDARD keeps PrintActiveProtection even
                        // after IsActiveProtectionExpired turns true, while START, MONTHLY and
                        // FREE lose it. The shared block below still depends on the flag, so an
                        // expired STANDARD licence keeps this code but does not get
                        // BackupMultipleDb or the other extras.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        // SocialAccTechTeam sits here, after SOCIAL_TABLEDATA, whereas START adds
                        // it right after SocialCombatDelinquency. The position of a code in the
                        // result therefore varies with the product. The Exists checks below look
                        // codes up by value and do not depend on position.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        // FaceRecognationModules is a separate enum member from FaceRecognation,
                        // which only the shared block adds, for lines other than START. The Exists
                        // checks there compare integer values, so they treat the two as one code
                        // only if the enum gives them the same number.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        // SocialAssistanceTeam closes STANDARD. It is the one code that ANNUALFREE
                        // below does not carry, which makes ANNUALFREE a 32-code case.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        // After this break the STANDARD list holds 34 entries. With protection
                        // active, XDProgramLine other than START and IsDemo false, the shared
                        // block adds six more, for 40. If IsDemo is also true, the four demo codes
                        // bring it to 44, before any tester codes.
                        break;
                    // MONTHLY mirrors START code for code, including the conditional
                    // PrintActiveProtection. It yields 22 entries with protection expired and 23
                    // with it active, before the shared block.
                    case XDProducts.MONTHLY:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        // Same condition as in START: once IsActiveProtectionExpired is true,
                        // MONTHLY drops this code, while the STANDARD-style cases keep it.
                        if (!SolroMex.IsActiveProtectionExpired)
                            Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        // MONTHLY and START produce the same result in this branch. Because each
                        // case holds its own copy of the list, a change to START's list does not
                        // reach MONTHLY.
                        break;
                    // PROFESSIONAL here gets the full 33-code list plus PrintIdList. In the else
                    // branch the same enum value gets only ConnectionPartitioning and PrintRecibo.
                    // The program line test above decides which applies, not the product.
                    case XDProducts.PROFESSIONAL:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        // As in STANDARD, PrintActiveProtection does not depend on
                        // IsActiveProtectionExpired here, so an expired PROFESSIONAL licence on
                        // this line still carries it.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        // After this break PROFESSIONAL holds 34 entries with the same content and
                        // order as STANDARD, so in this catalogue the two products get identical
                        // results from this method.
                        break;
                    // ANNUALFREE follows the STANDARD list but stops at JobSchedule, leaving out
                    // SocialAssistanceTeam, and yields 33 entries with PrintIdList. No later step
                    // adds SocialAssistanceTeam, so an ANNUALFREE result on this line never
                    // contains it.
                    case XDProducts.ANNUALFREE:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        // PrintActiveProtection is unconditional in ANNUALFREE too. FREE further
                        // below follows the START list and adds this code only while protection is
                        // active.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        // JobSchedule is the last code for ANNUALFREE. ANNUAL, next, continues
                        // with SocialAssistanceTeam.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        break;
                    // ANNUAL repeats the 33-code STANDARD list. It yields 34 entries with
                    // PrintIdList, one more than ANNUALFREE.
                    case XDProducts.ANNUAL:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        // SocialAssistanceTeam is the only code that separates ANNUAL from
                        // ANNUALFREE in this method. Without it the two cases would produce the
                        // same result.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        break;
                    // FREE follows the START list exactly: the twelve base codes, nine print and
                    // social codes, and a conditional PrintActiveProtection. That gives 22 or 23
                    // entries with PrintIdList.
                    case XDProducts.FREE:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        // For FREE, expired protection withholds this code. START, MONTHLY and
                        // FREE are the only cases in either switch that test
                        // IsActiveProtectionExpired themselves.
                        if (!SolroMex.IsActiveProtectionExpired)
                            Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        break;
                    // ENTERPRISE carries the same 33 codes as STANDARD, PROFESSIONAL and ANNUAL.
                    // Unlike ANNUALENTERPRISE in the else branch, it does not add MDHelpers or the
                    // other three codes of that group.
                    case XDProducts.ENTERPRISE:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        break;
                    // LITESOLUTION takes the 33-code STANDARD list and appends MDHelpers,
                    // ExportRedesDuplicates, PrintMDHelpers and ActivationDb, giving 37 codes, or
                    // 38 entries with PrintIdList.
                    case XDProducts.LITESOLUTION:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        // These four codes are also what the IsDemo block adds after the switches.
                        // For LITESOLUTION they are already present, so that block's Exists checks
                        // find them and add nothing, and each code stays single.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.MDHelpers).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportRedesDuplicates).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMDHelpers).ToString()));
                        // ActivationDb closes the group of four. The same four appear in this
                        // order in DRIVER and, in the else branch, in ANNUALENTERPRISE,
                        // EVALPROFESSIONAL and a non-Perpetual MONTHLYENTERPRISE.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ActivationDb).ToString()));
                        break;
                    // DRIVER carries the same 37 codes as LITESOLUTION in the same order, so both
                    // give 38 entries with PrintIdList before the shared additions.
                    case XDProducts.DRIVER:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        // As in LITESOLUTION, these four codes mean the later IsDemo block adds
                        // nothing for DRIVER, whatever the demo flag.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.MDHelpers).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportRedesDuplicates).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMDHelpers).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ActivationDb).ToString()));
                        break;
                    // RESELLER shares one empty section with EVAL and EVALPROFESSIONAL. C# allows
                    // stacked labels on a section, and all three leave the list holding only
                    // PrintIdList.
                    case XDProducts.RESELLER:
                    // EVAL has an empty section here but a 45-code list in the else branch, so its
                    // result rests entirely on the program line test.
                    case XDProducts.EVAL:
                    // EVALPROFESSIONAL behaves the same way: nothing in this branch, and 53 codes
                    // in the else branch.
                    case XDProducts.EVALPROFESSIONAL:
                        // This break ends the shared empty section. These three products then get
                        // further codes only from the shared block and the tester block below.
                        break;
                }
            }
            else
            {
                // The else branch covers every program line whose integer value is not 999999999.
                // Nothing is added before this switch, so PrintIdList appears only in the cases
                // that list it. Products this switch does not name, such as START, STANDARD or
                // RESELLER, reach the shared block with an empty list.
                switch (product)
                {
                    // ANNUALSVC yields 45 codes. It holds the method's only PrintEmails and has
                    // PrintActiveProtection, SocialAccTechPedagogical, FaceRecognationModules and
                    // ReportDocuments. Unlike ANNUALBASIC, it has no PrintHealthCard, JobSchedule,
                    // PrintIdList, SocialAssistanceTeam or SocialAccEducTeam.
                    case XDProducts.ANNUALSVC:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        // In this switch SocialAccTechTeam follows BillNoGeneration, and
                        // AllMandatories comes much later, so the base codes are ordered
                        // differently from the first switch. The Exists lookups below go by value
                        // and are not affected by order.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        // PrintPauta, FiltersPersonality, AttendanceDay, SearchOptions,
                        // IntegrationHG, PrintExtract, AtendimentoDiario, GestaoFichas,
                        // PrintCALDiarioDetalhado and PrintCartaoCantina appear in every case of
                        // this switch except PROFESSIONAL. No case of the first switch has any of
                        // them.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintPauta).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FiltersPersonality).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AttendanceDay).ToString()));
                        // PrintReport falls inside that run in this switch, while the first
                        // switch's cases add it after PrintActiveProtection. It is one of the few
                        // codes both catalogues share outside the base group.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SearchOptions).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.IntegrationHG).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintExtract).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AtendimentoDiario).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.GestaoFichas).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCALDiarioDetalhado).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartaoCantina).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        // PrintMail appears in every case of this switch except PROFESSIONAL and
                        // in no case of the first switch.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMail).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        // PrintEmails is a different member from PrintMail, added a few codes
                        // earlier. ANNUALSVC is the only case that adds it, so removing it here
                        // would drop it from every result.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEmails).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        // ExportMDFW is distinct from ImportMDFW at the top of the case. The first
                        // switch never adds ExportMDFW, so only products of this branch can get
                        // it.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        // This branch adds PrintActiveProtection unconditionally, because no case
                        // here tests IsActiveProtectionExpired. ANNUALBASIC, MONTHLYBASIC and
                        // PROFESSIONAL leave it out altogether.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechPedagogical).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        // ReportDocuments is the last of ANNUALSVC's 45 codes. After this break
                        // the shared block may add up to ten more, none of which this case lists
                        // by name, before any tester codes.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ReportDocuments).ToString()));
                        break;
                    // ANNUALBASIC yields 45 codes, and MONTHLYBASIC below carries the same list.
                    // Compared with ANNUALSVC it adds PrintHealthCard, JobSchedule, PrintIdList,
                    // SocialAssistanceTeam and SocialAccEducTeam. It lacks PrintActiveProtection,
                    // SocialAccTechPedagogical, FaceRecognationModules, ReportDocuments and
                    // PrintEmails.
                    case XDProducts.ANNUALBASIC:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintPauta).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FiltersPersonality).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AttendanceDay).ToString()));
                        // PrintHealthCard appears in every case of this switch except ANNUALSVC
                        // and PROFESSIONAL, and never in the first switch.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintHealthCard).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SearchOptions).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.IntegrationHG).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintExtract).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AtendimentoDiario).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.GestaoFichas).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCALDiarioDetalhado).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartaoCantina).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMail).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        // In this branch PrintIdList is not added before the switch, so each case
                        // that includes it lists it itself. ANNUALSVC and PROFESSIONAL do not list
                        // it, and their results lack it.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintIdList).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        // Without PrintActiveProtection in its list, an ANNUALBASIC result can
                        // gain the backup and restore extras while protection is active but never
                        // carries PrintActiveProtection itself.
                        break;
                    // ANNUALPROFESSIONAL is the ANNUALBASIC list plus PrintActiveProtection,
                    // SocialAccTechPedagogical, FaceRecognationModules and ReportDocuments, 49
                    // codes in all. DEVELOPER and MONTHLYPROFESSIONAL carry the same 49.
                    case XDProducts.ANNUALPROFESSIONAL:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintPauta).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FiltersPersonality).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AttendanceDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintHealthCard).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SearchOptions).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.IntegrationHG).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintExtract).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AtendimentoDiario).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.GestaoFichas).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCALDiarioDetalhado).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartaoCantina).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMail).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintIdList).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        // Here and in the rest of this switch, PrintActiveProtection does not
                        // depend on the protection flag, so ANNUALPROFESSIONAL keeps it after
                        // expiry.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechPedagogical).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        // ReportDocuments is shared by ANNUALSVC and every 49- and 53-code case of
                        // this switch. Neither BASIC case has it, and neither does EVAL.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ReportDocuments).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        break;
                    // DEVELOPER carries the same 49 codes in the same order as ANNUALPROFESSIONAL,
                    // so in this method the two products give identical results. It is named only
                    // in this switch, so DEVELOPER on the 999999999 line gets just PrintIdList.
                    case XDProducts.DEVELOPER:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintPauta).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FiltersPersonality).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AttendanceDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintHealthCard).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SearchOptions).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.IntegrationHG).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintExtract).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AtendimentoDiario).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.GestaoFichas).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCALDiarioDetalhado).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartaoCantina).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMail).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintIdList).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechPedagogical).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ReportDocuments).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        break;
                    // In this branch PROFESSIONAL receives only ConnectionPartitioning and
                    // PrintRecibo, and no other case in the method adds either code. None of the
                    // base codes come with it.
                    case XDProducts.PROFESSIONAL:
                        // With protection active, a line other than START and IsDemo false, a
                        // PROFESSIONAL result here grows from 2 to 8 codes: 2, plus 3 backup
                        // codes, plus 3 line codes. With protection expired and the tester flag
                        // off it stays at 2.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ConnectionPartitioning).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintRecibo).ToString()));
                        // PrintRecibo is a separate member from PrintReceipt, which the other full
                        // cases add, so a PROFESSIONAL result here does not contain PrintReceipt.
                        break;
                    // MONTHLYBASIC repeats ANNUALBASIC code for code, 45 in all, including
                    // PrintIdList and without PrintActiveProtection.
                    case XDProducts.MONTHLYBASIC:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintPauta).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FiltersPersonality).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AttendanceDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintHealthCard).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SearchOptions).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.IntegrationHG).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintExtract).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AtendimentoDiario).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.GestaoFichas).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCALDiarioDetalhado).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartaoCantina).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMail).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        // In each case of this switch that has PrintIdList, it sits after
                        // JobSchedule. In the first switch it is always the first entry, added
                        // before the case runs.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintIdList).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        break;
                    // MONTHLYPROFESSIONAL matches ANNUALPROFESSIONAL and DEVELOPER: 49 codes with
                    // an unconditional PrintActiveProtection.
                    case XDProducts.MONTHLYPROFESSIONAL:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintPauta).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FiltersPersonality).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AttendanceDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintHealthCard).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SearchOptions).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.IntegrationHG).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintExtract).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AtendimentoDiario).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.GestaoFichas).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCALDiarioDetalhado).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartaoCantina).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMail).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintIdList).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        // MONTHLYPROFESSIONAL keeps PrintActiveProtection whatever the protection
                        // flag says, while MONTHLYBASIC leaves it out. The two monthly results
                        // therefore differ by this code and by SocialAccTechPedagogical,
                        // FaceRecognationModules and ReportDocuments.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechPedagogical).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ReportDocuments).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        break;
                    // ANNUALENTERPRISE is the 49-code professional list plus MDHelpers,
                    // ExportRedesDuplicates, PrintMDHelpers and ActivationDb, 53 codes in all.
                    // EVALPROFESSIONAL carries the same 53.
                    case XDProducts.ANNUALENTERPRISE:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintPauta).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FiltersPersonality).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AttendanceDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintHealthCard).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SearchOptions).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.IntegrationHG).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintExtract).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AtendimentoDiario).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.GestaoFichas).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCALDiarioDetalhado).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartaoCantina).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMail).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintIdList).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechPedagogical).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ReportDocuments).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        // These four are added here without any condition. MONTHLYENTERPRISE adds
                        // the same four only when the business model is not Perpetual.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.MDHelpers).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportRedesDuplicates).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMDHelpers).ToString()));
                        // With these four present, the IsDemo block below adds nothing for
                        // ANNUALENTERPRISE. For a demo with active protection on a line other than
                        // START, the result is 53 + 3 + 3 = 59 entries before any tester codes.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ActivationDb).ToString()));
                        break;
                    // MONTHLYENTERPRISE starts with the same 49 codes as ANNUALENTERPRISE and adds
                    // the group of four only when BusinessModel is not Perpetual. It therefore
                    // yields 49 or 53 codes.
                    case XDProducts.MONTHLYENTERPRISE:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintPauta).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FiltersPersonality).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AttendanceDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintHealthCard).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SearchOptions).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.IntegrationHG).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintExtract).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AtendimentoDiario).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.GestaoFichas).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCALDiarioDetalhado).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartaoCantina).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMail).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintIdList).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechPedagogical).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ReportDocuments).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        // This is the only place in the method that reads BusinessModel. A
                        // Perpetual model stops at 49 codes here, though the IsDemo block can
                        // still add the same four later if protection is active.
                        if (SolroMex.BusinessModel != XDBusinessModels.Perpetual)
                        {
                            // The four are added as a unit, in the order MDHelpers,
                            // ExportRedesDuplicates, PrintMDHelpers, ActivationDb. That matches
                            // the other cases and the demo block.
                            Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.MDHelpers).ToString()));
                            Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportRedesDuplicates).ToString()));
                            Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMDHelpers).ToString()));
                            Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ActivationDb).ToString()));
                        }
                        // For MONTHLYENTERPRISE with a Perpetual model, IsDemo true and protection
                        // active, the demo block supplies the four codes. The final set then
                        // matches the non-Perpetual one, though those codes sit after the backup
                        // and line codes in the list.
                        break;
                    // EVAL carries 45 codes: the ANNUALBASIC list without ShowDataBases, with
                    // PrintActiveProtection added at the end. In the first branch the same product
                    // gets only PrintIdList.
                    case XDProducts.EVAL:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintPauta).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FiltersPersonality).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AttendanceDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintHealthCard).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SearchOptions).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.IntegrationHG).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintExtract).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AtendimentoDiario).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.GestaoFichas).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCALDiarioDetalhado).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartaoCantina).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMail).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        // In the BASIC cases ShowDataBases follows PrintIdList. EVAL and
                        // PROFESSIONAL are the only cases of this switch without it.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintIdList).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        // PrintActiveProtection comes last here, whereas elsewhere it follows
                        // ShowDataBases. Position does not affect the Exists checks, which search
                        // by value.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        break;
                    // EVALPROFESSIONAL matches ANNUALENTERPRISE: 53 codes including the group of
                    // four. In this branch it therefore gets four more codes than
                    // ANNUALPROFESSIONAL.
                    case XDProducts.EVALPROFESSIONAL:
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ImportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupDB).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarMonth).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarWeek).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.CalendarUrbanCenter).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AgendaTeacher).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ClassroomBooking).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BillNoGeneration).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintPauta).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FiltersPersonality).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AttendanceDay).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintHealthCard).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReport).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SearchOptions).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.IntegrationHG).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintExtract).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AtendimentoDiario).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.GestaoFichas).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCALDiarioDetalhado).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartaoCantina).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.AllMandatories).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintReceipt).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageTicket).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCartao).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintEnvelopes).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintFichaAluno).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMail).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintAdditional).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintCardapio).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.WorkFlowDep).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialCombatDelinquency).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.StudentUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.TechnicalUserSelfService).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportMDFW).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintLabels).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.JobSchedule).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintIdList).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ShowDataBases).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintActiveProtection).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccTechPedagogical).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAssistanceTeam).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_TABLEDATA).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognationModules).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ReportDocuments).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialAccEducTeam).ToString()));
                        // As with ANNUALENTERPRISE, these four mean the later demo additions find
                        // existing codes and add nothing.
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.MDHelpers).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportRedesDuplicates).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMDHelpers).ToString()));
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ActivationDb).ToString()));
                        // After this break no case code runs again. The remaining steps depend
                        // only on the flags, not on which product was passed.
                        break;
                }
            }
            // The shared additions run for both branches and every product, but only while
            // IsActiveProtectionExpired is false. Each code here is added only if no entry already
            // parses to the same integer, so a code a product case listed is not duplicated. Each
            // Exists call scans the whole list.
            if (!SolroMex.IsActiveProtectionExpired)
            {
                // BackupMultipleDb, BackupSpecificDbs and RestoreBackup are the three codes every
                // product gains while protection is active. No case list above names them, so
                // these three lines add a new entry for every product.
                if (!Licensedmodules.Exists(x => Convert.ToInt32(x.Code) == (int)LicenseModules.BackupMultipleDb))
                    Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupMultipleDb).ToString()));
                // The predicate parses each entry's Code with Convert.ToInt32. Every entry was
                // created in this method from an integer's decimal text, so the comparison is
                // between numbers rather than strings.
                if (!Licensedmodules.Exists(x => Convert.ToInt32(x.Code) == (int)LicenseModules.BackupSpecificDbs))
                    Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BackupSpecificDbs).ToString()));
                // RestoreBackup is checked again in the tester block. A beta tester with active
                // protection already has it from here, while one with expired protection does not.
                if (!Licensedmodules.Exists(x => Convert.ToInt32(x.Code) == (int)LicenseModules.RestoreBackup))
                    Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.RestoreBackup).ToString()));
                // This test compares with the named member START, unlike the numeric test at the
                // top. The three codes below go to every other program line, in either branch,
                // while protection is active.
                if (SolroMex.XDProgramLine != XDProgLine.START)
                {
                    // SOCIAL_DTDRESP appears in no product case, so it comes only from here, only
                    // while protection is active, and only on a line other than START.
                    if (!Licensedmodules.Exists(x => Convert.ToInt32(x.Code) == (int)LicenseModules.SOCIAL_DTDRESP))
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SOCIAL_DTDRESP).ToString()));
                    // FaceRecognation is compared by value with the entries already present,
                    // including any FaceRecognationModules from the product case. It is skipped
                    // only if its number equals one already in the list.
                    if (!Licensedmodules.Exists(x => Convert.ToInt32(x.Code) == (int)LicenseModules.FaceRecognation))
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.FaceRecognation).ToString()));
                    // SocialMinimalLevels completes the set of three. On a START line none of the
                    // three are added, even with protection active.
                    if (!Licensedmodules.Exists(x => Convert.ToInt32(x.Code) == (int)LicenseModules.SocialMinimalLevels))
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.SocialMinimalLevels).ToString()));
                }
                // IsDemo is tested only inside the protection block, so a demo with expired
                // protection gets none of the four codes below. For products whose case already
                // lists them, such as LITESOLUTION, DRIVER, ANNUALENTERPRISE and EVALPROFESSIONAL,
                // the checks find them and nothing is added.
                if (SolroMex.IsDemo)
                {
                    // For a demo ANNUALPROFESSIONAL with active protection on a line other than
                    // START, the count runs 49 from the case, plus 3 backup codes, plus 3 line
                    // codes, plus these 4, for 59 entries.
                    if (!Licensedmodules.Exists(x => Convert.ToInt32(x.Code) == (int)LicenseModules.MDHelpers))
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.MDHelpers).ToString()));
                    // Each of the four is guarded on its own, so a list holding only some of them
                    // gains just the missing ones, and an existing entry is never duplicated.
                    if (!Licensedmodules.Exists(x => Convert.ToInt32(x.Code) == (int)LicenseModules.ExportRedesDuplicates))
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ExportRedesDuplicates).ToString()));
                    if (!Licensedmodules.Exists(x => Convert.ToInt32(x.Code) == (int)LicenseModules.PrintMDHelpers))
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.PrintMDHelpers).ToString()));
                    // ActivationDb ends the demo group. The order matches the product cases, so a
                    // demo result lists these four in the same relative order as an enterprise
                    // result.
                    if (!Licensedmodules.Exists(x => Convert.ToInt32(x.Code) == (int)LicenseModules.ActivationDb))
                        Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ActivationDb).ToString()));
                }
            }
            // The tester block runs whatever the product, branch or protection state, and it reads
            // GlobalVars rather than SolroMex. It is the only path by which a result with expired
            // protection can hold RestoreBackup.
            if (GlobalVars.IsBetaTester)
            {
                // BetaTest, Debug and Permissions are added without an Exists check. No earlier
                // step adds them, so each appears once per call.
                Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.BetaTest).ToString()));
                Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.Debug).ToString()));
                Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.Permissions).ToString()));
                // RestoreBackup is the one tester code that may already be present, from the
                // protection block, so it alone is guarded. For a tester with active protection
                // this line adds nothing.
                if (!Licensedmodules.Exists(x => Convert.ToInt32(x.Code) == (int)LicenseModules.RestoreBackup))
                    Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.RestoreBackup).ToString()));
                // ManageNotification is added unguarded, like the other tester codes. For example,
                // RESELLER on the 999999999 line with expired protection and the tester flag on
                // ends with six entries: PrintIdList, BetaTest, Debug, Permissions, RestoreBackup
                // and ManageNotification.
                Licensedmodules.Add(new Module(Convert.ToInt32(LicenseModules.ManageNotification).ToString()));
            }
            // No sorting or final deduplication step runs. The order follows the steps above, with
            // product codes first and tester codes last.
            return Licensedmodules;
        }
    }
}
