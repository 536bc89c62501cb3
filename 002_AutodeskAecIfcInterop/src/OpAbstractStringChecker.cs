/*
 * Replaces characters matched by a regular expression with ReplaceString ("_" by default), caps
 * the result at 255 characters and then replaces '?' and '*'. The base set covers comma, double
 * quote, '=', backtick, '<', '>', ';', ':', backslash, '/' and '|'. The directory checker also
 * turns '[' and ']' into '_'. The folder-name checker swaps in a smaller set. The property and
 * normal checkers add nothing to the base behaviour.
 */
using System;
using System.Text.RegularExpressions;

using Autodesk.Aec.Ifc.Common;

namespace Autodesk.Aec.Ifc.Interop
{
    public abstract class OpAbstractStringChecker
    {
        private static readonly Regex s_regexBase = new Regex(@"(,|""|=|`|<|>|;|:|[\\]|[/]|[\|])", RegexOptions.Compiled);
        public readonly Int32 s_maxNameLength = 255;

        public String ReplaceString
        {
            get { return m_replaceString; }
            set { m_replaceString = value; }
        }
        private String m_replaceString = String.Empty;

        public OpAbstractStringChecker()
        {
            ReplaceString = @"_";
        }

        /// <summary>
        /// An empty input returns empty at once, and a null input throws on the Length check.
        /// Truncation happens before '?' and '*' are replaced, so a longer ReplaceString could push
        /// the result past the cap. With "_", "a&lt;b?*" becomes "a_b__".
        /// </summary>
        public String CheckString(String inputString, Regex regex)
        {
            String cleanedString = String.Empty;
            if (inputString.Length == 0)
                return cleanedString;

            cleanedString = regex.Replace(inputString, ReplaceString);
            if (cleanedString.Length > s_maxNameLength)
            {
                cleanedString = cleanedString.Substring(0, s_maxNameLength);
            }

            cleanedString = cleanedString.Replace(@"?", ReplaceString);
            cleanedString = cleanedString.Replace(@"*", ReplaceString);
            
            return cleanedString;
        }

        public virtual String CheckString(String inputString)
        {
            return CheckString(inputString, s_regexBase);
        }
    }

    public class OpPropertyStringChecker : OpAbstractStringChecker
    {}

    public class OpDirectoryStringChecker : OpAbstractStringChecker
    {
        private readonly Char replaceChar = '_';

        /// <summary>
        /// Because this method is declared with new rather than override, a call made through an
        /// OpAbstractStringChecker reference runs the base version and leaves brackets in place.
        /// OpACANameHelper holds the checker in an OpDirectoryStringChecker variable, so the
        /// bracket step runs there.
        /// </summary>
        public new virtual String CheckString(String inputString)
        {
            String cleanedString = base.CheckString(inputString);

            if (cleanedString.Contains(@"["))
                cleanedString = cleanedString.Replace('[', replaceChar);

            if (cleanedString.Contains(@"]"))
                cleanedString = cleanedString.Replace(']', replaceChar);

            return cleanedString;
        }
    }

    public class OpNormalStringChecker : OpAbstractStringChecker
    {}

    public class OpFolderNameStringChecker : OpAbstractStringChecker
    {
        /// <summary>
        /// Unlike the base set, this one leaves comma, '=', backtick and ';' unchanged. Only ':',
        /// double quote, '&lt;', '&gt;', backslash, '/' and '|' are replaced.
        /// </summary>
        private static readonly Regex s_regexFolderName = new Regex(@"(:|""|<|>|[\\]|[/]|[\|])", RegexOptions.Compiled);

        public override String CheckString(String inputString)
        {
            return CheckString(inputString, s_regexFolderName);
        }
    }
}
