namespace RalnoRa.Entities
{
    public abstract class SchedulerCrmBE
    {

        int _schedulerId;
        string _color;
        string _displayName;
        int _crmId;

        protected SchedulerCrmBE()
        {
            
        }

        	#region KeyProperties

		

		public int SchedulerId
		{
			get { return _schedulerId; }
			set { _schedulerId = value; }
		}

		
		public string Color
		{
			get { return _color; }
			set { _color = value; }
		}

		
		public string DisplayName
		{
		    get {return _displayName;}
		    set {_displayName = value;}
		}

        public int CrmId
        {
            get { return _crmId; }
            set { _crmId = value; }
        }
		#endregion

	 }
}
