/*
 * Integration tests copy the example host, the subassembly and its template into a fresh temporary
 * folder, run the host under mono, and compare its combined output with one expected line per
 * entry point. They check that the first run creates the proxy library, that it is rebuilt only
 * when older than the template, that it still loads once the template is gone, and that a template
 * that fails to compile makes the run fail. The constructor prepares the folder and Dispose
 * deletes it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Each test runs the example host with mono in a fresh folder of its own, since the class
// initialises once per process and reads the template beside the process's executable.
public class EntryPointTests : IDisposable
{
    /// <summary>
    /// xUnit creates one instance per test, so the new GUID gives every test its own folder.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    string Template { get { return Path.Combine(folder, "ProxyDllTemplate.tpl"); } }
    string Library { get { return Path.Combine(folder, "6701ba65a8a0450fadbe0c4ae7fe95ac_Proxy.dll"); } }

    public EntryPointTests()
    {
        Directory.CreateDirectory(folder);
        foreach (string file in new[] { "Host.exe", "Subassembly.dll", "ProxyDllTemplate.tpl" })
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(folder, file));
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    int Run(out string output)
    {
        ProcessStartInfo start = new ProcessStartInfo("mono", "Host.exe")
        {
            WorkingDirectory = folder,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using (Process process = Process.Start(start))
        {
            // Reading stderr asynchronously while stdout is read to the end keeps either pipe from
            // filling and blocking the child; stderr text is appended after stdout.
            var error = process.StandardError.ReadToEndAsync();
            output = process.StandardOutput.ReadToEnd() + error.Result;
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    static string Lines(string version)
    {
        // Expected output is the four names in call order, each followed by the class name, the id
        // and the version, one line each.
        return string.Concat(new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }
            .Select(name => name + " RAD_StationTracks 6701ba65a8a0450fadbe0c4ae7fe95ac " + version + Environment.NewLine));
    }

    void AssertRunPrints(string version)
    {
        string output;
        Assert.Equal(0, Run(out output));
        Assert.Equal(Lines(version), output);
    }

    [Fact]
    public void FirstRunBuildsLibraryAndReachesEachEntryPoint()
    {
        Assert.False(File.Exists(Library));
        AssertRunPrints("13.4.214.0");
        Assert.True(File.Exists(Library));
    }

    [Fact]
    public void LibraryIsKeptWhenNewerAndRebuiltWhenOlderThanTemplate()
    {
        AssertRunPrints("13.4.214.0");
        // Editing the version placeholder makes a rebuild visible as "rebuilt" in the output.
        File.WriteAllText(Template, File.ReadAllText(Template).Replace("%Version_Proxy%", "rebuilt"));
        DateTime changed = File.GetLastWriteTime(Template);

        // An hour newer than the template, the library is kept, so the old version still prints.
        File.SetLastWriteTime(Library, changed.AddHours(1));
        AssertRunPrints("13.4.214.0");

        // An hour older, the library is rebuilt from the edited template.
        File.SetLastWriteTime(Library, changed.AddHours(-1));
        AssertRunPrints("rebuilt");
    }

    [Fact]
    public void LibraryBuiltEarlierIsLoadedWithoutTemplate()
    {
        AssertRunPrints("13.4.214.0");
        File.Delete(Template);
        AssertRunPrints("13.4.214.0");
    }

    [Fact]
    public void TemplateThatDoesNotCompileIsReportedWithCompilerErrors()
    {
        // CS0103 is the C# error for a name that does not exist in the current context.
        File.WriteAllText(Template, File.ReadAllText(Template).Replace("Say(\"Draw\");", "Undefined();"));
        string output;
        Assert.NotEqual(0, Run(out output));
        Assert.Contains("Failed to compile assembly from source!", output);
        Assert.Contains("CS0103", output);
    }
}
