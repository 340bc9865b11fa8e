/*
 * Turns service text into typed values. When the text is null or fails to parse, it returns a
 * fixed default (false, 0, 0.00, DateTime.MinValue) instead of throwing.
 */
using System;

namespace MELBETRA.PortableLibrary
{
    public static class General
    {
        /// <summary>
        /// "1" is true, and "0" and "-1" are false. Other text goes to Convert.ToBoolean, which
        /// accepts True or false in any letter case; text like "yes" or "2" gives false.
        /// </summary>
        public static bool ConvertStringToBool(string ValueString)
        {

            try
            {
                if (ValueString == "1")
                {
                    return true;
                }
                else if (ValueString == "0" || ValueString == "-1")
                {
                    return false;
                }
                else return Convert.ToBoolean(ValueString);
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Overflow, fractional text such as "2.5" and null all give 0.
        /// </summary>
        public static int ConvertStringToInt(string ValueString)
        {
            try
            {
                return Convert.ToInt32(ValueString);
            }
            catch (Exception ex)
            {
                return 0;
            }

        }

        /// <summary>
        /// Parsing uses the current culture's separators, so the same text can give different
        /// values under different regional settings.
        /// </summary>
        public static decimal ConvertStringToDecimal(string ValueString)
        {
            try
            {
                return Convert.ToDecimal(ValueString);
            }
            catch (Exception ex)
            {
                return 0.00m;
            }

        }

        public static float ConvertStringToFloat(string ValueString)
        {
            try
            {
                return float.Parse(ValueString);
            }
            catch (Exception ex)
            {
                return 0;
            }

        }

        public static DateTime ConvertStringToDateTime(string ValueString)
        {
            try
            {
                return Convert.ToDateTime(ValueString);
            }
            catch (Exception ex)
            {
                return DateTime.MinValue;
            }

        }

    }
}
