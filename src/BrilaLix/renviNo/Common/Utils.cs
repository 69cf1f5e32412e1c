using System.Threading;

namespace BrilaLix.renviNo.Common
{
    public static class Utils
    {
        /// <summary>
        /// Takes the named mutex if nobody holds it (handed back in lck, returns false); else returns
        /// true and lck is null.
        /// </summary>
        public static bool IsAlreadyRunning(string name, ref Mutex lck)
        {
            bool createdNew;
            var mutex = new Mutex(true, name, out createdNew);
            if (createdNew)
            {
                lck = mutex;
                return false;
            }
            mutex.Close();
            lck = null;
            return true;
        }
    }
}
