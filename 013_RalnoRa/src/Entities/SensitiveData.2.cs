namespace RalnoRa.Entities
{
    public partial class SensitiveData
    {
        /// <summary>
        /// The field has a sensitivity level set.
        /// </summary>
        public bool IsSensitiveData(string prop)
        {
            return GetSensitiveLevel(prop) > 0;
        }
    }
}
