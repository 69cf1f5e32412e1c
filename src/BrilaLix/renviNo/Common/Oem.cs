using System.Configuration;

namespace BrilaLix.renviNo.Common
{
    public class Oem
    {
        public static readonly Oem Instance = new Oem();

        /// <summary>
        /// The appSettings key of this name in App.config; missing means false.
        /// </summary>
        public bool IsHideMessageBoxIconInTaskBar
        {
            get
            {
                bool value;
                return bool.TryParse(ConfigurationManager.AppSettings["IsHideMessageBoxIconInTaskBar"], out value) && value;
            }
        }
    }
}
