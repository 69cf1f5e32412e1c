/*
 * Holds the guest commands App runs in order: remove account info, then clear the data of two
 * Google packages; App skips empty entries.
 */
using AnroidCommandRunner;
using System.Windows;
using System.Windows.Forms;
using BrilaLix.renviNo.Common;
using BrilaLix.renviNo.Common.HTTP;
using BrilaLix.renviNo;
using BrilaLix.renviNo.Locale;

namespace BrilaLix.renviNo.AndroidCommandRunner

{
    public class VMCommand
    {
        /// <summary>
        /// App appends an entry's index to its failure message, so reordering the entries changes
        /// the numbers shown.
        /// </summary>
        public static string[] COMMAND = {"removeaccountsinfo", 
        "clearappdata com.google.android.gsf", 
        "clearappdata com.google.android.gms"};
    }


}
