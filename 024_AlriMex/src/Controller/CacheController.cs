/*
 * Lazily creates one shared CacheController on first access to Singleton; the class has no other
 * state or behaviour.
 */
using AlriMex;
using AlriMex.View;

namespace AlriMex.Controller {
	public class CacheController
	{
		private static CacheController instance;

		private CacheController()
		{
		}

		public static CacheController Singleton
		{
			get
			{
				if (instance == null)
				{
					instance = new CacheController();
				}
				return instance;
			}
		}
	}
}
