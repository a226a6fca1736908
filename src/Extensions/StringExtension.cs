using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SubdivisionMetronome.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// Just returns substring of input, that starts at the beginning of string and tends to the first ',' or '.' character. The , or . characters are not included in result
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static string RemoveCommaTrailings(this string input)
        {
            // A comma takes precedence over a period; "12,5.3" gives "12" and "7.9" gives "7".
            var indexOfComma = input.IndexOf(',');

            if (indexOfComma < 0)
                indexOfComma = input.IndexOf('.');

            return indexOfComma < 0 ? input : input.Remove(indexOfComma);
        }

        /// <summary>
        /// Returns part of the filename that consists of current date and time. The format is yyyyMMdd_HHmmss.
        /// </summary>
        /// <returns></returns>
        public static string GenerateFileCreationDateNamePart()
        {
            // Local time, not UTC.
            DateTime dt = DateTime.Now;
            var retVal = new StringBuilder();

            // 1.8.2014 test
            // vs.
            // 20.8.2014 test =>
            // 20140801 test vs. 20140820 test
            retVal.Append(dt.Year);
            // Zero padding keeps names in date order when sorted as text, e.g. 1 August 2014 gives
            // "20140801".
            retVal.Append(dt.Month < 10 ? "0" + dt.Month.ToString() : dt.Month.ToString()); 
            retVal.Append(dt.Day < 10 ? "0" + dt.Day.ToString() : dt.Day.ToString());
            // Result has the form yyyyMMdd_HHmmss; two calls in the same second return the same
            // text.
            retVal.Append("_");

            retVal.Append(dt.Hour < 10 ? "0" + dt.Hour.ToString() : dt.Hour.ToString());
            retVal.Append(dt.Minute < 10 ? "0" + dt.Minute.ToString() : dt.Minute.ToString());
            retVal.Append(dt.Second < 10 ? "0" + dt.Second.ToString() : dt.Second.ToString());

            return retVal.ToString();
        }
    }
}
