/*
 * Runs the stub library's platform, environment, reflection, culture, time zone, stream, wait
 * handle, mutex, thread pool and delegate helpers, mostly by checking each stub call against the
 * framework result it should match. Tests that change process-wide state (environment variables,
 * the current culture, the thread pool limit) save the old value first and restore it in a finally
 * block, so later tests see the process unchanged. The CvStub extern alias reaches stub types that
 * share a name with a core library type, such as System.Converter.
 */
extern alias CvStub;

using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web.Caching;
using CvDotNetCoreStub;
using Xunit;

public class FrameworkStubTests
{
    [Fact]
    public void PlatformAndEnvironment()
    {
        Assert.Equal(CvOSPlatform.OSType.Linux, CvOSPlatform.OS);
        Assert.False(string.IsNullOrWhiteSpace(CvEnvironment.GetOSVersionString()));
        string[] names = { "USERDOMAIN", "USERNAME", "USER" };
        // The three variables are saved before the test changes them and written back in finally;
        // writing back a saved null removes a variable that was unset before.
        string[] saved = Array.ConvertAll(names, Environment.GetEnvironmentVariable);
        try
        {
            Environment.SetEnvironmentVariable("USERDOMAIN", "dom");
            Environment.SetEnvironmentVariable("USERNAME", "usr");
            Assert.Equal("dom\\usr", CvEnvironment.GetCurrentUserDomainAndUserName());
            // Once USERDOMAIN and USERNAME are removed, the expected result falls back to the
            // machine name as domain and USER as user name.
            Environment.SetEnvironmentVariable("USERDOMAIN", null);
            Environment.SetEnvironmentVariable("USERNAME", null);
            Environment.SetEnvironmentVariable("USER", "linuxuser");
            Assert.Equal(Environment.MachineName + "\\linuxuser", CvEnvironment.GetCurrentUserDomainAndUserName());
        }
        finally
        {
            for (int i = 0; i < names.Length; i++)
                Environment.SetEnvironmentVariable(names[i], saved[i]);
        }
    }

    [Description("marked")]
    private class Marked
    {
    }

    [Fact]
    public void AttributesAndTypes()
    {
        // Marked carries DescriptionAttribute and this test class does not, so IsDefined gives
        // true and then false, and GetCustomAttribute returns the attribute with its text.
        Assert.True(CvAttribute.IsDefined(typeof(Marked), typeof(DescriptionAttribute)));
        Assert.False(CvAttribute.IsDefined(typeof(FrameworkStubTests), typeof(DescriptionAttribute)));
        Assert.Equal("marked", ((DescriptionAttribute)CvAttribute.GetCustomAttribute(typeof(Marked), typeof(DescriptionAttribute))).Description);
        Assert.True(TypeExtension.IsEnum(typeof(DayOfWeek)));
        Assert.True(TypeExtension.IsPrimitive(typeof(int)));
        Assert.Same(typeof(string).Assembly, TypeExtension.GetAssembly(typeof(string)));
        TypeConverter converter = TypeDescriptor.GetConverter(typeof(int));
        Assert.True(TypeConverterExtension.IsValid(converter, "42"));
        Assert.False(TypeConverterExtension.IsValid(converter, "abc"));
        Assert.Same(typeof(CvAttribute).Assembly, CvAssembly.Load("CvDotNetCoreStub"));
    }

