/*
 * Runs the registry-key reader and the focus reader against real files: a key is a .properties
 * file in a folder, given by path or resolved under /etc/PelveVelRegistry, and the focus comes
 * from galaxy_vm in the working directory. The shared collection keeps these tests from running
 * alongside HttpTests, which writes the same files.
 */
using System;
using System.IO;
using CvDotNetCoreStub;
using CvDotNetCoreStub.CvStubs.Pelvevel;
using Xunit;

// Tests that write galaxy_vm in the working directory or keys under /etc/PelveVelRegistry.
[Collection("Machine files")]
public class MachineFilesTests
{
    // Writes dir/.properties; returns the topmost folder it created, for the caller to delete.
    internal static string WriteKey(string dir, string text)
    {
        // Walks up while the parent is missing, so top is the highest folder CreateDirectory will
        // add; for /etc/PelveVelRegistry/X/Sub with no PelveVelRegistry folder it is
        // /etc/PelveVelRegistry.
        string top = dir;
        while (!Directory.Exists(Path.GetDirectoryName(top)))
            top = Path.GetDirectoryName(top);
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, ".properties"), text);
        return top;
    }

    [Fact]
    public void OpenKeyReadsAKeyFileUnderPelveVelRegistryOrEtcAndGivesNullForAMissingKey()
    {
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "PelveVelRegistry");
        string name = "CvStubTest" + Guid.NewGuid().ToString("N");
        string[] tops = { WriteKey(root + "/Demo", "Name value1\n"), WriteKey($"/etc/PelveVelRegistry/{name}/Sub", "Name etc\n") };
        try
        {
            using (CvRegistryKey key = CvRegistry.OpenKey(root + "/Demo"))
            {
                // The lookup ignores case, so name finds the Name entry.
                Assert.Equal("value1", key.GetValue("name"));
                Assert.Null(key.GetValue("Other"));
                Assert.Equal("default", key.GetValue("Other", "default"));
            }
            // A bare name with a backslash separator is looked up under /etc/PelveVelRegistry.
            Assert.Equal("etc", CvRegistry.OpenKey(name + "\\Sub").GetValue("Name"));
            Assert.Null(CvRegistry.OpenKey(root + "/Missing"));
        }
        finally
        {
            Array.ForEach(tops, top => Directory.Delete(top, true));
        }
    }

    [Fact]
    public void GetFocusReadsGalaxyVmInTheWorkingDirectory()
    {
        File.WriteAllText("galaxy_vm", "# focus\nGALAXY_VM=vm42\n");
        try
        {
            Assert.Equal("vm42", CvFocus.getFocus());
        }
        finally
        {
            File.Delete("galaxy_vm");
        }
    }
}
