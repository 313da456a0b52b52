using System.Resources;

namespace Torrimex.Toolkit.LanguageTranslation
{
    /// <summary>
    /// Looks up the texts of the string resource Strings.resx.
    /// </summary>
    public static class LT
    {
        private static readonly ResourceManager _Strings = new ResourceManager("Torrimex.Toolkit.LanguageTranslation.Strings", typeof(LT).Assembly);

        /// <summary>
        /// A key the resource lacks comes back as the key.
        /// </summary>
        public static string Get(string key)
        {
            return _Strings.GetString(key) ?? key;
        }
    }
}
