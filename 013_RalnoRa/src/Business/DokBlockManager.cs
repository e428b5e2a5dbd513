using System;
using System.Text.RegularExpressions;

namespace RalnoRa.Business
{
    public class DokBlockManager<TEnum> where TEnum : Enum
    {
        /// <summary>
        /// Genereres region expression fra en værdi der kan castes i til int
        /// </summary>
        /// <param name="item">Værdi der skal castes til int</param>
        /// <param name="active">Angiver om OFF eller ON skal medtages i expression</param>
        /// <returns>Et udtryk i formen: <![CDATA[ <<REGION:[$TRANSLATE:{int}]=(ON/OFF)>> ]]></returns>
        public string GetRegionExpressionFromEnum(TEnum item, bool active)
        {
            // Convert.ChangeType to Int32 writes the numeric value, not the member name, so the
            // marker round-trips through the \d+ group in GetEnumFromRegionExpression; an enum
            // value outside Int32 range throws OverflowException.
            return string.Format("<<REGION:[$TRANSLATE:{0}]={1}>>", Convert.ChangeType(item, TypeCode.Int32), (active ? "ON" : "OFF"));
        }

        /// <summary>
        /// Genererer et tupel som viser hvilket TEnum og hvor det er tændt eller slukket
        /// </summary>
        /// <param name="regionExpression">Et region udtryk på formen <![CDATA[ <<REGION:[$TRANSLATE:(int)]=(ON/OFF)>> ]]> </param>
        /// <returns> TEnum item og en bool der true hvis ON og false, hvis OFF</returns>
        /// <exception cref="ArgumentException">Da ugyldigt udtryk sendes til metoden</exception>
        public (TEnum enumItem,bool blockOpen) GetEnumFromRegionExpression(string regionExpression)
        {
            
            // Only non-negative integers match; a negative enum value produced by
            // GetRegionExpressionFromEnum will not parse back.
            string pattern = @"<<REGION:\[\$TRANSLATE:(\d+)\]=(ON|OFF)>>";
            // Match finds the first marker anywhere in the string, so surrounding text is allowed
            // and later markers are ignored.
            var regionMatch= Regex.Match(regionExpression, pattern, RegexOptions.IgnoreCase);
            if (!regionMatch.Success)
            {
                throw new ArgumentException("Invalid expression. Expected format: <<REGION:[$TRANSLATE:(int)]=(ON/OFF)>>");
            }
            var enumValue = regionMatch.Groups[1].Value;
            var toggelValue = regionMatch.Groups[2].Value;
            // Enum.Parse accepts numbers with no defined member, so undefined values come back as
            // a plain cast.
            return (enumItem:(TEnum)Enum.Parse(typeof(TEnum),enumValue),blockOpen:(string.Compare(toggelValue, "on", StringComparison.InvariantCultureIgnoreCase)==0?true : false));
        }
    }
}
