/*
 * Checks that text is single-line ASCII, optionally within length bounds and matching a pattern.
 * The length checks run first and then defer to the basic content check.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace DorraBex.helper {
    internal class StringHelper {
        internal bool CheckStringWithMinAndMax(string toBeChecked, int minLength, int maxLength) {
            if (null == toBeChecked || toBeChecked.Length < minLength) {
                return false;
            }
            return CheckStringWithMax(toBeChecked, maxLength);
        }

        internal bool CheckStringWithMax(string toBeChecked, int maxLength) {
            if (null == toBeChecked || toBeChecked.Length > maxLength) {
                return false;
            }
            return CheckString(toBeChecked);
        }

        internal bool CheckString(string toBeChecked, Regex regEx) {
            return CheckString(toBeChecked) && (null == regEx || regEx.IsMatch(toBeChecked));
        }

        internal bool CheckString(string toBeChecked) {
            if (null == toBeChecked) {
                return false;
            }

            // Rejects whitespace-only text but lets a zero-length string through; a minimum length
            // is enforced only by CheckStringWithMinAndMax.
            if (toBeChecked.Length > 0 && toBeChecked.Trim().Length == 0) {
                return false;
            }

            // The ASCII round trip replaces every non-ASCII character with '?', so "café" comes
            // back as "caf?" and fails the comparison.
            string convertedStr = Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(toBeChecked));
            if (!toBeChecked.Equals(convertedStr) || toBeChecked.Contains("\n") || toBeChecked.Contains("\r")) {
                return false;
            }
            return true;
        }
    }
}
