/*
 * Loads a skin's settings from a "skin.cfg" XML file in the current skin folder and keeps the
 * result on one shared instance obtained through GetInstance. LoadSkin switches the folder setting
 * to "Base" when the current skin folder does not exist, then hands the config path to
 * GenerateSkinBE. GenerateSkinBE deserializes the file. If the file is missing or cannot be read,
 * it builds a default skin and writes it out through SaveSkin, which also makes that skin the
 * current SkinBE.
 */
using System;
using RalnoRa.Utils;

namespace XRest
{
	/// <summary>
	/// Skin GC
	/// </summary>
	public class SkinBO
	{
		/// <summary>
		/// Single shared instance, created on the first GetInstance call.
		/// </summary>
		private static SkinBO _instance;
        private SkinBE skinBE;

        #region Methods

        /// <summary>
        /// GetInstance
        /// </summary>
        public static SkinBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new SkinBO();
            }
            return _instance;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Get and Set SkinBE
        /// </summary>
        public SkinBE SkinBE
        {
            get { return skinBE; }
            set { skinBE = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Load skin
        /// </summary>
        public void LoadSkin() 
        {
            if (!System.IO.Directory.Exists(Constant.PathCurrentSkin))
            {
                // Set before the config path is built on the next statement, so the load falls
                // back to the Base folder whenever the current skin folder is absent.
                Constant.CurrentSkinFolder = "Base";
            }
            SkinBE = GenerateSkinBE(Constant.PathCurrentSkin + "skin.cfg");
        }

        /// <summary>
        /// Generate skin config file
        /// </summary>
        /// <param name="pathConfigFile">path skin config file</param>
        public SkinBE GenerateSkinBE(String pathConfigFile)
        {
            SkinBE skin = null;
            if (System.IO.File.Exists(pathConfigFile))
            {
                try
                {
                    skin = Serialize.DeserializeFromXML<SkinBE>(pathConfigFile);
                    skin.SkinPath = pathConfigFile;
                }
                catch (Exception)
                {
                    // A read or parse failure is handled like a null result, leading to the
                    // default skin below.
                    skin = null;
                }

                // Covers both a failed read and a deserializer that returned null.
                if (skin == null)
                {
                    skin = new SkinBE("Base", "Default Author");
                    skin.SkinPath = pathConfigFile;
                    // Overwrites the unreadable file with the default skin and, through SaveSkin,
                    // makes it the current SkinBE.
                    SaveSkin(skin);
                }
            }
            else
            {
                skin = new SkinBE("Base", "Default Author");
                skin.SkinPath = pathConfigFile;
                SaveSkin(skin);
            }
            return skin;
        }

        /// <summary>
        /// Save skin
        /// </summary>
        public void SaveSkin(SkinBE skin)
        {
            // Assigned before writing, so SkinBE already refers to the new skin even if the write
            // that follows throws.
            this.SkinBE = skin;
            Console.WriteLine(this.SkinBE.SkinPath);
            Serialize.SerializeToXML<SkinBE>(SkinBE.SkinPath, SkinBE);
        }

        #endregion
    }
}
