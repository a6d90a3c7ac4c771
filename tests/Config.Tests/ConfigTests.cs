/*
 * Drives Config through MForm in-process and, for OK and Escape, as a separate process steered
 * with xdotool. The static constructor points ProgramFiles, the registry and the working folder
 * into a wiped temporary tree. Each test's constructor removes the .sac keys and the install
 * folder and resets the language. Helpers click check boxes through OnClick, press buttons while a
 * timer answers message boxes by caption, and read back registry keys and installed files.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Config;
using Microsoft.Win32;
using Xunit;

// Config's jobs through MForm as Program builds it, with the working folder, ProgramFiles and
// the registry (MONO_REGISTRY_PATH) in a temporary folder. Needs an X display.
public class ConfigTests : IDisposable
{
	static readonly string Root = Path.Combine(Path.GetTempPath(), "config-tests");
	static readonly string Work = Path.Combine(Root, "work"), Install = Path.Combine(Root, "pf", "ScriptAutoClicker");
	static readonly string[] Subs = { "AddIcon", "AddConfLaunch", "AddCreateNew", "AddEdit" };
	MForm form;

	/// <summary>
	/// Runs once, before any test touches the registry or builds an MForm.
	/// </summary>
	static ConfigTests()
	{
		if (Directory.Exists(Root))
			Directory.Delete(Root, true); // the last run's
		Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Root, "pf"));
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
		Directory.CreateDirectory(Work);
		Directory.SetCurrentDirectory(Work);
	}

	public ConfigTests()
	{
		// With false, no exception is thrown when a key is missing, so each test starts without an
		// association.
		Registry.ClassesRoot.DeleteSubKeyTree(".sac", false);
		Registry.ClassesRoot.DeleteSubKeyTree("ScriptAutoClicker", false);
		if (Directory.Exists(Install))
			Directory.Delete(Install, true);
		// CurrLocale is static, and a test may have switched it.
		LocaleData.LocaleData.CurrLocale = "English";
	}

	public void Dispose()
	{
		form?.Dispose();
		Application.DoEvents(); // so that its windows are gone before another test looks for one
	}

	MForm Start()
	{
		// Only one window at a time. Parameter.All is static, so a new window's parameters replace
		// the old ones under the same names.
		form?.Dispose();
		form = new MForm();
		form.Show();
		Application.DoEvents();
		return form;
	}

	static CheckBox Box(string name) => ((CBParameter)Parameter.All[name]).ToggleBox;

	/// <summary>
	/// The protected OnClick is invoked through reflection so the check box toggles and raises
	/// Click as on a user click.
	/// </summary>
	static void Click(string name) =>
		typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Box(name), new object[] { EventArgs.Empty });

	static RegistryKey Key(string path) => Registry.ClassesRoot.OpenSubKey(path);

	static string Cap(string key) => LocaleData.LocaleData.Translate("Cap|" + key);

	static bool Installed(string file) => File.Exists(Path.Combine(Install, file));

	// Clicks the button and answers each message box by its caption's key (OK where answers has none); returns their captions.
	static List<string> Press(string button, params (string key, DialogResult answer)[] answers)
	{
		var asked = new List<string>();
		// The Windows Forms timer ticks on the UI thread inside each message box's modal loop.
		// PerformClick blocks until the handler returns, so every box shown meanwhile is answered.
		using (var timer = new Timer { Interval = 50 })
		{
			timer.Tick += (s, e) =>
			{
				// An unanswered modal box still has DialogResult None. ToList copies the list
				// first, because setting DialogResult closes the box and changes OpenForms.
				foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.DialogResult == DialogResult.None).ToList())
				{
					asked.Add(box.Text);
					// With no matching key, FirstOrDefault gives the default tuple, whose answer
					// is None, so OK is chosen.
					var answer = answers.FirstOrDefault(a => Cap(a.key) == box.Text).answer;
					box.DialogResult = answer == DialogResult.None ? DialogResult.OK : answer;
				}
			};
			timer.Start();
			((ButtonParameter)Parameter.All[button]).B.PerformClick();
		}
		return asked;
	}

	// Starts Config.exe in a working folder of its own; for each step, focuses the window of that name and types the key.
	static string RunConfig(params (string window, string key)[] steps)
	{
		var dir = Directory.CreateDirectory(Path.Combine(Root, "child")).FullName;
		// Runs the Config assembly under mono in its own folder, so the files it unpacks land
		// there.
		using (var config = Process.Start(new ProcessStartInfo("mono", '"' + typeof(MForm).Assembly.Location + '"') { WorkingDirectory = dir, UseShellExecute = false }))
		{
			foreach (var (window, key) in steps)
			{
				// xdotool waits until a visible window whose name matches the regex exists, capped
				// at 60 s by timeout, and focuses it so the key goes there.
				Process.Start("timeout", $"60 xdotool search --sync --onlyvisible --name \"{window}\" windowfocus --sync").WaitForExit();
				Process.Start("xdotool", "key " + key).WaitForExit();
			}
			// A process still running after 60 s is killed rather than left open, and the test
			// fails.
			bool exited = config.WaitForExit(60000);
			if (!exited)
				config.Kill();
			Assert.True(exited);
			Assert.Equal(0, config.ExitCode);
		}
		return dir;
	}

	/// <summary>
	/// Combo boxes are skipped because their text is the chosen language name, which is not
	/// translated.
	/// </summary>
	static IEnumerable<string> Texts(Form f) => f.Controls.Cast<Control>().Where(c => !(c is ComboBox)).Select(c => c.Text);

	[Fact]
	public void WindowOpensWithItsControlsInEnglish()
	{
		var f = Start();
		var lang = ((LParameter)Parameter.All["CurrLang"]).L;
		Assert.Equal(new[] { "English", "Russian" }, lang.Items.Cast<string>());
		Assert.Equal("English", lang.SelectedItem);
		Assert.Equal(new[] { "Language:", "Associate .sac files with ScriptAutoClicker", "Show the .sac icon", "Add \"Launch with parameters\"",
			"Add .sac to the \"New\" menu", "Add \"Edit\"", "OK", "Apply" }, Texts(f));
		// Every control must be visible and inside the client area, showing that the window was
		// sized to its layout.
		Assert.All(f.Controls.Cast<Control>(), c => Assert.True(c.Visible && f.ClientRectangle.Contains(c.Bounds), c.Text));
	}

	[Fact]
	public void ChoosingRussianRetranslatesEveryText()
	{
		var f = Start();
		((LParameter)Parameter.All["CurrLang"]).L.SelectedItem = "Russian";
		Assert.Equal("Russian", LocaleData.LocaleData.CurrLocale);
		// In every text, the first letter must be Cyrillic. Leading quotes and punctuation are
		// allowed.
		Assert.All(Texts(f), t => Assert.Matches("^[^A-Za-z]*[А-Яа-я]", t));
		Assert.All(f.Controls.Cast<Control>(), c => Assert.True(f.ClientRectangle.Contains(c.Bounds), c.Text));
	}

	[Fact]
	public void AssociationBoxChecksAndHidesItsSubBoxesAndFollowsThem()
	{
		Start();
		Click("AssociateDotSAC");
		Assert.All(Subs.Append("AssociateDotSAC"), n => Assert.Equal(CheckState.Checked, Box(n).CheckState));
		Click("AssociateDotSAC");
		Assert.Equal(CheckState.Unchecked, Box("AssociateDotSAC").CheckState);
		Assert.All(Subs, n => Assert.False(Box(n).Visible));
		Click("AssociateDotSAC");
		Click("AddEdit");
		Assert.Equal(CheckState.Indeterminate, Box("AssociateDotSAC").CheckState);
		// After re-checking, unchecking only AddEdit leaves the parent Indeterminate and the other
		// three checked and shown.
		Assert.All(Subs, n => Assert.Equal(n != "AddEdit", Box(n).Checked && Box(n).Visible));
	}

	[Fact]
	public void ApplyWritesTheAssociationAndInstallsWhatIsChosen()
	{
		Start();
		Click("AssociateDotSAC");
		Press("Apply");
		Assert.Equal("ScriptAutoClicker", Key(".sac").GetValue(""));
		Assert.Equal(1, Key("ScriptAutoClicker").GetValue("version"));
		Assert.Contains("Executor.exe", (string)Key(@"ScriptAutoClicker\shell\exec\command").GetValue(""));
		Assert.All(new[] { @".sac\ShellNew", @"ScriptAutoClicker\DefaultIcon", @"ScriptAutoClicker\shell\params_exec", @"ScriptAutoClicker\shell\edit" },
			k => Assert.NotNull(Key(k)));
		Assert.All(new[] { "Executor.exe", "Icon.ico", "Editor.exe" }, f => Assert.True(Installed(f), f));
		Assert.Equal("CurrLang=English", File.ReadAllText(Path.Combine(Install, "Settings.ini")).Trim());
		Click("AddIcon");
		Click("AddCreateNew");
		Click("AddEdit");
		Press("Apply");
		// With the icon, "New" and edit entries unchecked, their keys go. params_exec stays
		// because AddConfLaunch is still checked.
		Assert.All(new[] { @".sac\ShellNew", @"ScriptAutoClicker\DefaultIcon", @"ScriptAutoClicker\shell\edit" }, k => Assert.Null(Key(k)));
		Assert.NotNull(Key(@"ScriptAutoClicker\shell\params_exec"));
		Assert.False(Installed("Icon.ico"));
	}

	[Fact]
	public void NewStartShowsTheAppliedState()
	{
		Start();
		Click("AddConfLaunch");
		Click("AddEdit");
		((LParameter)Parameter.All["CurrLang"]).L.SelectedItem = "Russian";
		Press("Apply");
		// Resets the static language so the next start must take Russian from the saved
		// Settings.ini.
		LocaleData.LocaleData.CurrLocale = "English";
		Start();
		Assert.Equal("Russian", ((LParameter)Parameter.All["CurrLang"]).L.SelectedItem);
		Assert.Equal(CheckState.Indeterminate, Box("AssociateDotSAC").CheckState);
		// In Subs order, AddConfLaunch and AddEdit were unchecked by the clicks.
		Assert.Equal(new[] { true, false, false, true }, Subs.Select(n => Box(n).Checked));
	}

	[Fact]
	public void SacHeldByAnotherProgramOrANewerVersionIsAskedAbout()
	{
		Registry.ClassesRoot.CreateSubKey(".sac").SetValue("", "Notepad");
		Start();
		// Abort leaves Notepad's claim and writes no ScriptAutoClicker key; Ignore then takes .sac
		// over.
		Assert.Equal(new[] { Cap("reg used") }, Press("Apply", ("reg used", DialogResult.Abort)));
		Assert.Equal("Notepad", Key(".sac").GetValue(""));
		Assert.Null(Key("ScriptAutoClicker"));
		Press("Apply", ("reg used", DialogResult.Ignore));
		Assert.Equal("ScriptAutoClicker", Key(".sac").GetValue(""));
		var newer = Registry.ClassesRoot.CreateSubKey("ScriptAutoClicker");
		newer.SetValue("version", 2);
		newer.CreateSubKey(@"shell\exec\command").SetValue("", "newer");
		// Against a stored version 2, Cancel leaves the newer key and its command untouched.
		Assert.Contains(Cap("reg ver"), Press("Apply", ("reg ver", DialogResult.Cancel)));
		Assert.Equal(2, Key("ScriptAutoClicker").GetValue("version"));
		Assert.Equal("newer", Key(@"ScriptAutoClicker\shell\exec\command").GetValue(""));
	}

	[Fact]
	public void ApplyWithoutTheAssociationRemovesKeysInstallAndUnpackedFiles()
	{
		Start();
		Press("Apply");
		// Lib, under the working folder, comes from the first Apply; this file stands for one the
		// user made.
		File.WriteAllText(Path.Combine("Lib", "mine.sac"), "");
		Click("AssociateDotSAC");
		Click("AssociateDotSAC");
		// Answering No to both keeps Settings.ini in the install folder and only the user's file
		// in Lib. Later, Yes to both removes the install folder and empties the working folder.
		Assert.Equal(new[] { Cap("SettingsDel"), Cap("LibDel"), Cap("NeedRestart") },
			Press("Apply", ("SettingsDel", DialogResult.No), ("LibDel", DialogResult.No)));
		Assert.Null(Key(".sac"));
		Assert.Null(Key("ScriptAutoClicker"));
		Assert.Equal(new[] { Path.Combine(Install, "Settings.ini") }, Directory.GetFileSystemEntries(Install));
		Assert.Equal(new[] { Path.Combine(Work, "Lib", "mine.sac") }, Directory.GetFileSystemEntries(Work, "*", SearchOption.AllDirectories).Where(File.Exists));
		Click("AssociateDotSAC");
		Press("Apply");
		Assert.True(Installed("Executor.exe") && File.Exists(Path.Combine("Lib", "readme.txt")));
		Click("AssociateDotSAC");
		Press("Apply", ("SettingsDel", DialogResult.Yes), ("LibDel", DialogResult.Yes));
		Assert.False(Directory.Exists(Install));
		Assert.Empty(Directory.GetFileSystemEntries(Work));
	}

	[Fact]
	public void OkSavesAndExits()
	{
		// Return confirms OK and then the restart notice. SAC.exe must land in the child folder,
		// but Icon.ico and Editor.exe must not.
		var dir = RunConfig(("^OK$", "Return"), ("^Restart needed$", "Return"));
		Assert.Equal("ScriptAutoClicker", Key(".sac").GetValue(""));
		Assert.False(File.Exists(Path.Combine(dir, "Icon.ico")) || File.Exists(Path.Combine(dir, "Editor.exe")));
		Assert.True(File.Exists(Path.Combine(dir, "SAC.exe")));
	}

	[Fact]
	public void EscapeExitsWithoutSaving()
	{
		// Escape in the first window must leave no association and no install folder.
		RunConfig(("^OK$", "Escape"));
		Assert.Null(Key(".sac"));
		Assert.False(Directory.Exists(Install));
	}
}
