/*
 * Reads the current focus value from a file whose location and format depend on the operating
 * system, with the reader chosen through CvOSPlatform.OS.
 */
using System;
using System.IO;
using CvDotNetCoreStub.CvStubs.Pelvevel;

namespace CvDotNetCoreStub
{
    namespace CvStubs.Pelvevel
    {
        public abstract class CvGalaxyVM
        {
            public abstract string getFocus();
        }

        public class CvWindowsGalaxyVM : CvGalaxyVM
        {
            string instance;
            public CvWindowsGalaxyVM()
            {
                // Reads a file in the Base folder under the parent of the current directory and
                // keeps only its first line; an empty file leaves instance null.
                string[] lines = File.ReadAllLines(Path.Combine(Directory.GetParent(Directory.GetCurrentDirectory()).FullName, "Base","QinetixVM"));
                foreach (var line in lines)
                {
                    instance = line;
                    break;
                }
            }

            public override string getFocus()
            {
                return (instance);
            }
        }

        public class CvLinuxGalaxyVM: CvGalaxyVM
        {
            private CvProperties properties;
            public CvLinuxGalaxyVM()
            {
                // The galaxy_vm file in the current directory is read as name=value lines; a
                // missing file is created empty, so getFocus then returns null.
                string galaxyFile = Path.Combine(Directory.GetCurrentDirectory(), "galaxy_vm");
                properties = new CvProperties(galaxyFile, "=");
            }

            public override string getFocus()
            {
                return properties.GetValue("GALAXY_VM");
            }
        }

        public static class CvFocus
        {
            /// <summary>
            /// Builds a new reader on every call, so the file is read afresh each time; macOS and
            /// any read failure reach the caller as exceptions.
            /// </summary>
            public static string getFocus()
            {
                CvGalaxyVM vm = null;
                try
                {
                    switch(CvOSPlatform.OS)
                    {
                        case CvOSPlatform.OSType.Windows:
                             vm= new CvWindowsGalaxyVM();
                            break;
                        case CvOSPlatform.OSType.Linux:
                             vm= new CvLinuxGalaxyVM();
                            break;
                        case CvOSPlatform.OSType.OSX:
                            throw new NotImplementedException("OSX is not supported yet");
                    }
                }catch(Exception ex)
                {
                    throw ex;
                }
                return vm.getFocus();
            }
        }

 
    }
}
