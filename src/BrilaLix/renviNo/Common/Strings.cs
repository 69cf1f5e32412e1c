namespace BrilaLix.renviNo.Common
{
    public static class Strings
    {
        /// <summary>
        /// The lock that the emulator's player holds while that VM runs.
        /// </summary>
        public static string GetPlayerLockName(string vmName)
        {
            return @"Global\BrilaLix_renviNo_Player_" + vmName;
        }
    }
}
