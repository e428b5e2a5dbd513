/*
 * Forwards insert, update, delete, single select and full listing of load and unload places to
 * static Db methods. GetInstance hands out one lazily created shared instance. The LoadUnloadPlace
 * property or the one-argument constructor can attach a record to an instance, which the data
 * methods do not read.
 */
namespace RalnoRa.Business
{
    using System.Collections.Generic;

    using RalnoRa.Data;
    using RalnoRa.Entities;

    public class LoadUnloadPlaceBO
    {
        /// <summary>
        /// Public shared instance, created on the first GetInstance call.
        /// </summary>
        public static LoadUnloadPlaceBO _instance;

        private LoadUnloadPlaceBE _loadUnloadPlace;

        public static LoadUnloadPlaceBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new LoadUnloadPlaceBO();
            }
            return _instance;
        }

        public LoadUnloadPlaceBO()
        {
        }

        public LoadUnloadPlaceBO(LoadUnloadPlaceBE loadUnloadPlace)
        {
            this._loadUnloadPlace = loadUnloadPlace;
        }

        public LoadUnloadPlaceBE LoadUnloadPlace
        {
            get
            {
                return _loadUnloadPlace;
            }
            set
            {
                _loadUnloadPlace = value;
            }
        }

        public int DbInsert(LoadUnloadPlaceBE loadUnloadPlace)
        {
            return Db.LoadUnloadPlaceInsert(loadUnloadPlace);
        }

        public int DbUpdate(LoadUnloadPlaceBE loadUnloadPlace)
        {
            return Db.LoadUnloadPlaceUpdate(loadUnloadPlace);
        }

        public int DbDelete(LoadUnloadPlaceBE loadUnloadPlace)
        {
            return Db.LoadUnloadPlaceDelete(loadUnloadPlace);
        }

        public LoadUnloadPlaceBE DbSelect(int loadUnloadPlaceId)
        {
            return Db.LoadUnloadPlaceSelect(loadUnloadPlaceId);
        }

        /// <summary>
        /// Returns whatever list Db builds, without copying or filtering it here.
        /// </summary>
        public List<LoadUnloadPlaceBE> DbSelectAll()
        {
            return Db.LoadUnloadPlaceSelectAll();
        }
    }
}
