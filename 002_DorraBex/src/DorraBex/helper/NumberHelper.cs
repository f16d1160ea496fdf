/*
 * Converts entered text to integers and back, keeping decimal input as whole tenths. A decimal
 * string is scaled by 10 when parsed, and a stored tenths value is scaled by 0.1 and formatted for
 * a culture.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace DorraBex.helper
{
    internal class NumberHelper {
        public int? CastStringToInt(string str) {
            Regex digits = new Regex("[0-9]*");
            if (!string.IsNullOrWhiteSpace(str)) {
                if (digits.IsMatch(str)) {
                    try {
                        int number = int.Parse(str);
                        return number;
                    } catch (Exception) { }
                }
            }
            return null;
        }

        public int? CastDecStringToInt(string str, string decimalSym) {
            Regex regex = new Regex(@"[0-9]*(\" + decimalSym + @"|\.|\,)[0-9]");

            if (!string.IsNullOrWhiteSpace(str)) {
                if (regex.IsMatch(str)) {
                    try {
                        str = str.Replace(decimalSym, ".");
                        str = str.Replace(",", ".");
                        // Both the culture's separator and a comma become a dot so the invariant
                        // parse works; e.g. "2,25" becomes 2.25, times 10 is 22.5, rounded away
                        // from zero to 23.
                        int number = (int)Math.Round(decimal.Parse(str, CultureInfo.InvariantCulture) * 10, MidpointRounding.AwayFromZero);
                        return number;
                    }
                    catch (Exception) {
                        return null;
                    }
                }
            }

            // Text without a decimal part is read as a whole number and scaled to tenths; a null
            // result stays null.
            int? retVal = CastStringToInt(str);
            return retVal * 10;
        }

        public string ConvertLongToDecimalString(long value, string languageIdentifier) {
            decimal toBeConverted = value;
            toBeConverted *= 0.1M;
            // En dashes become hyphens before the identifier is used as a culture name; e.g. 123
            // with de-DE gives "12,3".
            if(languageIdentifier.Contains("–")) {
                languageIdentifier = languageIdentifier.Replace("–", "-");
            }
            return toBeConverted.ToString("0.0", CultureInfo.CreateSpecificCulture(languageIdentifier));
        }
    }
}
