using System;
using System.Reflection;

namespace QuareFen.Utils
{
    public static class ApplicationUtils
    {
        /// <summary>
        /// The version of the running application, that is of its entry assembly.
        /// </summary>
        public static Version GetCurrentApplicationVersion()
        {
            return Assembly.GetEntryAssembly().GetName().Version;
        }
    }
}
