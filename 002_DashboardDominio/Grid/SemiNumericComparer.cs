/*
 * Orders strings so that numeric text compares by value and other text compares alphabetically
 * without regard to case; the grid uses it to sort columns. Whole numbers are tried first, then
 * decimals with percent signs removed, then plain text comparison.
 */
using System;
using System.Collections.Generic;

namespace Grid
{
    public class SemiNumericComparer : IComparer<string>
    {
        public int Compare(string s1, string s2)
        {
            // Both values must parse as Int32: "10" vs "9" returns 1, where a text comparison
            // would return -1.
            if (IsInteger(s1) && IsInteger(s2))
            {
                if (Convert.ToInt32(s1) > Convert.ToInt32(s2))
                    return 1;
                if (Convert.ToInt32(s1) < Convert.ToInt32(s2))
                    return -1;
                if (Convert.ToInt32(s1) == Convert.ToInt32(s2))
                    return 0;
            }

            //VERIFICA SE É DOUBLE ...
            s1 = s1.Replace("%", "");
            // Percent signs are removed from both values before the decimal test and the final
            // text comparison, so "5%" vs "12%" compares 5 with 12 and returns -1.
            s2 = s2.Replace("%", "");
            if (IsDouble(s1) && IsDouble(s2))
            {
                if (Convert.ToDouble(s1) > Convert.ToDouble(s2))
                    return 1;
                if (Convert.ToDouble(s1) < Convert.ToDouble(s2))
                    return -1;
                if (Convert.ToDouble(s1) == Convert.ToDouble(s2))
                    return 0;
            }

            // Mixed or non-numeric pairs fall back to a case-insensitive comparison, so "abc" and
            // "ABC" compare equal.
            return string.Compare(s1, s2, true);
        }
        public static bool IsDouble(object value)
        {
            try
            {
                double number = Convert.ToDouble(value.ToString());
                return true;
            }
            catch (FormatException e)
            {
                return false;
            }
        }
        /// <summary>
        /// An Int32 overflow counts as not an integer, so a value too large for int goes on to the
        /// decimal test.
        /// </summary>
        public static bool IsInteger(object value)
        {
            try
            {
                int number = Convert.ToInt32(value.ToString());
                return true;
            }
            catch (FormatException e)
            {
                return false;
            }
            catch (OverflowException)
            {
                return false;
            }
        }
    }
}
