/*
 * Runs each program twice or once and checks the result through firewall.xml, the only state
 * shared between runs. Within a test the first run starts with no stored entries and must create
 * one, and the second must find it. A run with no argument must fail and store nothing.
 */
using System.Diagnostics;
using System.Xml.Linq;
using Xunit;

// Each test runs a built program under mono, as a user would, in a fresh folder, and reads what
// it printed, its exit code and the entries that the firewall stand-in left in firewall.xml.
public class FireManXPTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own empty folder and never
    /// sees another test's firewall.xml.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(folder, true);

    (int ExitCode, string Output) Run(string program, params string[] args)
    {
        var start = new ProcessStartInfo("mono") { WorkingDirectory = folder, RedirectStandardOutput = true };
        // Climbs four levels from the test output folder to reach the folder holding each
        // program's project, then its net48 Debug build.
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "../../../..", program, "bin/Debug/net48/FireManXP.exe"));
        foreach (string arg in args)
            start.ArgumentList.Add(arg);
        using Process process = Process.Start(start)!;
        // Reads all of the output before waiting, so the child cannot stall on a full output pipe
        // while the test waits for it to exit.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    List<XElement> Stored(string entry)
    {
        string file = Path.Combine(folder, "firewall.xml");
        // A missing file counts as no entries, which is what the no-argument runs should leave
        // behind.
        return File.Exists(file) ? XDocument.Load(file).Descendants(entry).ToList() : new List<XElement>();
    }

    [Fact]
    public void VistaAddsTheRuleThenUpdatesIt()
    {
        var first = Run("001_FireManXP", "/opt/sync/Sync.exe");
        Assert.Equal(0, first.ExitCode);
        Assert.Contains("Rule is not found", first.Output);
        XElement rule = Assert.Single(Stored("FwRule"));
        Assert.Equal("Sync for Lazy", (string)rule.Element("Name"));
        Assert.Equal("/opt/sync/Sync.exe", (string)rule.Element("ApplicationName"));
        Assert.StartsWith("Wirelessly and automatically", (string)rule.Element("Description"));
        Assert.Equal(256, (int)rule.Element("Protocol"));
        Assert.True((bool)rule.Element("Enabled"));
        Assert.Equal("NET_FW_ACTION_ALLOW", (string)rule.Element("Action"));
        Assert.Equal(2, (int)rule.Element("Profiles"));

        // A different path on the second run still leaves a single rule, now holding the new path,
        // so the existing rule is changed rather than a second one added.
        var second = Run("001_FireManXP", "/opt/other/Other.exe");
        Assert.Equal(0, second.ExitCode);
        Assert.Contains("Rule is found!", second.Output);
        Assert.Equal("/opt/other/Other.exe", (string)Assert.Single(Stored("FwRule")).Element("ApplicationName"));
    }

    [Fact]
    public void XpAddsTheExceptionThenFindsIt()
    {
        var first = Run("002_FireManXP", "/opt/sync/Sync.exe");
        Assert.Equal(0, first.ExitCode);
        Assert.Contains("Rule is not found", first.Output);
        XElement app = Assert.Single(Stored("FwAuthorizedApplication"));
        Assert.Equal("Sync for Lazy", (string)app.Element("Name"));
        Assert.True((bool)app.Element("Enabled"));
        Assert.Equal("/opt/sync/Sync.exe", (string)app.Element("ProcessImageFileName"));
        Assert.Equal("NET_FW_SCOPE_LOCAL_SUBNET", (string)app.Element("Scope"));
        Assert.Equal("NET_FW_IP_VERSION_ANY", (string)app.Element("IpVersion"));

        var second = Run("002_FireManXP", "/opt/sync/Sync.exe");
        Assert.Equal(0, second.ExitCode);
        Assert.Contains("Rule is found!", second.Output);
        // The second run finds the stored exception and must not add a duplicate.
        Assert.Single(Stored("FwAuthorizedApplication"));
    }

    [Theory]
    [InlineData("001_FireManXP", "Error: ", "FwRule")]
    [InlineData("002_FireManXP", "Error:", "FwAuthorizedApplication")]
    public void WithNoArgumentFailsAndStoresNothing(string program, string error, string entry)
    {
        var run = Run(program);
        Assert.Equal(255, run.ExitCode);
        // Prefixing both strings with a newline makes the match hold only where the error text
        // starts a line.
        Assert.Contains("\n" + error, "\n" + run.Output);
        Assert.Empty(Stored(entry));
    }
}
