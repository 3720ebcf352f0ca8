/*
 * Boots MainStart against packed logic assemblies written under streamingAssetsPath or the
 * persistent folder, then checks the text the boot appended to debug.log and what it printed to
 * the console. Ship writes a base and an exe assembly; the message packed into the exe is the text
 * the tests later expect on the console. The theory shows how the Replace and Update flags in
 * dll_status.txt choose between the shipped files and downloaded ones carrying a .new suffix, and
 * what status is left afterwards.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>MainStart.Start loads the packed logic assemblies and adds xClientProxy.</summary>
public class BootTests : HostTest
{
    // MainStart keeps its debug.log open for the process, so every boot here shares one persistent folder.
    static readonly string Persistent = Path.Combine(Path.GetTempPath(), "gameui-boot-" + Environment.ProcessId);
    GameObject main;

    public BootTests()
    {
        Application.persistentDataPath = Persistent;
        // Removes the .new files an earlier test wrote into the shared folder, so a later boot
        // cannot pick them up.
        if (Directory.Exists(Persistent + "/misc")) Directory.Delete(Persistent + "/misc", true);
        // The folder must exist before File.Delete, which throws when the directory is missing but
        // not when only the file is.
        Directory.CreateDirectory(Persistent);
        File.Delete(Persistent + "/dll_status.txt");
    }

    static void Ship(string folder, string suffix, string message)
    {
        Program.WritePacked(folder + "/misc/android/x3dLogic_base.bytes" + suffix, Program.PackLogic("x3dLogic_base", null));
        Program.WritePacked(folder + "/misc/android/x3dLogic_exe.bytes" + suffix, Program.PackLogic("x3dLogic_exe", message));
    }

    /// <summary>Starts MainStart as Unity does; gives the new debug.log lines and the console output.</summary>
    string[] Boot()
    {
        // The log's length before the boot, so the Substring below keeps only what this boot
        // appended.
        int logged = Program.ReadLog().Length;
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        // Console output is captured because the proxy's message is printed there; the finally
        // restores the real writer even when the boot throws.
        Console.SetOut(output);
        try
        {
            main = new GameObject("Main");
            main.transform.parent = root.transform;
            main.AddComponent<MainStart>();
            Frames(2);
        }
        finally { Console.SetOut(console); }
        return new[] { Program.ReadLog().Substring(logged), output.ToString() };
    }

    [Fact]
    public void Start_LoadsThePackedAssembliesAndRunsClientProxy()
    {
        Ship(Application.streamingAssetsPath, "", "shipped proxy started");
        string[] run = Boot();
        Assert.Contains("StartLogic clientproxy addcomponent", run[0]);
        Assert.Contains("shipped proxy started", run[1]);
        Assert.Equal("x3dLogic_exe", main.GetComponent("xClientProxy").GetType().Assembly.GetName().Name);
    }

    /// <summary>
    /// The first row: Replace alone uses the downloaded files and clears Replace afterwards. The
    /// second: Update alone uses them and leaves the status as written. The third: both flags keep
    /// the shipped files and leave the status unchanged.
    /// </summary>
    [Theory]
    [InlineData(true, false, true, "{\"Replace\":false,\"Update\":false}")]
    [InlineData(false, true, true, "{\"Replace\":false,\"Update\":true}")]
    [InlineData(true, true, false, "{\"Replace\":true,\"Update\":true}")]
    public void DllStatus_ChoosesTheDownloadedFiles(bool replace, bool update, bool usesDownload, string statusAfter)
    {
        Ship(Application.streamingAssetsPath, "", "shipped proxy started");
        // Downloaded copies sit beside the shipped ones under the persistent folder, with the .new
        // suffix and their own message.
        Ship(Persistent, ".new", "downloaded proxy started");
        File.WriteAllText(Persistent + "/dll_status.txt", "{\"Replace\":" + replace.ToString().ToLower() + ",\"Update\":" + update.ToString().ToLower() + "}");
        string[] run = Boot();
        Assert.Contains(usesDownload ? "downloaded proxy started" : "shipped proxy started", run[1]);
        Assert.Equal(statusAfter, File.ReadAllText(Persistent + "/dll_status.txt"));
    }

    [Fact]
    public void MissingFile_EndsInLoadAssemblyFailed()
    {
        string[] run = Boot();
        Assert.Contains("loadOriginBuffer buffer is null", run[0]);
        Assert.Contains("Load assembly failed", run[0]);
        Assert.Null(main.GetComponent("xClientProxy"));
    }

    [Fact]
    public void CorruptFile_LogsTheInflateErrorThenLoadAssemblyFailed()
    {
        // Three arbitrary bytes in place of the base file make inflation fail before any assembly
        // is loaded.
        Program.WritePacked(Application.streamingAssetsPath + "/misc/android/x3dLogic_base.bytes", new byte[] { 1, 2, 3 });
        string[] run = Boot();
        Assert.Contains("Inflate dll error", run[0]);
        Assert.Contains("Load assembly failed", run[0]);
    }
}
