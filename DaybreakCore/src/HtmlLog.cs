using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Daybreak.Core
{
    /// <summary>
    /// Appends a line to an HTML log file for each call: the calling method and the object it
    /// acted for.
    /// </summary>
    public static class HtmlLog
    {
        const string FileName = "DaybreakLog.html";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void LogCurrentMethod(object owner)
        {
            MethodBase method = new StackFrame(1).GetMethod();
            File.AppendAllText(FileName, string.Format("<p>{0}.{1}: {2}</p>\n",
                WebUtility.HtmlEncode(method.DeclaringType.Name), WebUtility.HtmlEncode(method.Name), WebUtility.HtmlEncode(owner.ToString())));
        }
    }
}
