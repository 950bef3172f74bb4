/*
 * Tests the troubleshooter through its configuration loader, its program dialog and the main
 * window's private check methods. Each test gets its own temporary folder holding an empty
 * present.dll, and Dispose removes the test registry key, that folder and the configuration file.
 * Helpers build the XML configuration from string fragments, and Load writes it to the working
 * directory and loads it as the main window does. Call and Field reach private members by
 * reflection, and Answer clicks through modal windows so calls that block on a dialog return.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Troubleshooter;
using Xunit;

public class TroubleshooterTests : IDisposable
{
    /// <summary>
    /// SubKey is relative to HKEY_CURRENT_USER for DeleteSubKeyTree and OpenSubKey, while TestKey
    /// is the full name that Registry.SetValue and GetValue need.
    /// </summary>
    const string SubKey = @"Software\TroubleshooterTests";
    const string TestKey = @"HKEY_CURRENT_USER\" + SubKey;
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh folder.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    public TroubleshooterTests()
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "present.dll"), "");
    }

    public void Dispose()
    {
        // With false, no exception is thrown when a test never created the key.
        Registry.CurrentUser.DeleteSubKeyTree(SubKey, false);
        Directory.Delete(folder, true);
        // The file sits in the working directory, where WriteConfig puts it; File.Delete does not
        // throw when it is already gone.
        File.Delete("TblshConfig.xml");
    }

    /// <summary>
    /// Booleans interpolate as "True" or "False", which the Keep replacement in the loader test
    /// relies on.
    /// </summary>
    static string Flags(bool critical, bool continueOnError, string error) =>
        $"Critical=\"{critical}\" ContinueOnError=\"{continueOnError}\" Error=\"{error}\"";

    /// <summary>
    /// A value is never critical and always continues on error, and its error text is its name plus
    /// " is wrong", so "New" gives the row "New is wrong".
    /// </summary>
    static string Value(string name, string type, string def, bool keep, bool checkValue) =>
        $"<Value Name=\"{name}\" Type=\"{type}\" Default=\"{def}\" {Flags(false, true, name + " is wrong")} Keep=\"{keep}\" CheckValue=\"{checkValue}\" />";

    /// <summary>
    /// Every registry check has one key named K, so a placeholder addresses a value as
    /// $application|check|K|value$.
    /// </summary>
    static string RegCheck(string name, string values) =>
        $"<Check Name=\"{name}\" Type=\"Registry\"><Regkey Name=\"K\" Key=\"{TestKey}\">{values}</Regkey></Check>";

    /// <summary>
    /// Not static because it needs this test's folder.
    /// </summary>
    string FSCheck(string name, string files) =>
        $"<Check Name=\"{name}\" Type=\"FS\"><Folder Name=\"F\" Path=\"{folder}\">{files}</Folder></Check>";

    static string FileEntry(string name, bool critical, bool continueOnError) =>
        $"<File Name=\"{name}\" {Flags(critical, continueOnError, name + " is missing")} />";

    static string ObjCheck(string name, string progID) =>
        $"<Check Name=\"{name}\" Type=\"ObjCreation\"><Object Name=\"O\" ProgID=\"{progID}\" {Flags(false, true, "Object failed")} /></Check>";

    /// <summary>
    /// Every configuration lists one program, Player, whose process LornenorPlayer the loader test
    /// expects.
    /// </summary>
    static void WriteConfig(string applications) =>
        File.WriteAllText("TblshConfig.xml", "<Troubleshooter><CheckAppRuns><Program Name=\"Player\" Process=\"LornenorPlayer\" />" +
            "</CheckAppRuns>" + applications + "</Troubleshooter>");

    static string App(string name, string checks) => $"<Application Name=\"{name}\">{checks}</Application>";

    // A main window with the configuration loaded as frmMain_Load loads it.
    static frmMain Load(string applications)
    {
        WriteConfig(applications);
        frmMain form = new frmMain();
        // Failing here shows a broken configuration at once instead of as a later, unrelated
        // assertion.
        Assert.True(form.CheckData.LoadXML());
        return form;
    }

    static object Call(object target, string method, params object[] args)
    {
        try
        {
            // Finds private instance methods by name only, so the arguments must match the single
            // method of that name.
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }
        catch (TargetInvocationException ex)
        {
            // Rethrows what the called method threw, not the reflection wrapper.
            throw ex.InnerException;
        }
    }

    static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

    /// <summary>
    /// The first column of each row is dropped and the others are joined with "|"; a program row of
    /// Me and Running gives "Running".
    /// </summary>
    static string[] Rows(Form form, string list) =>
        Field<ListView>(form, list).Items.Cast<ListViewItem>().Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text))).ToArray();

    // Every modal window that opens while the action runs is answered as a user would: with its
    // accept button, or with its cancel button when cancel is set.
    static void Answer(Action action, bool cancel = false)
    {
        // A Windows Forms timer ticks on the UI thread, and a modal window's message loop keeps
        // those ticks coming while it blocks.
        Timer timer = new Timer { Interval = 500 };
        timer.Tick += (s, e) =>
        {
            // The list is copied first because clicking closes windows and changes OpenForms.
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
                (cancel && f.CancelButton != null ? f.CancelButton : f.AcceptButton).PerformClick();
        };
        timer.Start();
        // Disposing the timer stops it clicking windows in later tests.
        try { action(); }
        finally { timer.Dispose(); }
    }

    [Fact]
    public void LoadXML_BuildsEachCheckTypeAndFailsOnAMissingOrMalformedFile()
    {
        // A ProgID that does not exist still loads, since loading only builds the check objects.
        WriteConfig(App("A", RegCheck("R", Value("V", "string", "x", false, true)) + FSCheck("F", FileEntry("f", false, true)) + ObjCheck("O", "No.Such")));
        TroubleshooterXML data = new TroubleshooterXML();
        Assert.True(data.LoadXML());
        Assert.Equal("LornenorPlayer", data.arrCheckAppRuns.Single().strProcess);
        Assert.Equal(new[] { typeof(RegistryCheck), typeof(FSCheck), typeof(ObjectCreationCheck) }, data.arrAppToCheck.Single().arrChecks.Select(c => c.GetType()));
        Assert.Equal("V", ((RegistryCheck)data.arrAppToCheck[0].arrChecks[0]).arrKeys[0].arrValues[0].strName);

        // "no" is not a boolean, so loading fails; the next call fails because the file is gone.
        WriteConfig(App("A", RegCheck("R", Value("V", "string", "x", false, true).Replace("Keep=\"False\"", "Keep=\"no\""))));
        Assert.False(new TroubleshooterXML().LoadXML());
        File.Delete("TblshConfig.xml");
        Assert.False(new TroubleshooterXML().LoadXML());
    }

    [Fact]
    public void ConfigurationErrorShowsItsMessageAndStartsNoCheck()
    {
        // No Application element: showing the form answers its message, and it ends disposed with
        // the check timer off and nothing logged.
        WriteConfig("");
        frmMain form = new frmMain();
        Answer(() => form.Show());
        Assert.True(form.IsDisposed);
        Assert.False(Field<Timer>(form, "tmCheck").Enabled);
        Assert.Equal("", form.ErrLog.strErrors);
    }

    [Fact]
    public void CheckAppDialogShowsWhichProgramsRun()
    {
        // The test process surely runs, and the second name is expected to match none.
        CheckAppRuns[] apps = {
            new CheckAppRuns { strAppName = "Me", strProcess = System.Diagnostics.Process.GetCurrentProcess().ProcessName },
            new CheckAppRuns { strAppName = "Nobody", strProcess = "NoSuchProcess_4711" } };
        frmCheckApp dialog = new frmCheckApp(apps);
        // Show rather than ShowDialog raises Load without blocking, so the rows can be read.
        dialog.Show();
        Assert.Equal(new[] { "Running", "Not running" }, Rows(dialog, "lstApps"));
        dialog.Close();
    }

    [Fact]
    public void CancelInCheckAppDialogEndsBeforeAnyCheck()
    {
        frmMain form = Load(App("A", FSCheck("F", FileEntry("present.dll", false, true))));
        // Cancel is clicked in the program dialog that showing the main window opens.
        Answer(() => form.Show(), cancel: true);
        Assert.True(form.IsDisposed);
        Assert.False(Field<Timer>(form, "tmCheck").Enabled);
        Assert.Equal("", form.ErrLog.strErrors);
    }

    [Fact]
    public void RegistryCheckRepairsAWrongValueWithItsExpandedDefault()
    {
        Registry.SetValue(TestKey, "Dir", @"C:\App");
        Registry.SetValue(TestKey, "Path", "wrong");
        // Dir is only kept for placeholders, Path is wrong against $A|R|K|Dir$\bin, which expands
        // to C:\App\bin, and New is missing and gets created as DWORD 7: two found, two fixed.
        frmMain form = Load(App("A", RegCheck("R", Value("Dir", "string", "", true, false) + Value("Path", "string", @"$A|R|K|Dir$\bin", false, true) + Value("New", "dword", "7", false, false))));
        RegistryCheck check = (RegistryCheck)form.CheckData.arrAppToCheck[0].arrChecks[0];
        Assert.True((bool)Call(form, "CheckReg", "A", check));
        Assert.Equal(@"C:\App\bin", Registry.GetValue(TestKey, "Path", null));
        Assert.Equal(7, Registry.GetValue(TestKey, "New", null));
        Assert.Equal(new[] { "Registry value is corrupted|Fixed", "New is wrong|Fixed" }, Rows(form, "lstProblems"));
        Assert.Equal(2, form.nErrorsFound);
        Assert.Equal(2, form.nErrorsFixed);
        Assert.Contains("Current value: wrong Default: C:\\App\\bin", form.ErrLog.strErrors);
        Assert.Contains("\"Path\" for Key \"" + TestKey + "\"\r\nFixed.", form.ErrLog.strErrors);
    }

    [Fact]
    public void FileCheckReportsMissingFilesAndACriticalOneStopsItsApplication()
    {
        // In A, present.dll passes, optional.dll is missing but not critical, and core.dll is
        // missing and critical; the expected rows show that this ends A before any OK row for
        // Files and before Skipped, while B still runs.
        frmMain form = Load(App("A", FSCheck("Files", FileEntry("present.dll", true, false) + FileEntry("optional.dll", false, false) + FileEntry("core.dll", true, false)) + FSCheck("Skipped", ""))
            + App("B", FSCheck("Other", FileEntry("present.dll", true, false))));
        // Two ticks take the run through both applications.
        Answer(() => { for (int i = 0; i < 2; i++) Call(form, "tmCheck_Tick", null, EventArgs.Empty); });
        Assert.Equal(new[] { "A", "optional.dll is missing|Can't fix", "core.dll is missing|Can't fix", "B", "Other|OK" }, Rows(form, "lstProblems"));
        Assert.Equal(2, form.nErrorsFound);
        Assert.True(form.isCriticalErrors);
        Assert.Contains("File: " + folder + "\\core.dll is missed", form.ErrLog.strErrors);
    }

    [Fact]
    public void ObjectThatCannotBeCreatedIsReportedAndCounted()
    {
        // No.Such.Object cannot be created, so one error is counted and it cannot be fixed.
        frmMain form = Load(App("A", ObjCheck("Objects", "No.Such.Object")));
        ObjectCreationCheck check = (ObjectCreationCheck)form.CheckData.arrAppToCheck[0].arrChecks[0];
        Assert.True((bool)Call(form, "CheckObjCreation", "A", check));
        Assert.Equal(new[] { "Object failed|Can't fix" }, Rows(form, "lstProblems"));
        Assert.Equal(1, form.nErrorsFound);
        Assert.Contains("Creation object: O ProgID No.Such.Object is failed.", form.ErrLog.strErrors);
    }

    [Fact]
    public void WholeRunGoesThroughEveryCheckAndFinishesTheReport()
    {
        // Mode is 5 against a default of 3 with CheckValue set, so it is repaired to 3; the check
        // of type Other produces no row.
        Registry.SetValue(TestKey, "Mode", 5);
        frmMain form = Load(App("First", FSCheck("Files", FileEntry("present.dll", true, false)) + "<Check Name=\"Unknown\" Type=\"Other\" />" + RegCheck("Settings", Value("Mode", "dword", "3", false, true)))
            + App("Second", FSCheck("More files", FileEntry("gone.dll", false, true))));
        Call(form, "frmMain_Shown", form, EventArgs.Empty);
        // Four ticks reach the end of the run and write the summary.
        Answer(() => { for (int i = 0; i < 4; i++) Call(form, "tmCheck_Tick", null, EventArgs.Empty); });
        Assert.Equal(new[] { "First", "Files|OK", "Registry value is corrupted|Fixed", "Settings|OK", "Second", "gone.dll is missing|Can't fix", "More files|OK" },
            Rows(form, "lstProblems"));
        Assert.Equal(3, Registry.GetValue(TestKey, "Mode", null));
        string report = form.ErrLog.strErrors;
        // The header for First is written once, however many ticks pass through that application.
        Assert.Single(report.Split(new[] { "// First\r\n" }, StringSplitOptions.None).Skip(1));
        // Found 2 counts Mode and gone.dll, fixed 1 only Mode; the report ends with a line of 79
        // equal signs.
        Assert.EndsWith("Errors found: 2\r\n=      Errors fixed: 1\r\n=      Critical errors: False\r\n" + new string('=', 79), report);
        Assert.Equal("Errors found: 2", Field<Label>(form, "lbErrFound").Text);
        Assert.Equal("Errors repaired: 1", Field<Label>(form, "lbErrFixed").Text);
        Assert.True(Field<Button>(form, "btnSaveLog").Enabled);
    }

    [Fact]
    public void SaveReportWritesTheReportToTheChosenFile()
    {
        frmMain form = new frmMain();
        form.ErrLog.LogError("Something is wrong");
        string file = Path.Combine(folder, "Report.log");
        // The file name is preset, so the path the report is saved to is known to the test.
        Field<SaveFileDialog>(form, "saveFileDialog1").FileName = file;
        Answer(() => Call(form, "btnSaveLog_Click", null, EventArgs.Empty));
        Assert.Equal(form.ErrLog.strErrors, File.ReadAllText(file));
    }

    [Fact]
    public void PlaceholdersAndDefaultTypesFollowTheirRules()
    {
        frmMain form = Load(App("A", RegCheck("R", Value("Dir", "string", "", true, false))));
        Registry.SetValue(TestKey, "Dir", @"C:\App\");
        // CheckReg runs first, since the expected expansions below show $A|R|K|Dir$ yielding the
        // value Dir had, C:\App\.
        Call(form, "CheckReg", "A", form.CheckData.arrAppToCheck[0].arrChecks[0]);
        // Here "$$" gives a literal dollar sign.
        Assert.Equal("Price 50$ now", Call(form, "FindValue", "Price 50$$ now"));
        Assert.Equal(@"C:\App\x", Call(form, "FindValue", @"$A|R|K|Dir$x"));
        // "$-\$" after the placeholder trims its trailing backslash, turning C:\App\ into C:\App.
        Assert.Equal(@"C:\App", Call(form, "FindValue", @"$A|R|K|Dir$$-\$"));
        // An unknown placeholder expands to nothing, and a lone trailing "$" is dropped.
        Assert.Equal("ab", Call(form, "FindValue", "a$Unknown$b"));
        Assert.Equal("50", Call(form, "FindValue", "50$"));

        // "$$" after the placeholder leaves a literal "$", giving C:\App\$; the type "String" is
        // accepted despite its capital.
        Assert.True((bool)Call(form, "CreateRegValue", TestKey, new RegValueCheck { strName = "S", strType = "String", strDefValue = "$A|R|K|Dir$$$" }));
        Assert.Equal(@"C:\App\$", Registry.GetValue(TestKey, "S", null));
        Assert.True((bool)Call(form, "CreateRegValue", TestKey, new RegValueCheck { strName = "D", strType = "dword", strDefValue = "42" }));
        Assert.Equal(RegistryValueKind.DWord, Registry.CurrentUser.OpenSubKey(SubKey).GetValueKind("D"));
        // "many" cannot be a DWORD, so creation fails and "Can't fix value" is logged.
        Assert.False((bool)Call(form, "CreateRegValue", TestKey, new RegValueCheck { strName = "E", strType = "dword", strDefValue = "many" }));
        Assert.Contains("Can't fix value", form.ErrLog.strErrors);
    }
}
