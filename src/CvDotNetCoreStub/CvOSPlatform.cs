/*
 * Detects the host operating system once, in the static constructor, and exposes it through OS for
 * the registry and focus lookups to switch on.
 */
using System.Runtime.InteropServices;

namespace CvDotNetCoreStub
{
    public static class CvOSPlatform
    {
        public enum OSType
        {
            Windows,
            Linux,
            OSX
        }

        private static OSType os ;

        /// <summary>
        /// The checks run in order and stop at the first match; if none matches, os keeps its
        /// default value, Windows, the first enum member.
        /// </summary>
        static CvOSPlatform()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                os = OSType.Windows;
                return;
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                os = OSType.Linux;
                return;
            }
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                os = OSType.OSX;
                return;
            }
        }

        public static OSType OS
        {
            get { return os; }
        }
    }
}
