namespace RalnoRa.Business
{
    public static class ItemDetailAdditionFlagsExtensions
    {
        /// <summary>True when every bit of <paramref name="flag"/> is set; none is never set.</summary>
        public static bool CheckFlag(this ItemDetailAdditionFlags flags, ItemDetailAdditionFlags flag)
        {
            return flag != ItemDetailAdditionFlags.none && (flags & flag) == flag;
        }
    }
}
