/*
 * Runs the registration tool's Main in this process through reflection, with Mono's registry
 * redirected to files under a temporary folder, and checks the registry keys and log it leaves.
 * Root and the static constructor are shared by every test, so registry state carries over between
 * tests. The first test unregisters in its finally block so its entries do not leak into the
 * others. The fixture deletes the whole folder, registry files included, after the last test.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

// Runs VSPluginRegister's Main in this process with the registry in a temporary folder, as the installer starts it.
public class ProgramTests : IClassFixture<ProgramTests.TempRoot>
{
    /// <summary>
    /// xUnit disposes this fixture once after all tests in the class; it deletes the static Root,
    /// so no test may use Root afterwards.
    /// </summary>
    public sealed class TempRoot : IDisposable { public void Dispose() => Directory.Delete(Root, true); }

    const string Package = "{620493c4-604c-417f-878d-ddf5bc6ac6b8}";
    const string GooglePackage = "{03f3ab5d-a1b4-4ecd-8bed-47c727b3c0af}";
    static readonly string[] Versions = { "8.0", "9.0", "10.0" };
    static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "vsreg-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// The tests expect keys under Wow6432Node when the test process is 64-bit and under the plain
    /// path otherwise.
    /// </summary>
    static readonly string Prefix = IntPtr.Size == 8 ? @"Software\Wow6432Node\Microsoft\VisualStudio\" : @"Software\Microsoft\VisualStudio\";

    static ProgramTests()
    {
        // This must be set before any Registry access, so Mono keeps registry data as files under
        // Root/reg instead of the real registry.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "reg"));
        // The tool's log path starts with "c:"; with Root as the current directory it lands inside
        // Root.
        Directory.CreateDirectory(Path.Combine(Root, "c:"));
        Environment.CurrentDirectory = Root;
    }

    static void Run(params string[] args)
    {
        // The arguments are wrapped in an object[] so that Main receives them as its single
        // string[] parameter.
        Assembly.Load("VSPluginRegister").GetType("VSPluginRegister.Program")
            .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args });
    }

    static string Log()
    {
        // Depending on how the runtime maps the backslash, the log is either the file vsreg.log in
        // the "c:" folder or a file whose name contains the backslash.
        string mapped = Path.Combine(Root, "c:", "vsreg.log"), literal = Path.Combine(Root, "c:\\vsreg.log");
        return File.ReadAllText(File.Exists(mapped) ? mapped : literal);
    }

    static RegistryKey Open(string version, string rest) => Registry.LocalMachine.OpenSubKey(Prefix + version + rest);

    static string BaseWithDll()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;
        File.WriteAllText(Path.Combine(dir, "RalreTra.VisualStudio.dll"), "");
        return dir;
    }

    [Fact]
    public void Register_WritesEntriesForEachVersion_AndRunsSetupWhereInstalled()
    {
        string marker = Path.Combine(Root, "setup-args.txt"), script = Path.Combine(Root, "devenv.sh");
        // The script appends its arguments to the marker file, so after a Trim the text equals
        // "/setup" only if setup ran exactly once.
        File.WriteAllText(script, "#!/bin/sh\necho \"$@\" >> '" + marker + "'\n");
        System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();
        // Only version 9.0 gets a Setup EnvironmentPath, so only that version is treated as
        // installed.
        using (var env = Registry.LocalMachine.CreateSubKey(Prefix + @"9.0\Setup\VS")) env.SetValue("EnvironmentPath", script);
        string basePath = BaseWithDll();
        try
        {
            Run(basePath);
            foreach (string v in Versions)
            {
                using (var inst = Open(v, @"\InstalledProducts\RalreTra.VisualStudio.VisualStudioPlugin"))
                    Assert.Equal(Package, inst.GetValue("Package"));
                using (var pkg = Open(v, @"\Packages\" + Package))
                {
                    Assert.StartsWith("RalreTra.VisualStudio.VisualStudioPlugin, RalreTra.VisualStudio", (string)pkg.GetValue(null));
                    Assert.EndsWith(@"\System32\MSCOREE.DLL", (string)pkg.GetValue("InprocServer32"));
                    Assert.Equal("RalreTra.VisualStudio.VisualStudioPlugin", pkg.GetValue("Class"));
                    Assert.Equal(basePath + @"\RalreTra.VisualStudio.dll", pkg.GetValue("CodeBase"));
                    Assert.Equal("Standard", pkg.GetValue("MinEdition"));
                    Assert.Equal("1.0", pkg.GetValue("ProductVersion"));
                    Assert.Equal("RalreTra - Visual Studio Add-in", pkg.GetValue("ProductName"));
                    Assert.Equal("Sample Vendor Corp", pkg.GetValue("CompanyName"));
                    // The value is compared as an int, so ID must be stored as a number rather
                    // than as text.
                    Assert.Equal(104, pkg.GetValue("ID"));
                }
                using (var menus = Open(v, @"\Menus")) Assert.Equal(", 1000, 1", menus.GetValue(Package));
            }
            Assert.Equal("/setup", File.ReadAllText(marker).Trim());
            string log = Log();
            Assert.Contains("Registration Mode", log);
            Assert.Contains("Using Path " + script + " /setup", log);
            Assert.Contains("Process Complete!", log);
        }
        finally
        {
            // Removes the fake install and the plugin entries so the following tests start without
            // them.
            Registry.LocalMachine.DeleteSubKeyTree(Prefix + @"9.0\Setup");
            Run("-UNREGISTER");
        }
    }

    [Fact]
    public void Register_WithoutTheDll_WritesNothing()
    {
        // This folder holds no dll, so the tool must skip registration and write no package keys.
        Run(Directory.CreateDirectory(Path.Combine(Root, "empty")).FullName + "\"");
        foreach (string v in Versions)
            Assert.Null(Open(v, @"\Packages\" + Package));
        Assert.Contains("not found. Skipping.", Log());
    }

    [Fact]
    public void Unregister_RemovesBothPackageSetsAndTheirMenuValues()
    {
        Run(BaseWithDll());
        foreach (string v in Versions)
        {
            // Plants a second package's keys and menu value, which registration never writes, to
            // show that unregistering removes them as well.
            Registry.LocalMachine.CreateSubKey(Prefix + v + @"\Packages\" + GooglePackage).Close();
            Registry.LocalMachine.CreateSubKey(Prefix + v + @"\InstalledProducts\RalreTra.GoogleCodeSearch.GoogleCodeSearch").Close();
            using (var menus = Registry.LocalMachine.CreateSubKey(Prefix + v + @"\Menus")) menus.SetValue(GooglePackage, ", 1000, 1");
        }
        // Another spelling of the unregister switch; the log check below confirms that the tool
        // ran in UnRegister Mode.
        Run("-uninstall");
        foreach (string v in Versions)
        {
            Assert.Null(Open(v, @"\Packages\" + Package));
            Assert.Null(Open(v, @"\Packages\" + GooglePackage));
            Assert.Null(Open(v, @"\InstalledProducts\RalreTra.VisualStudio.VisualStudioPlugin"));
            Assert.Null(Open(v, @"\InstalledProducts\RalreTra.GoogleCodeSearch.GoogleCodeSearch"));
            // The Menus key must still exist, because it is used without a null check, but it must
            // hold no values.
            using (var menus = Open(v, @"\Menus")) Assert.Empty(menus.GetValueNames());
        }
        Assert.Contains("UnRegister Mode", Log());
    }
}
