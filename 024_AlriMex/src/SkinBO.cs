/*
 * Keeps one shared SkinBO that is created on first request and exposes a replaceable SkinBE
 * object.
 */
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using SkinBE = XRest.SkinBE;

namespace AlriMex
{
    public class SkinBO
    {
        private static SkinBO _instance;
        public static SkinBO GetInstance()
        {
            // Only the first call creates the instance; later calls return that same object.
            if (_instance == null)
            {
                _instance = new SkinBO();
            }
            return _instance;
        }
        public SkinBO()
        {

        }

        /// <summary>
        /// Each SkinBO starts with its own new SkinBE until the setter replaces it.
        /// </summary>
        private SkinBE skinBE = new SkinBE();
        public SkinBE SkinBE
        {
            get { return this.skinBE; }
            set { this.skinBE = value; }
        }
    }
}
