/*
 * Stores a user variable's name, value and type as a configuration entry. Id is always "USERVARS"
 * and SecondaryId is the name. Serialize writes the object to JSON with Json.NET, and Deserialize
 * reads such JSON back into this instance's fields.
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class UserVarsBE : IConfig
    {
        #region Propriedades
        private string _name;
        private string _value;
        private UserVarType _type;


        #endregion Propriedades
        #region Metodos
        public UserVarsBE()
        {
            
        } 
        
        #endregion Metodos
        #region IConfig Interface
        public string Id
        {
            get { return "USERVARS"; }
        }

        /// <summary>
        /// Throws NullReferenceException while the name is null. Serialize reads this property as
        /// well, so it also needs a name.
        /// </summary>
        public string SecondaryId
        {
            get { return _name.ToString(); }
        }

        public string Serialize()
        {
            if (this != null)
                return JsonConvert.SerializeObject(this);
            else
                return "";
        }
        /// <summary>
        /// Returns false and leaves the fields unchanged for malformed JSON or a null result, such
        /// as the text "null". Otherwise it copies name, value and type and returns true.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            UserVarsBE tVar;
            try
            {
                tVar = JsonConvert.DeserializeObject<UserVarsBE>(objectString);
            }
            catch (Exception)
            {
                return false;
            }
            if (tVar != null)
            {
                _name = tVar.Name;
                _value = tVar.Value;
                _type = tVar.Type;
                return true;
            }
            else
                return false;
        }
       #endregion IConfig Interface
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public UserVarType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }
        public UserVarsBE Clone()
        {
            return this.MemberwiseClone() as UserVarsBE;
        }
    
    }
}
