/*
 * Opens a named configuration key behind one abstract type on either platform: the Windows
 * registry under the local machine hive, or a properties file, by default under /etc, on Linux.
 * OpenKey picks the implementation from CvOSPlatform.OS and turns any exception, including a
 * missing key or macOS, into a null result, so callers check for null instead of catching. Values
 * come back as strings either way.
 */
using System;
using System.IO;


namespace CvDotNetCoreStub
{
    public class CvRegistry
    {
        public static CvRegistryKey OpenKey(string path)
        {
            CvRegistryKey key = null;
            try
            {
                switch (CvOSPlatform.OS)
                {
                    case CvOSPlatform.OSType.Windows:
                         key = new CvWindowsRegistryKey(path);
                        break;
                    case CvOSPlatform.OSType.Linux:
                         key = new CvLinuxRegistryKey(path);
                        break;
                    case CvOSPlatform.OSType.OSX:
                        throw new NotImplementedException("OSX is not supported yet");
                }
            }
            catch (Exception)
            {
                key = null;
            }
            return key;

        }

    }

    public abstract class CvRegistryKey: IDisposable
    {
        protected string path;
        public CvRegistryKey(string path)
        {
            this.path = path;
        }
        public abstract void Dispose();
        public abstract string GetValue(string name);
        public abstract string GetValue(string name,string defaultValue);

    }

    public class CvLinuxRegistryKey : CvRegistryKey
    {
        private CvProperties cvProp;
        private static string PREFIX = "/PelveVelRegistry/";
        private static string DEFAULTLOCATION = "/etc";
        private static string PROPERTIESFILE = ".properties";

        /// <summary>
        /// Only the local path variable is rewritten; the path stored by the base constructor is
        /// the one passed in.
        /// </summary>
        public CvLinuxRegistryKey(string path) : base(path)
        {
            if (path.IndexOf('\\') != -1)
            {
                path = path.Replace('\\', '/');
            }
            if (!path.Contains(PREFIX))
            {
                // Relative paths are placed under /etc, e.g. "Galaxy/x" becomes
                // "/etc/PelveVelRegistry/Galaxy/x/.properties".
                path = DEFAULTLOCATION + PREFIX + path;
            }
            // The key names a directory, and its values live in a file named .properties inside
            // it. A missing file throws here, which OpenKey turns into null.
            path = Path.Combine(path, PROPERTIESFILE);
            if (!File.Exists(path))
            {
                throw new Exception($"{path} doesn't exist");
            }
            cvProp = new CvProperties(path, " ");
        }


        /// <summary>
        /// Nothing to release: CvProperties reads the whole file on each load and keeps no handle
        /// open.
        /// </summary>
        public override void Dispose()
        {
            
        }

        public override string GetValue(string name)
        {
            return cvProp.GetValue(name);
        }

        public override string GetValue(string name, string defaultValue)
        {
            return cvProp.GetValue(name,defaultValue);
        }
    }


    public class CvWindowsRegistryKey : CvRegistryKey
    {
        private Microsoft.Win32.RegistryKey regKey;
        private static string PREFIX = "SOFTWARE\\PelveVel Systems\\";
       

        /// <summary>
        /// Forward slashes become backslashes and the fixed prefix is added unless it is already
        /// there, compared without case; the key is then opened read-only under HKEY_LOCAL_MACHINE.
        /// </summary>
        public CvWindowsRegistryKey(string path) : base(path)
        {
            if (path.IndexOf('/') != -1)
            {
                path = path.Replace('/', '\\');
            }
            if (!path.StartsWith(PREFIX, StringComparison.OrdinalIgnoreCase))
            {
               path = PREFIX + path;
            }
            regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(path);
            if (regKey == null)
            {
                throw new Exception($"{path} doesn't exist");
            }
        }


        public override void Dispose()
        {
            regKey.Dispose();
        }

        /// <summary>
        /// Any stored value kind is turned into text with ToString, so a DWORD of 30 reads as "30";
        /// a missing name gives null.
        /// </summary>
        public override string GetValue(string name)
        {
            string val = null;
            object obj = regKey.GetValue(name);
            if (obj != null)
            {
                val = obj.ToString();
            }
            return val;
        }

        /// <summary>
        /// The registry returns defaultValue when the name is absent, so a null default also yields
        /// null.
        /// </summary>
        public override string GetValue(string name, string defaultValue)
        {
            string val = null;
            object obj = regKey.GetValue(name, defaultValue);
            if (obj != null)
            {
                val = obj.ToString();
            }
            return val;
        }

    }


}
