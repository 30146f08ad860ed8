using System.Reflection;

namespace Ixtelin.Emily.Common
{
    public static class Util
    {
        /// <summary>
        /// The full path of the running executable; under Mono that is the assembly's path, not
        /// mono's.
        /// </summary>
        public static string GetProcessExeName()
        {
            return Assembly.GetEntryAssembly().Location;
        }
    }
}
