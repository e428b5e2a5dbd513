/*
 * Pass-through business object for load/unload places. Insert, update, delete, select by id and
 * select-all forward directly to static Db methods and return their results. GetInstance lazily
 * builds one shared instance, and the LoadUnloadPlace property just stores an entity that none of
 * the methods consult.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class LoadUnloadPlaceBO
    {
        #region "Members"

        private LoadUnloadPlaceBE _loadUnloadPlace;
        /// <summary>
        /// This field is public, so outside code can read or replace the instance that GetInstance
        /// hands out. A new instance is created only while it is null.
        /// </summary>
        public static LoadUnloadPlaceBO _instance;
        #endregion

        #region "Constructors"

        public LoadUnloadPlaceBO()
        {

        }

        public LoadUnloadPlaceBO(LoadUnloadPlaceBE loadUnloadPlace)
        {
            _loadUnloadPlace = loadUnloadPlace;
        }
        #endregion

        public static LoadUnloadPlaceBO GetInstance()
		{
			if (LoadUnloadPlaceBO._instance == null)
			{
				LoadUnloadPlaceBO._instance = new LoadUnloadPlaceBO();
			}
			return LoadUnloadPlaceBO._instance;
		}
        #region "Properties"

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
        /// Returns the list exactly as the Db layer builds it, with no filtering or copying here.
        /// </summary>
        public List<LoadUnloadPlaceBE> DbSelectAll()
        {
            return Db.LoadUnloadPlaceSelectAll();
        }
        #endregion
    }
}
