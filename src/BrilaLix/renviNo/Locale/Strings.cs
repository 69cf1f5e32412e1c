using System.Globalization;
using System.Resources;

namespace BrilaLix.renviNo.Locale
{
    public static class Strings
    {
        static readonly ResourceManager s_Resources = new ResourceManager(typeof(Strings));

        /// <summary>
        /// The text for key in the current UI culture; a key the table lacks comes back as itself.
        /// </summary>
        public static string GetLocalizedString(string key)
        {
            return s_Resources.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }
    }
}
