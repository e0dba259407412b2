/*
 * Checks how CvProperties loads, looks up, caches and saves name/value lines with a given or
 * default separator. xUnit makes a new instance per test, so each test gets its own Guid file,
 * which Dispose deletes.
 */
using System;
using System.IO;
using CvDotNetCoreStub;
using Xunit;

public class PropertiesTests : IDisposable
{
    private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".properties");

    public void Dispose() => File.Delete(file);

    [Fact]
    public void ReadsSetsAndSavesNameValueLines()
    {
        File.WriteAllText(file, "Host=server1\nPort=8080\n");
        var props = new CvProperties(file, "=");
        Assert.Equal("server1", props.GetValue("Host"));
        props.SetValue("Port", "9090");
        props.SetValue("User", "admin");
        props.Save();
        // Save keeps existing keys in file order with their new values and appends new keys at the
        // end.
        Assert.Equal(new[] { "Host=server1", "Port=9090", "User=admin" }, File.ReadAllLines(file));
    }

    [Fact]
    public void LoadSkipsCommentsCutsInlineCommentsStripsQuotesAndKeepsTheFirstKey()
    {
        File.WriteAllText(file, ";semi 1\n#hash 1\n'quote 1\n.cv.filler 1\nsemi 1 ; note\nhash 2 # note\n"
            + "dq \"x y\"\nsq 'z'\nnested \"'w'\"\nDup first\ndup second\nbare\n");
        var props = new CvProperties(file);
        // Lines starting with ;, #, ' or .cv. are comments, and a name with no value is not
        // stored.
        Assert.Null(props.GetValue(";semi"));
        Assert.Null(props.GetValue("#hash"));
        Assert.Null(props.GetValue("'quote"));
        Assert.Null(props.GetValue(".cv.filler"));
        Assert.Null(props.GetValue("bare"));
        // Lookup ignores case, and an inline ; or # comment is cut off along with the space before
        // it.
        Assert.Equal("1", props.GetValue("SEMI"));
        Assert.Equal("2", props.GetValue("hash"));
        Assert.Equal("x y", props.GetValue("dq"));
        Assert.Equal("z", props.GetValue("sq"));
        // Only the outer pair of quotes is removed.
        Assert.Equal("'w'", props.GetValue("nested"));
        // With Dup and dup both present, the first line wins.
        Assert.Equal("first", props.GetValue("dup", "default"));
        Assert.Equal("default", props.GetValue("missing", "default"));
    }

    [Fact]
    public void MissingFileIsCreatedEmptyAndSaveDropsBlankValues()
    {
        var props = new CvProperties(file);
        Assert.Equal(0, new FileInfo(file).Length);
        props.SetValue("kept", "1");
        props.SetValue("blank", " ");
        props.Save();
        // The default separator is a space, and a value that is only whitespace is dropped on
        // save.
        Assert.Equal(new[] { "kept 1" }, File.ReadAllLines(file));
    }

    [Fact]
    public void GetValueReloadsTheFileAtMostEveryThirtySeconds()
    {
        File.WriteAllText(file, "a 1\n");
        var props = new CvProperties(file);
        File.WriteAllText(file, "a 2\n");
        // The first lookup reloads and sees 2; the second comes well within thirty seconds and
        // keeps the cached 2.
        Assert.Equal("2", props.GetValue("a"));
        File.WriteAllText(file, "a 3\n");
        Assert.Equal("2", props.GetValue("a"));
    }
}