    [Fact]
    public void TextCultureAndTime()
    {
        Assert.True(CvStringComparer.InvariantCultureIgnoreCase.Equals("abc", "ABC"));
        Assert.True(string.Equals("abc", "ABC", CvStringComparison.InvariantCultureIgnoreCase));
        // Under tr-TR, i upper-cases to the dotted capital I, U+0130, while y becomes Y, which
        // shows the given culture is used rather than the invariant one.
        Assert.Equal("\u0130Y", StringExtension.ToUpper("iy", CvCultureInfo.Create("tr-TR", false)));
        // SetCurrentCulture changes the current thread's culture, so the old one is saved here and
        // restored in finally.
        CultureInfo saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo english = CvCultureInfo.Create("en-US", false);
            ThreadExtension.SetCurrentCulture(Thread.CurrentThread, english);
            Assert.Same(english, ThreadExtension.GetCurrentCulture(Thread.CurrentThread));
            // ToShortDateString takes no culture and so follows the one set above: en-US writes
            // month/day/year unpadded, so March 1 2024 becomes 3/1/2024.
            Assert.Equal("3/1/2024", DateTimeExtension.ToShortDateString(new DateTime(2024, 3, 1)));
        }
        finally
        {
            CultureInfo.CurrentCulture = saved;
        }
        // A fixed UTC+9 zone with no daylight rules, so midnight UTC converts to 09:00 on the same
        // day.
        TimeZoneInfo plusNine = TimeZoneInfo.CreateCustomTimeZone("plus9", TimeSpan.FromHours(9), "plus9", "plus9");
        Assert.Equal(new DateTime(2024, 1, 1, 9, 0, 0),
            CvTimeZoneInfo.ConvertTimeFromUtc(new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc), plusNine));
    }

    [Fact]
    public void StreamWriterOverwritesOrAppendsAndReadersShareTheFile()
    {
        string file = Path.GetTempFileName();
        try
        {
            File.WriteAllText(file, "old");
            // With append false the writer replaces the old text; the second writer appends, so
            // the file ends as onetwo.
            StreamWriter writer = CvStreamWriter.Create(file, false);
            writer.Write("one");
            StreamWriterExtension.Close(writer);
            Assert.Throws<ObjectDisposedException>(() => writer.Flush());
            writer = CvStreamWriter.Create(file, true);
            writer.Write("two");
            StreamWriterExtension.Close(writer);
            // Both readers are open on the same file at once, which works only if each opens it
            // sharing read access.
            StreamReader first = CvStreamReader.Create(file);
            StreamReader second = CvStreamReader.Create(file, System.Text.Encoding.UTF8);
            Assert.Equal("onetwo", first.ReadToEnd());
            Assert.Equal("onetwo", second.ReadToEnd());
            StreamReaderExtension.Close(first);
            StreamExtension.Close(second.BaseStream);
            Assert.Throws<ObjectDisposedException>(() => first.Read());
            Assert.False(second.BaseStream.CanRead);
        }
        finally
        {
            File.Delete(file);
        }
    }

    private class ProbeStream : CvStubStream
    {
        public bool Disposed;
        /// <summary>
        /// Disposed ends true only when Dispose receives disposing true, the path Close is expected
        /// to take.
        /// </summary>
        protected override void Dispose(bool disposing) => Disposed = disposing;
        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => 0;
        public override long Position { get; set; }
        public override void Flush() { }
        public override int Read(byte[] buffer, int offset, int count) => 0;
        public override long Seek(long offset, SeekOrigin origin) => 0;
        public override void SetLength(long value) { }
        public override void Write(byte[] buffer, int offset, int count) { }
    }

    [Fact]
    public void StubStreamCloseDisposesTheStream()
    {
        var stream = new ProbeStream();
        stream.Close();
        Assert.True(stream.Disposed);
    }

    [Fact]
    public void EventHandleMutexAndThreadPoolLimits()
    {
        // With a null name the event is unnamed and reported as newly created; manual reset keeps
        // it signaled after Set, so a zero-timeout wait returns true at once.
        EventWaitHandle handle = CvEventWaitHandle.Create(false, EventResetMode.ManualReset, null, out bool created, null);
        Assert.True(created);
        handle.Set();
        Assert.True(handle.WaitOne(0));
        EventWaitHandleExtension.Close(handle);
        Assert.Throws<ObjectDisposedException>(() => handle.WaitOne(0));

        string name = "CvStubTest" + Guid.NewGuid().ToString("N");
        // The first call creates and owns the mutex; the second opens the same name, so it reports
        // the mutex was not new.
        using (Mutex first = CvMutex.Create(true, name, out bool firstIsNew, true))
        using (Mutex second = CvMutex.Create(false, name, out bool secondIsNew, true))
        {
            Assert.True(firstIsNew);
            Assert.False(secondIsNew);
            first.ReleaseMutex();
        }

        // The thread pool limit is process wide, so the current values are read first and restored
        // in finally.
        CvThreadPool.GetMaxThreads(out int workers, out int ports);
        try
        {
            Assert.True(CvThreadPool.SetMaxThreads(workers - 1, ports));
            CvThreadPool.GetMaxThreads(out int newWorkers, out _);
            Assert.Equal(workers - 1, newWorkers);
        }
        finally
        {
            CvThreadPool.SetMaxThreads(workers, ports);
        }
    }

    /// <summary>
    /// The callback is invoked with reason Expired before the converter runs on 7, so both delegate
    /// types must be callable like framework delegates.
    /// </summary>
    private static string Convert(CvStub::System.Converter<int, string> converter, CacheItemRemovedCallback callback)
    {
        callback("key", 7, CacheItemRemovedReason.Expired);
        return converter(7);
    }

    [Fact]
    public void DelegateTypesServeInSignatures()
    {
        CacheItemRemovedReason seen = CacheItemRemovedReason.Removed;
        Assert.Equal("7", Convert(i => i.ToString(), (key, value, reason) => seen = reason));
        Assert.Equal(CacheItemRemovedReason.Expired, seen);
    }
}
