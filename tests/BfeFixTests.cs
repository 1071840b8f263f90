/*
 * Runs BfeFix against the registry, with the constructor, run before each test, clearing the BFE
 * key first. One test seeds a key holding every value kind and awkward names, expects the rebuild
 * to fail and the key to read back unchanged. Another starts with no key and checks the error
 * built from an access-control read. The last checks that the main window's command publishes the
 * fix's message as Result.
 */
using System;
using System.Linq;
using BaseFilterEngineFix;
using BaseFilterEngineFix.ViewModels;
using Microsoft.Win32;
using Xunit;

// Mono cannot set registry permissions, so here ApplyFix always rolls back.
public class BfeFixTests
{
    const string ServicesPath = @"System\CurrentControlSet\Services";

    public BfeFixTests()
    {
        // Passing false makes the delete quiet when BFE is already gone.
        Registry.LocalMachine.CreateSubKey(ServicesPath).DeleteSubKeyTree("BFE", false);
    }

    [Fact]
    public void FailedRebuildRestoresTheSavedKey()
    {
        Environment.SetEnvironmentVariable("SystemRoot", @"C:\Windows");
        using (var bfe = Registry.LocalMachine.CreateSubKey(ServicesPath + @"\BFE"))
        {
            bfe.SetValue("", "default");
            // Quotes, a trailing backslash and a newline test the .reg escaping round trip.
            bfe.SetValue("Name \"quoted\" \\", "line\nbreak", RegistryValueKind.String);
            bfe.SetValue("ImagePath", @"%SystemRoot%\system32\svchost.exe", RegistryValueKind.ExpandString);
            bfe.SetValue("RequiredPrivileges", new[] { "SeAuditPrivilege", "SeImpersonatePrivilege" }, RegistryValueKind.MultiString);
            // -2 and long.MaxValue check that sign and width survive the byte conversion.
            bfe.SetValue("Start", -2, RegistryValueKind.DWord);
            bfe.SetValue("Stamp", long.MaxValue, RegistryValueKind.QWord);
            bfe.CreateSubKey("Parameters").SetValue("Blob", new byte[] { 0, 1, 255 }, RegistryValueKind.Binary);
        }
        var before = Dump(ServicesPath + @"\BFE");

        var fix = FixFactory.CreateFix();
        Assert.False(fix.ApplyFix());

        // Equal dumps mean the restore rebuilt every value and the Parameters subkey with the same
        // kinds and data.
        Assert.Equal(before, Dump(ServicesPath + @"\BFE"));
        Assert.Equal(ResourceManager.GetResourceStringById("BfeKeyFailedBackupSuccessful", true), fix.ErrorMessage);
    }

    [Fact]
    public void FailedRebuildWithoutAKeyLeavesNoneAndReportsTheError()
    {
        var fix = FixFactory.CreateFix();
        Assert.False(fix.ApplyFix());

        Assert.Null(Registry.LocalMachine.OpenSubKey(ServicesPath + @"\BFE"));
        // The fix's error is expected to carry this same exception's message.
        var error = Assert.ThrowsAny<Exception>(() => Registry.LocalMachine.OpenSubKey(ServicesPath).GetAccessControl());
        Assert.Equal(string.Format(ResourceManager.GetResourceStringById("BfeKeyFailedNoBackup", true), error.Message), fix.ErrorMessage);
    }

    [Fact]
    public void ApplyButtonShowsTheFixOutcome()
    {
        var fix = FixFactory.CreateFix();
        var model = new MainWindowVM { Fix = fix };
        string changed = null;
        model.PropertyChanged += (sender, e) => changed = e.PropertyName;

        model.ApplyFixCommand.Execute(null);

        Assert.Equal("Result", changed);
        // On failure the window shows ErrorMessage unchanged.
        Assert.Equal(fix.ErrorMessage, model.Result);
    }

    /// <summary>
    /// Sorting names and subkeys makes the text independent of enumeration order, and arrays are
    /// flattened so Equal compares contents.
    /// </summary>
    static string Dump(string path)
    {
        using (var key = Registry.LocalMachine.OpenSubKey(path))
        {
            var text = path + "\n";
            foreach (var name in key.GetValueNames().OrderBy(n => n))
            {
                var value = key.GetValue(name, null, RegistryValueOptions.DoNotExpandEnvironmentNames);
                text += string.Format("{0}={1}:{2}\n", name, key.GetValueKind(name),
                    value is byte[] ? BitConverter.ToString((byte[])value) : value is string[] ? string.Join("|", (string[])value) : value);
            }
            return key.GetSubKeyNames().OrderBy(n => n).Aggregate(text, (all, sub) => all + Dump(path + "\\" + sub));
        }
    }
}
