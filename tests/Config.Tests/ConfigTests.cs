using System;
using System.Collections.Generic;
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
	static readonly string Root = Path.Combine(Path.GetTempPath(), "config-tests-" + Guid.NewGuid());
	static readonly string Work = Path.Combine(Root, "work"), Install = Path.Combine(Root, "pf", "ScriptAutoClicker");
	static readonly string[] Subs = { "AddIcon", "AddConfLaunch", "AddCreateNew", "AddEdit" };
	MForm form;

	static ConfigTests()
	{
		Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Root, "pf"));
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
		Directory.CreateDirectory(Work);
		Directory.SetCurrentDirectory(Work);
	}

	public ConfigTests()
	{
		Registry.ClassesRoot.DeleteSubKeyTree(".sac", false);
		Registry.ClassesRoot.DeleteSubKeyTree("ScriptAutoClicker", false);
		if (Directory.Exists(Install))
			Directory.Delete(Install, true);
		LocaleData.LocaleData.CurrLocale = "English";
	}

	public void Dispose() => form?.Dispose();

	MForm Start()
	{
		form?.Dispose();
		form = new MForm();
		form.Show();
		Application.DoEvents();
		return form;
	}

	static CheckBox Box(string name) => ((CBParameter)Parameter.All[name]).ToggleBox;

	static void Click(string name) =>
		typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Box(name), new object[] { EventArgs.Empty });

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
		Assert.All(f.Controls.Cast<Control>(), c => Assert.True(c.Visible && f.ClientRectangle.Contains(c.Bounds), c.Text));
	}

	[Fact]
	public void ChoosingRussianRetranslatesEveryText()
	{
		var f = Start();
		((LParameter)Parameter.All["CurrLang"]).L.SelectedItem = "Russian";
		Assert.Equal("Russian", LocaleData.LocaleData.CurrLocale);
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
		Assert.All(Subs, n => Assert.Equal(n != "AddEdit", Box(n).Checked && Box(n).Visible));
	}
}
