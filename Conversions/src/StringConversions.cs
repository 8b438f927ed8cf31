using System;
using System.Globalization;
using SnmpSource;
using ConfigurationIO;

////This is a class of static type conversion functions.

namespace Conversions
{
    public class StringConversions
    {
        /// <summary>
        /// This converts a string to an Int based on the document culture info.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static object ConvertToInt32(string val)
        { 
            // The culture is looked up by name on every call, so a change to
            // ConfigIO.DocCultureName takes effect at once.
            return Int32.Parse(val, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat); 
        }
        
        /// <summary>
        /// This converts a string to a double based on the document culture info.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static object ConvertToDouble(string val)
        {
            string numericString = VerifyNumberFormat(val, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName));           
            return Double.Parse(numericString, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat);           
        }
        
        public static object ConvertToSnmpVarType(string val)
        {
            // Matching of the enum name ignores case. Unknown names or null throw.
            return Enum.Parse(typeof(SnmpVarType), val, true);
        }

        public static object ConvertToUInt32(string val)
        {
            return UInt32.Parse(val, CultureInfo.GetCultureInfo(ConfigIO.DocCultureName).NumberFormat);
        }

        /// <summary>
        /// Checks if the format of the number string is consistent with culture format. If not,
        /// it converts the number and returns it in the current format that user selects. 
        /// </summary>
        /// <param name="numericString"></param>
        /// <param name="docCulture"></param>
        /// <returns></returns>
        public static string VerifyNumberFormat(string numericString, CultureInfo docCulture)
        {
            double number;
            try
            {
                // A string valid in both formats is taken with the document meaning, so US text is
                // used only when the document format fails. Group separators are not allowed here,
                // so "3.5" under a comma-decimal culture fails and is read as US text.
                number = Double.Parse(numericString, NumberStyles.Float, docCulture.NumberFormat);                
            }
            catch
            {
                // Fallback when the document culture rejects the text: it is read as US format. If
                // this parse also fails, its exception propagates to the caller.
                NumberFormatInfo numberFormat = new CultureInfo("en-US").NumberFormat;
                number = Double.Parse(numericString, numberFormat);                
            }
            // Re-formats the parsed value with the document culture, so ConvertToDouble's second
            // parse always gets the document's separators. Example: "3.5" under a comma-decimal
            // culture becomes "3,5".
            return number.ToString(docCulture.NumberFormat);
        }
    }
}
