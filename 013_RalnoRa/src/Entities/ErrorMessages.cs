namespace RalnoRa.Entities
{
    /// <summary>
    /// Phrase ids of the messages of the AGT (Angola) document communication, for
    /// Language.Translate. Their ids in the language file are not known here: they take negative
    /// values, which no phrase uses, and translate to "n:TRANSLATE" until the file holds them.
    /// </summary>
    public static class ErrorMessages
    {
        public const int AGTCOMUNICATIONTITLE = -101;
        public const int AGTCOMUNICATIONSUCESS = -102;
        public const int AGTERROR = -103;
        public const int AOAGTCOMUNICATIONERROR = -104;
        public const int AOTAXPAYERNOTACTIVE = -105;
        public const int DOCUMENTIDALREADYEXISTS = -106;
        public const int HEADERBODYWARNING = -107;
        public const int MESSAGEBOXTITLE = -108;
    }
}
