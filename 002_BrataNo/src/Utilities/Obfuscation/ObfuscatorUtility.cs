using System.Text.RegularExpressions;

namespace Utilities.Obfuscation
{
    /// <summary>
    /// Masks the values of secret-looking JSON fields (file contents, tokens, passwords, session
    /// and user ids) in text that is about to be logged. It only hides; nothing can be recovered.
    /// </summary>
    public static class ObfuscatorUtility
    {
        private const string Mask = "***";

        private static readonly Regex SecretField = new Regex(
            "(\"[^\"]*(contents|token|password|session-id|session_id|username|user-id|user_identity)[^\"]*\"\\s*:\\s*\")[^\"]*(\")",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public static string Obfuscate(string text)
        {
            return text == null ? null : SecretField.Replace(text, "$1" + Mask + "$3");
        }
    }
}
