using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class CovenantsAgreement
    {
        /// <summary>
        /// Fills translated date placeholders in the agreement description. Simple tokens are
        /// replaced first, then tokens that take an offset. Null or empty descriptions are returned
        /// unchanged.
        /// </summary>
        public string ParseFunctionsInDescription(DateTime creationDate, DateTime processDate, DateTime lastProcessDate)
        {
            int value;

            string description = this.Description;

            if (!string.IsNullOrEmpty(description))
            {
                bool loop = true;

                string[] words;

                string key;

                if (description.Contains(Localization.Language.Translate(31938)))
                {
                    description = description.Replace(Localization.Language.Translate(31938), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(processDate.DayOfWeek));
                }
                if (description.Contains(Localization.Language.Translate(31939)))
                {
                    description = description.Replace(Localization.Language.Translate(31939), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(processDate.Month));
                }
                if (description.Contains(Localization.Language.Translate(31940)))
                {
                    description = description.Replace(Localization.Language.Translate(31940), processDate.Year.ToString());
                }
                if (description.Contains(Localization.Language.Translate(31941)))
                {
                    description = description.Replace(Localization.Language.Translate(31941), processDate.ToString("d", System.Globalization.CultureInfo.CurrentCulture));
                }
                if (description.Contains(Localization.Language.Translate(31942)))
                {
                    description = description.Replace(Localization.Language.Translate(31942), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetDayName(creationDate.DayOfWeek));
                }
                if (description.Contains(Localization.Language.Translate(31943)))
                {
                    description = description.Replace(Localization.Language.Translate(31943), System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(creationDate.Month));
                }
                if (description.Contains(Localization.Language.Translate(31944)))
                {
                    description = description.Replace(Localization.Language.Translate(31944), creationDate.Year.ToString());
                }
                if (description.Contains(Localization.Language.Translate(31945)))
                {
                    description = description.Replace(Localization.Language.Translate(31945), creationDate.ToString("d", System.Globalization.CultureInfo.CurrentCulture));
                }
                if (description.Contains(Localization.Language.Translate(31946)))
                {
                    Type enumType = typeof(PeriodicityType);
                    object name = enumType.GetEnumName(this.PeriodicityType);

                    description = description.Replace(Localization.Language.Translate(31946), new EnumMapper(name, (new EnumTypeConverter(enumType)).GetDisplayName(name)).Description);
                }
                if (description.Contains(Localization.Language.Translate(31947)))
                {
                    description = description.Replace(Localization.Language.Translate(31947), this.NextDate.ToString("d", System.Globalization.CultureInfo.CurrentCulture));
                }
                if (description.Contains(Localization.Language.Translate(31948)))
                {
                    description = description.Replace(Localization.Language.Translate(31948), lastProcessDate.ToString("d", System.Globalization.CultureInfo.CurrentCulture));
                }

                // Mês seguinte

                key = Localization.Language.Translate(31949);
                // Placeholders that take an offset are matched by their translated token with
                // "??]" stripped, then read as the number up to the next ']'. With processDate in
                // March and "+11]", month = 3 + 11 = 14, which wraps to 14 - 12 = 2, February.
                key = key.Replace("??]", "");

                words = new[] { key };

                if (description.Contains(key))
                {
                    // Each pass rebuilds the full key with its number and replaces every copy of
                    // that exact key. Invalid numbers become "Error" so the token disappears and
                    // the loop can end once no key of this kind is left.
                    while (loop)
                    {
                        String[] valTemp = description.Split(words, StringSplitOptions.None);
                        String[] finalVal = valTemp[1].Split(new char[] { ']' });

                        if (Int32.TryParse(finalVal[0], out value))
                        {
                            // Only offsets from 1 to 12 are accepted, so one subtraction of 12 is
                            // enough to bring the month back into 1..12.
                            if (value > 0 && value <= 12)
                            {
                                key = key + finalVal[0] + "]";

                                Int32 month = processDate.Month + value;

                                if (month > 12)
                                {
                                    month = month - 12;
                                }

                                description = description.Replace(key, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month));
                            }
                            else
                            {
                                key = key + finalVal[0] + "]";
                                description = description.Replace(key, "Error");
                            }
                        }
                        else
                        {
                            key = key + finalVal[0] + "]";
                            description = description.Replace(key, "Error");
                        }

                        key = Localization.Language.Translate(31949);
                        key = key.Replace("??]", "");

                        words = new[] { key };

                        if (!description.Contains(key))
                        {
                            loop = false;
                        }
                    }

                    loop = true;
                }

                // Mês anterior

                key = Localization.Language.Translate(31950);
                key = key.Replace("??]", "");

                words = new[] { key };

                if (description.Contains(key))
                {
                    while (loop)
                    {
                        String[] valTemp = description.Split(words, StringSplitOptions.None);
                        String[] finalVal = valTemp[1].Split(new char[] { ']' });

                        if (Int32.TryParse(finalVal[0], out value))
                        {
                            // Zero is accepted here. With processDate in March, a 3 gives 0, which
                            // maps to 12 (December). A 5 gives -2, which becomes 12 - 2 = 10
                            // (October).
                            if (value >= 0 && value <= 12)
                            {
                                key = key + finalVal[0] + "]";

                                Int32 month = processDate.Month - value;

                                if (month < 0)
                                {
                                    month = 12 + month;
                                }

                                if (month == 0)
                                {
                                    month = 12;
                                }

                                description = description.Replace(key, System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month));
                            }
                            else
                            {
                                key = key + finalVal[0] + "]";
                                description = description.Replace(key, "Error");
                            }
                        }
                        else
                        {
                            key = key + finalVal[0] + "]";
                            description = description.Replace(key, "Error");
                        }

                        key = Localization.Language.Translate(31950);
                        key = key.Replace("??]", "");

                        words = new[] { key };

                        if (!description.Contains(key))
                        {
                            loop = false;
                        }
                    }

                    loop = true;
                }

                // Ano seguinte

                key = Localization.Language.Translate(31951);
                key = key.Replace("??]", "");

                words = new[] { key };

                if (description.Contains(key))
                {
                    while (loop)
                    {
                        String[] valTemp = description.Split(words, StringSplitOptions.None);
                        String[] finalVal = valTemp[1].Split(new char[] { ']' });

                        // Year offsets have no range check. Any integer is added to
                        // processDate.Year; 2024 with "+1]" gives 2025.
                        if (Int32.TryParse(finalVal[0], out value))
                        {
                            key = key + finalVal[0] + "]";

                            Int32 year = processDate.Year + value;

                            description = description.Replace(key, year.ToString());
                        }
                        else
                        {
                            key = key + finalVal[0] + "]";
                            description = description.Replace(key, "Error");
                        }

                        key = Localization.Language.Translate(31951);
                        key = key.Replace("??]", "");

                        words = new[] { key };

                        if (!description.Contains(key))
                        {
                            loop = false;
                        }
                    }

                    loop = true;
                }

                // Ano anterior

                key = Localization.Language.Translate(31952);
                key = key.Replace("??]", "");

                words = new[] { key };

                if (description.Contains(key))
                {
                    while (loop)
                    {
                        String[] valTemp = description.Split(words, StringSplitOptions.None);
                        String[] finalVal = valTemp[1].Split(new char[] { ']' });

                        if (Int32.TryParse(finalVal[0], out value))
                        {
                            key = key + finalVal[0] + "]";

                            Int32 year = processDate.Year - value;

                            description = description.Replace(key, year.ToString());
                        }
                        else
                        {
                            key = key + finalVal[0] + "]";
                            description = description.Replace(key, "Error");
                        }

                        key = Localization.Language.Translate(31952);
                        key = key.Replace("??]", "");

                        words = new[] { key };

                        if (!description.Contains(key))
                        {
                            loop = false;
                        }
                    }

                    loop = true;
                }
            }

            return description;
        }
    }
}
