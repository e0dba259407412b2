/*
 * Static wrappers that keep the signatures of older .NET Framework calls and forward each one to
 * the nearest call the current runtime offers. Most are a single line: the wrapper takes the old
 * arguments and passes on the ones the runtime call accepts.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Web.Caching;
using System.Threading;
using System.Security.AccessControl;

namespace CvDotNetCoreStub
{
    public static class CvAttribute
    {
        public static bool IsDefined(MemberInfo element, Type attributeType)
        {
            return Attribute.IsDefined(element, attributeType);
        }
        public static Attribute GetCustomAttribute(MemberInfo element, Type attributeType)
        {
            return element.GetCustomAttribute(attributeType);
        }

    }

    public static class CvEnvironment
    {
        /// <summary>
        /// Falls back to the machine name when USERDOMAIN is blank and to USER when USERNAME is
        /// blank, as on Linux; e.g. machine host1 and USER svc give "host1\svc".
        /// </summary>
        public static string GetCurrentUserDomainAndUserName()
        {
            string domain = string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("USERDOMAIN")) ? Environment.MachineName : Environment.GetEnvironmentVariable("USERDOMAIN");
            string user = string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("USERNAME")) ? Environment.GetEnvironmentVariable("USER") : Environment.GetEnvironmentVariable("USERNAME");
            return domain + "\\" + user;
        }

        public static string GetOSVersionString()
        {
            return System.Runtime.InteropServices.RuntimeInformation.OSDescription;
        }
    }


    public class CvStringComparer
    {
        /// <summary>
        /// Callers asking for an invariant-culture comparer get ordinal ignore-case instead, so
        /// strings compare by code point while ignoring case, not by culture rules.
        /// </summary>
        public static StringComparer InvariantCultureIgnoreCase
        {
            get
            {
                return StringComparer.OrdinalIgnoreCase;
            }
        }
    }

    public class CvStringComparison
    {
        public static StringComparison InvariantCultureIgnoreCase
        {
            get
            {
                return StringComparison.OrdinalIgnoreCase;
            }
        }

    }

    public class CvTimeZoneInfo
    {
        public static DateTime ConvertTimeFromUtc(DateTime dateTime, TimeZoneInfo destinationTimeZone)
        {
            // The input is read as UTC; a DateTime whose Kind is Local makes the runtime throw
            // ArgumentException.
            return TimeZoneInfo.ConvertTime(dateTime, TimeZoneInfo.Utc, destinationTimeZone);
        }
    }

    public class CvCultureInfo
    {
        public static System.Globalization.CultureInfo Create(string name, bool useUserOverride)
        {
            return new System.Globalization.CultureInfo(name);
        }
    }

    public class CvStreamReader
    {
        public static StreamReader Create(string path, Encoding encoding)
        {
            return new StreamReader(File.OpenRead(path), encoding);
        }
        public static StreamReader Create(string path)
        {
            return new StreamReader(File.OpenRead(path));
        }
    }
    public class CvStreamWriter
    {
        /// <summary>
        /// Append opens or creates the file and writes at its end; otherwise Create truncates an
        /// existing file or makes a new one.
        /// </summary>
        public static StreamWriter Create(string path, bool append)
        {
            FileMode mode = append ? FileMode.Append : FileMode.Create;
            return new StreamWriter(new FileStream(path, mode, FileAccess.Write));
        }
    }

    public abstract class CvStubStream : Stream
    {
        /// <summary>
        /// Routes Close to Dispose(true), so derived streams put their cleanup in Dispose(bool).
        /// </summary>
        public override void Close()
        {
            Dispose(true);
        }
    }

    public class CvAssembly
    {
        public static Assembly Load(string assemblyString)
        {
            return Assembly.Load(new AssemblyName(assemblyString));
        }
    }

    public class CvEventWaitHandle
    {
        public static EventWaitHandle Create(bool initialState, EventResetMode mode, string name, out bool createdNew, EventWaitHandleSecurity eventSecurity)
        {
            return new EventWaitHandle(initialState, mode, name, out createdNew);
        }
        public static EventWaitHandle OpenExisting(string name, EventWaitHandleRights rights)
        {
            return EventWaitHandle.OpenExisting(name);
        }
    }
    public static class CvMutex
    {
        public static Mutex Create(bool initiallyOwned, string name, out bool createdNew, bool includeDefaultMutexSecurity)
        {
            return new Mutex(initiallyOwned, name, out createdNew);

        }
    }

    public static class CvThreadPool
    {
        /// <summary>
        /// Returns false when the runtime rejects the values, for example counts below the
        /// processor count, and the limits then stay as they were.
        /// </summary>
        public static bool SetMaxThreads(int workerThreads, int completionPortThreads)
        {
            return ThreadPool.SetMaxThreads(workerThreads, completionPortThreads);
        }

        public static void GetMaxThreads(out int workerThreads, out int completionPortThreads)
        {
            ThreadPool.GetMaxThreads(out workerThreads, out completionPortThreads);
        }
    }

    public class CvXmlTextReader
    {
        /// <summary>
        /// Returns the reader from XmlReader.Create in place of an XmlTextReader, with the
        /// runtime's default reader settings.
        /// </summary>
        public static System.Xml.XmlReader Create(TextReader input)
        {
            return System.Xml.XmlReader.Create(input);
        }
    }
}
