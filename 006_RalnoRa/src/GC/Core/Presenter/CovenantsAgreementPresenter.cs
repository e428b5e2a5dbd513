/*
 * Manages covenant agreements for either one customer or the global set, keeping a cached list
 * that the view navigates by index and that Save and Delete update after the provider succeeds.
 * The constructor chosen fixes global mode, which only affects GetAll; the cache is filled lazily
 * by GetCustomerCovenantAgreements, eagerly by LoadCovenantsAgreementList or by setting
 * CurrentCustomerKeyId. Deletes pass through a permission check and up to three confirmation
 * prompts. GetNewNextDate computes the next processing date from an agreement's periodicity, and
 * UpdateNextProcessDate persists it and makes it the new base for the next computation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Presenter
{
    public class CovenantsAgreementPresenter : PresenterBase<CovenantsAgreement>
    {
        private bool _isGlobal;
        private string _customerKeyId;
        private CovenantsAgreementProvider _provider = new CovenantsAgreementProvider();
        private List<CovenantsAgreement> _covenantsAgreementList = new List<CovenantsAgreement>();
        /// <summary>
        /// When true, assigning CurrentCustomerKeyId immediately refills the cache for the new
        /// customer; when false the cache is only emptied.
        /// </summary>
        private bool _reloadAgreementListOnCurrentCustomerKeyIdChanged = true;

        public CovenantsAgreementPresenter(string customerKeyId)
        {
            _isGlobal = false;
            _customerKeyId = customerKeyId;
        }

        public CovenantsAgreementPresenter()
        {
            _isGlobal = true;
        }

        public void LoadCovenantsAgreementList()
        {
            _covenantsAgreementList = _provider.GetAllGlobals();
        }

        /// <summary>
        /// An empty cache counts as not loaded, so a customer with no agreements triggers a
        /// provider query on every call. If LoadCovenantsAgreementList ran first, the global list
        /// is returned here instead.
        /// </summary>
        public List<CovenantsAgreement> GetCustomerCovenantAgreements()
        {
            if (_covenantsAgreementList != null && _covenantsAgreementList.Count > 0)
            {
                return _covenantsAgreementList;
            }

            _covenantsAgreementList = _provider.GetCustomerCovenantAgreements(_customerKeyId);

            return _covenantsAgreementList;
        }

        /// <summary>
        /// Filters the cached list by ExtraReference and returns a new list, so changes to the
        /// result do not touch the cache; if the provider returns null the result is null.
        /// </summary>
        public List<CovenantsAgreement> GetCustomerCovenantAgreements(string extraReference)
        {
            if (_covenantsAgreementList != null && _covenantsAgreementList.Count > 0)
            {
                return _covenantsAgreementList.Where(x => x.ExtraReference == extraReference).ToList();
            }

            _covenantsAgreementList = _provider.GetCustomerCovenantAgreements(_customerKeyId);

            return _covenantsAgreementList?.Where(x => x.ExtraReference == extraReference).ToList();
        }

        public bool ReloadAgreementListOnCurrentCustomerKeyIdChanged
        {
            get
            {
                return _reloadAgreementListOnCurrentCustomerKeyIdChanged;
            }
            set
            {
                _reloadAgreementListOnCurrentCustomerKeyIdChanged = value;
            }
        }

        public string CurrentCustomerKeyId
        {
            get
            {
                return _customerKeyId;
            }
            set
            {
                _customerKeyId = value;

                // The list is emptied in place, so any reference earlier handed out by
                // GetEntityList or GetCustomerCovenantAgreements also becomes empty.
                if (_covenantsAgreementList != null)
                {
                    _covenantsAgreementList.Clear();
                }

                // A blank key or a disabled reload leaves the cache empty until the next
                // GetCustomerCovenantAgreements call loads it.
                if (_reloadAgreementListOnCurrentCustomerKeyIdChanged && !string.IsNullOrWhiteSpace(_customerKeyId))
                {
                    _covenantsAgreementList = _provider.GetCustomerCovenantAgreements(value);
                }
            }
        }

        /// <summary>
        /// Returns the cache itself, not a copy, so callers see later Save and Delete changes.
        /// </summary>
        public override List<CovenantsAgreement> GetEntityList(bool LoadFullData = false)
        {
            return _covenantsAgreementList;
        }

        /// <summary>
        /// After a successful provider save, a new agreement is appended to the cache and an
        /// existing one replaces the cached entry with the same Id; if none matches, the cache is
        /// left as is. Exceptions are written to the console and give false.
        /// </summary>
        public bool Save(CovenantsAgreement value, bool isNew, bool useGlobal)
        {
            try
            {
                if (_provider.Save(value, isNew, useGlobal))
                {
                    if (isNew)
                    {
                        _covenantsAgreementList.Add(value);
                    }
                    else
                    {
                        var place = _covenantsAgreementList.FindIndex(x => x.Id == value.Id);

                        if (place >= 0)
                        {
                            _covenantsAgreementList[place] = value;
                        }
                    }

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
        }

        /// <summary>
        /// Copying NextDate into NextDateOriginal after the provider update makes the saved date
        /// the starting point for the next GetNewNextDate call; if the update throws, the original
        /// stays unchanged.
        /// </summary>
        public bool UpdateNextProcessDate(CovenantsAgreement agreement)
        {
            try
            {
                _provider.UpdateNextProcessDate(agreement);

                agreement.NextDateOriginal = agreement.NextDate;

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                return false;
            }
        }

        public bool UpdateLastProcessDate(CovenantsAgreement agreement)
        {
            try
            {
                _provider.UpdateLastProcessDate(agreement);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                return false;
            }
        }

        /// <summary>
        /// Same cache update as the three-argument overload, without useGlobal; exceptions give
        /// false without being logged.
        /// </summary>
        public override bool Save(CovenantsAgreement value, bool isNew)
        {
            try
            {
                if (_provider.Save(value, isNew))
                {
                    if (isNew)
                    {
                        _covenantsAgreementList.Add(value);
                    }
                    else
                    {
                        var place = _covenantsAgreementList.FindIndex(x => x.Id == value.Id);

                        if (place >= 0)
                        {
                            _covenantsAgreementList[place] = value;
                        }
                    }

                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public override bool Delete(CovenantsAgreement value)
        {
            return Delete(value, false);
        }

        /// <summary>
        /// Flow: deny without permission; ask for confirmation only when the user's preferences
        /// request it; unless fromEntity, ask again when the agreement is assigned once or, with
        /// the count in the text, several times, and skip that prompt for zero; then delete and
        /// show a success or failure message. Any No answer or exception returns false.
        /// </summary>
        public bool Delete(CovenantsAgreement value, bool fromEntity)
        {
            try
            {
                if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(CovenantsAgreementGenericViewModel).Name + ".delete"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));

                    return false;
                }
                var result = MessageResult.Yes;

                if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    result = MessageDispatcher.Show(Language.Translate(32548), Language.Translate(32549), MessageButton.YesNo, MessageImage.Question);
                }
                if (result == MessageResult.Yes)
                {
                    if (!fromEntity)
                    {
                        int countAssigned = _provider.GetAssignedCount(value.Id);
                        if (countAssigned == 1)
                        {
                            result = MessageDispatcher.Show(Language.Translate(44860), Language.Translate(32549), MessageButton.YesNo, MessageImage.Question);
                        }
                        else if (countAssigned > 1)
                        {
                            result = MessageDispatcher.Show(string.Format(Language.Translate(44869), countAssigned), Language.Translate(32549), MessageButton.YesNo, MessageImage.Question);
                        }
                    }

                    if (result == MessageResult.Yes)
                    {
                        if (_provider.Delete(value, fromEntity))
                        {
                            // The cached entry is matched by CustomerCovenantAgreementId, unlike
                            // the other list updates, which match by Id.
                            var covenant = _covenantsAgreementList.FirstOrDefault(x => x.CustomerCovenantAgreementId == value.CustomerCovenantAgreementId);
                            if (covenant != null)
                            {
                                _covenantsAgreementList.Remove(covenant);
                            }

                            MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(32550));

                            return true;
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32290), Language.Translate(32551));
                        }
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes with fromEntity true and removes the matching cached entry by Id, with no
        /// permission check or prompt; returns the provider's result.
        /// </summary>
        public bool DeleteFromCustomerCovenant(CovenantsAgreement covenantsAgreement)
        {
            if (_provider.Delete(covenantsAgreement, true))
            {
                if (_covenantsAgreementList != null && _covenantsAgreementList.Count > 0)
                {
                    var i = _covenantsAgreementList.FindIndex(x => x.Id == covenantsAgreement.Id);

                    if (i >= 0)
                    {
                        _covenantsAgreementList.RemoveAt(i);
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads straight from the provider without touching the cache: globals in global mode,
        /// otherwise all agreements.
        /// </summary>
        public override IList GetAll(bool LoadFullData = false)
        {
            if (_isGlobal)
            {
                return _provider.GetAllGlobals();
            }

            return _provider.GetAll();
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((CovenantsAgreement)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((CovenantsAgreement)value);
        }

        /// <summary>
        /// Looks the agreement up by the string form of id.
        /// </summary>
        public override CovenantsAgreement GetEntity<Guid>(Guid id)
        {
            return _provider.Get(id.ToString());
        }

        /// <summary>
        /// Loads all document types and keeps only the sales ones.
        /// </summary>
        public List<XConfigDocumentsTypesBE> GetDocumentsTypesList()
        {
            return new DocumentTypeProvider().GetAll().Where(doc => doc.DocumentType == (int)EDocumentType.Sales).ToList();
        }

        /// <summary>
        /// Passes empty strings for both customer bounds to the provider.
        /// </summary>
        public List<CovenantsAgreement> GetCovenantsAgreementFiltered(DateTime processDate)
        {
            return _provider.GetAll(string.Empty, string.Empty, processDate);
        }

        public List<CovenantsAgreement> GetCovenantsAgreementFiltered(string customerInitial, string customerFinal, DateTime processDate)
        {
            return _provider.GetAll(customerInitial, customerFinal, processDate);
        }

        /// <summary>
        /// Sets ca.NextDate from NextDateOriginal according to PeriodicityType and returns true, or
        /// returns false when the agreement starts after processingDate, the type is not 1 to 4, or
        /// an exception is logged; processingDate is used only in that start check.
        /// </summary>
        public bool GetNewNextDate(CovenantsAgreement ca, DateTime processingDate)
        {
            try
            {
                if (ca.InitialDate.Date > processingDate.Date) return false;

                switch (ca.PeriodicityType)
                {
                    case 1:
                        int dw = 0;
                        // Type 1 treats PeriodicityValue as a weekday bitmask with bit 2^DayOfWeek
                        // (Sunday 1 through Saturday 64). dw starts at 0 so at least one day is
                        // always added, and the loop ends only when a set bit is hit; for a value
                        // of 10 (Monday and Wednesday) and an original on a Monday, Tuesday gives
                        // 4 and Wednesday gives 8, so NextDate lands on Wednesday. The copy keeps
                        // only whole seconds.
                        ca.NextDate = new DateTime(ca.NextDateOriginal.Year, ca.NextDateOriginal.Month, ca.NextDateOriginal.Day, ca.NextDateOriginal.Hour, ca.NextDateOriginal.Minute, ca.NextDateOriginal.Second);
                        while ((dw & ca.PeriodicityValue) == 0)
                        {
                            ca.NextDate = ca.NextDate.AddDays(1);
                            dw = (int)Math.Pow(2, (int)ca.NextDate.DayOfWeek);
                        }

                        return true;
                    case 2:
                        // Type 2 moves to the next multiple of PeriodicityValue weeks after
                        // InitialDate: with 2 weeks and an original 19 days after the start, 19/14
                        // truncates to 1, plus 1 gives 2, so NextDate is the start plus 28 days.
                        // If that passes FinalDate, NextDate is left unchanged but true is still
                        // returned.
                        var totalDiff = ca.NextDateOriginal.Subtract(ca.InitialDate);
                        var newTotalDiff = ((int)(totalDiff.TotalDays / (ca.PeriodicityValue * 7)) + 1) * (ca.PeriodicityValue * 7);
                        if (ca.InitialDate.AddDays(newTotalDiff) <= ca.FinalDate)
                        {
                            ca.NextDate = ca.InitialDate.AddDays(newTotalDiff);
                        }

                        return true;
                    case 3:
                        // Type 3 counts calendar months from InitialDate to NextDateOriginal,
                        // ignoring days, rounds down to a multiple of PeriodicityValue and adds
                        // one period: with 3 and a 7-month gap, 7/3*3 is 6, plus 3 gives 9, so
                        // NextDate is InitialDate plus 9 months.
                        int teoricalMonthsDiff = ((((ca.NextDateOriginal.Year - ca.InitialDate.Year) * 12) + ca.NextDateOriginal.Month) - ca.InitialDate.Month) / ca.PeriodicityValue * ca.PeriodicityValue;
                        teoricalMonthsDiff += ca.PeriodicityValue;
                        ca.NextDate = ca.InitialDate.AddMonths(teoricalMonthsDiff);

                        return true;
                    case 4:
                        // Type 4 simply adds PeriodicityValue years to the original date.
                        ca.NextDate = ca.NextDateOriginal.AddYears(ca.PeriodicityValue);

                        return true;

                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                return false;
            }

            return false;
        }

        public int GetCovenantsAgreementPlaceIndex(CovenantsAgreement covenantsAgreement)
        {
            return _covenantsAgreementList.FindIndex(x => x.Id == covenantsAgreement.Id);
        }

        /// <summary>
        /// Is -1 when the cache is empty.
        /// </summary>
        public int LastCovenantsAgreementIndex
        {
            get
            {
                return _covenantsAgreementList.Count - 1;
            }
        }
        /// <summary>
        /// Only the upper bound is checked; an index at or past the end yields null.
        /// </summary>
        public CovenantsAgreement GetCovenantsAgreementFromList(int currentIndex)
        {
            if (currentIndex < _covenantsAgreementList.Count)
            {
                return _covenantsAgreementList[currentIndex];
            }
            return null;
        }

        public HashSet<string> GetAllEntitiesWithGlobalCovenant(System.Guid id)
        {
            return _provider.GetAllEntitiesWithGlobalCovenant(id);
        }
    }
}
