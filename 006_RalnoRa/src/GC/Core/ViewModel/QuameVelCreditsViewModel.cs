/*
 * Loads SMS credit data for binding. The constructor calls LoadCredits, which checks the account
 * through a new SmsManager, requests the credits and keeps the first AvailableCreditsInfo entry,
 * raising a change notice. A failed check or request returns false and keeps the previous value.
 */
using System.Linq;
using RalnoRa.Business.SMS;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    public class QuameVelCreditsViewModel : BindableBase
    {
        private AvailableCreditsInfo _availableCreditsInfo;

        public QuameVelCreditsViewModel()
        {
            LoadCredits();
        }

        public AvailableCreditsInfo AvailableCreditsInfo => _availableCreditsInfo;

        public bool LoadCredits() 
        {
            var smsManager = new SmsManager();				
            if (smsManager.CheckAccount())
            {
                var smsCreditsResponse = smsManager.GetCredits();
                if (smsCreditsResponse.Success)
                {
                    // ElementAt(0) throws if a successful response holds no entries.
                    this._availableCreditsInfo = smsCreditsResponse.AvailableCreditsInfo.ElementAt(0);
                    RaisePropertyChanged(nameof(AvailableCreditsInfo));
                    return true;
                }
                else
                    return false;
            }
			return false;			
        }
    }
		
}
