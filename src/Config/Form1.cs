/*
 * Builds a settings window that registers or removes the .sac file association in the Windows
 * registry, and extracts or deletes the helper executables and library files packed into the
 * program's resources. CBParameter supplies tri-state checkboxes arranged as a tree, and Save
 * reads their effective state through GetCBChecked. The constructor creates the parameters, then
 * Load fills them from the registry. The Ok and Apply buttons run Save, and Ok then runs
 * ClearAndExit. LibDir records every library file LoadLib writes so the removal path can delete
 * exactly those files, while DeleteFolder with FolderCleaner empties the install folder but spares
 * listed files.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using LocaleData;
using SettingsData;
using PABCSystem_implementation______;
using static PABCSystem.PABCSystem;

namespace Config
{
	/// <summary>
	/// Checkbox parameter whose children are indented beneath it and shown only while it is not
	/// unchecked; its state is driven by clicks and by its children's states.
	/// </summary>
	public class CBParameter : Parameter
	{
		internal CheckBox ToggleBox;

		protected internal CBParameter() : base()
		{
		}
    
		internal CBParameter(string Name, CheckState State = CheckState.Unchecked) : base(Name)
		{
			// The box is added to Program.f, so the form has to be assigned before any CBParameter
			// is created.
			ToggleBox = new CheckBox();
			Program.f.Controls.Add(ToggleBox);
			// With AutoCheck off, a click does not cycle the tri-state by itself; the Click
			// handler below decides the new state.
			ToggleBox.AutoCheck = false;
			ToggleBox.AutoSize = true;
			ToggleBox.CheckState = State;
      ToggleBox.KeyDown += (s, e) =>
      {
	      if (e.KeyCode == Keys.Escape) Halt();
      };

      ToggleBox.Click += (sender1, e1) =>
      {
	      // Clicking a checked box clears only this box; clicking an unchecked or indeterminate
	      // one checks it and every checkbox child below it. The parent then recomputes its own
	      // state, and the whole layout is redone because children appear or disappear.
	      if  (ToggleBox.CheckState == CheckState.Checked)  
		      ToggleBox.CheckState = CheckState.Unchecked;  
	      else  
	        SetChecked();
	      if (Parent != null) Parent.SubParStateChanged();
	      ValidatePosAll();
      };

      // Recomputes this box from its children, where non-checkbox children count as checked: all
      // checked gives Checked, and at least one gives Indeterminate. For example, children Checked
      // and Unchecked give Indeterminate. When no child counts, or there are no children, the
      // state is left as it was.
      SubParStateChanged += () =>
      {
	      if (SubPar.Count != 0)
	      {
		      if (SubPar.All(a => !(a is CBParameter) || (a as CBParameter).ToggleBox.CheckState == CheckState.Checked)) 
			      ToggleBox.CheckState = CheckState.Checked;
		      else if (SubPar.Any(a => !(a is CBParameter) || (a as CBParameter).ToggleBox.CheckState == CheckState.Checked)) 
			      ToggleBox.CheckState = CheckState.Indeterminate;
	      }
      };
		}
		
		/// <summary>
		/// Checks this box and, recursively, every checkbox descendant; other parameter kinds are
		/// skipped.
		/// </summary>
		internal void SetChecked()
		{
			ToggleBox.CheckState = CheckState.Checked;

			foreach (Parameter a in SubPar)
			{
				if (a is CBParameter b) b.SetChecked();
			}
		}
		
		internal override void SetVis(bool val)
		{
			base.SetVis(val);

			ToggleBox.Visible = val;
		}
		
		/// <summary>
		/// Indeterminate counts as checked, but a box under an effectively unchecked checkbox
		/// parent reports false, so Save ignores options whose branch is switched off.
		/// </summary>
		internal override bool GetCBChecked()
		{
			if (Parent is CBParameter && Parent.GetCBChecked() == false) 
				return false;

			return ToggleBox.CheckState != CheckState.Unchecked;
		}
		
		/// <summary>
		/// Places this box at (x, y), moves y down by its height plus a 5-pixel gap and widens maxw
		/// to its right edge. Unchecked boxes hide their children; otherwise each child is shown
		/// and laid out 30 pixels further right on the same running y.
		/// </summary>
		internal override void ValidatePos(int x, ref int y, ref int maxw)
		{
			ToggleBox.Location = new Point(x, y);
			y += ToggleBox.Height + 5;
			maxw = Max(maxw, ToggleBox.Left + ToggleBox.Width);
			if (ToggleBox.CheckState == CheckState.Unchecked) 
				foreach (var a in SubPar)
					a.SetVis(false);
			else
				foreach (var a in SubPar)
				{
					a.SetVis(true);
					a.ValidatePos(x + 30, ref y, ref maxw);
				}
		}
		
		internal override void ValidateName()
		{
			base.ValidateName();

			// Shows the parameter's Text as the checkbox caption after the base step has run.
			ToggleBox.Text = Text;
		}
	}

	/// <summary>
	/// Tree of directories and the files written into each, mirroring what LoadLib extracted so
	/// those exact files can be deleted later.
	/// </summary>
	public class LibDir
	{
		public static LibDir root = new LibDir();
		
		public Dictionary<string, LibDir> sdirs;
    
    public List<string> Files;
    
    public void InitializeCollections()
    {
      sdirs = new Dictionary<string, LibDir>();
      Files = new List<string>();
    }

		public LibDir()
		{
			InitializeCollections();
		}
		
		/// <summary>
		/// Splits dir only at its first backslash and recurses with the rest, so Add("Lib\a\b", f)
		/// puts f into root.sdirs["Lib"].sdirs["a"].sdirs["b"].Files. Missing levels are created,
		/// and the file lands in a child, never in the node Add is called on.
		/// </summary>
		public void Add(string dir, string fname)
		{
			string[] parts = dir.Split(new string[] { "\\" }, 2, StringSplitOptions.None);
			if (parts.Length == 1)
			{
				LibDir cdir;
				if (sdirs.ContainsKey(dir)) 
					cdir = sdirs[dir];
				else
					cdir = new LibDir();
				cdir.Files.Add(fname);
				// Storing back matters when cdir was just created; for an existing entry it
				// reassigns the same node.
				sdirs[dir] = cdir;
			}
			else
			{
				LibDir cdir;
				if (sdirs.ContainsKey(parts[0])) 
					cdir = sdirs[parts[0]];
				else
					cdir = new LibDir();
				cdir.Add(parts[1], fname);
				sdirs[parts[0]] = cdir;
			}
		}
		
		/// <summary>
		/// Works depth first: each child is emptied at path plus its name and a separator, then
		/// this node's files are deleted, and the directory is removed only if nothing else is left
		/// in it. path must end with a separator because names are appended directly.
		/// </summary>
		public void Delete(string path)
		{
			foreach (var a in sdirs)
				a.Value.Delete(path + a.Key + Path.DirectorySeparatorChar);
			sdirs.Clear();
			foreach (var f in Files)
				File.Delete(path + f);
			Files.Clear();
			if (!Directory.EnumerateFileSystemEntries(path).Any()) 
				Directory.Delete(path);
		}
	}
	
	/// <summary>
	/// Carries the exclusion list through DeleteFolder's recursion, since the method-group
	/// callbacks there take only a path.
	/// </summary>
	public class FolderCleaner
	{
		public string[] Exceptions;
    
		public FolderCleaner(string[] _excpt) : base()
		{
			Exceptions = _excpt;
		}

		protected internal FolderCleaner()
		{
		}
		
		/// <summary>
		/// Uses an exact string match against paths as Directory.EnumerateFiles returns them, such
		/// as Path.Combine(ProgFilesName, "Settings.ini").
		/// </summary>
		public bool IsNotExcluded(string path) 
		{
			return !Exceptions.Contains(path);
		}
    
    public void DeleteSubFolder(string path) 
		{
			MForm.DeleteFolder(path, Exceptions);
		}
	}

  public class MForm : Form
  {
    /// <summary>
    /// Install folder under the ProgramFiles environment folder, named after RegName; Save puts
    /// Executor.exe, Icon.ico, Editor.exe and Settings.ini here.
    /// </summary>
    internal static string ProgFilesName = Environment.GetEnvironmentVariable("ProgramFiles") + Path.DirectorySeparatorChar + RegName;
    /// <summary>
    /// True while the helper files and library extracted into the working directory are present;
    /// Save uses it to decide whether to extract them again or to delete them.
    /// </summary>
    internal static bool files_loaded;

    internal const string RegName = "ScriptAutoClicker";
    /// <summary>
    /// Written to the registry key as "version"; Save asks before overwriting a key that holds a
    /// higher number.
    /// </summary>
    internal const int version = 1;
    
    /// <summary>
    /// Deletes every file under dir except the exact paths in excpt, recursing into subfolders with
    /// the same list. Each folder is removed only when it ends up empty, so a kept file also keeps
    /// its parent folders. A missing dir is ignored.
    /// </summary>
    internal static void DeleteFolder(string dir, params string[] excpt)
    {
      var cleaner = new FolderCleaner(excpt);
      if (!Directory.Exists(dir))
        return;
      Directory.EnumerateDirectories(dir).ForEach(cleaner.DeleteSubFolder);
      Directory.EnumerateFiles(dir).Where(cleaner.IsNotExcluded).ForEach<string>(File.Delete);
      if (!Directory.EnumerateFileSystemEntries(dir).Any())
			  Directory.Delete(dir);
    }

    /// <summary>
    /// Rewinds str after copying so the same resource stream can be read again, which requires a
    /// seekable stream.
    /// </summary>
    internal static void FileFromStream(string fname, Stream str)
    {
      var fs = File.Create(fname);
      str.CopyTo(fs);
      fs.Close();
      str.Position = 0;
    }
    
    /// <summary>
    /// lib_pack is a sequence of records: a directory and a file name as BinaryReader
    /// length-prefixed strings, an Int64 byte count, then that many bytes. Each file is written
    /// under its directory relative to the working directory and recorded in LibDir.root.
    /// </summary>
    internal static void LoadLib()
    {
      Directory.CreateDirectory("Lib");
      var br = new BinaryReader(GetResourceStream("lib_pack"));
      while (br.BaseStream.Position < br.BaseStream.Length)
      {
        string dir = br.ReadString();
        Directory.CreateDirectory(dir);
        var fname = br.ReadString();
        LibDir.root.Add(dir, fname);
        BinaryWriter bw = new BinaryWriter(File.Create(dir + Path.DirectorySeparatorChar + fname));
        long bcount = br.ReadInt64();
        while (bcount > 0)
        {
          // Copies in chunks of at most 4096 bytes, so a 10000-byte file goes as 4096, 4096 and
          // 1808.
          long buflen = Min(4096L, bcount);
          bw.Write(br.ReadBytes((int)buflen));
          bcount -= buflen;
        }
        bw.Close();
      }
      br.BaseStream.Position = 0;
    }

    /// <summary>
    /// Loads locale and settings, extracts the helper files, then sets the checkboxes from the
    /// current registry state. It looks parameters up by name, so they must already exist.
    /// </summary>
    internal void Load()
    {
      // Load from registry
      bool is_Assoc = true;
      
      LocaleData.LocaleData.LoadLocale("#Config");
      SettingsData.SettingsData.LoadSettings(Path.Combine(ProgFilesName, "Settings.ini"));
      (Parameter.All["CurrLang"] as LParameter).L.SelectedItem = LocaleData.LocaleData.CurrLocale;
      
      FileFromStream("Icon.ico", GetResourceStream("Icon.ico"));
      FileFromStream("Editor.exe", GetResourceStream("Editor.exe"));
      FileFromStream("Help.exe", GetResourceStream("Help.exe"));
      FileFromStream("FuncHelp.exe", GetResourceStream("FuncHelp.exe"));
      FileFromStream("OperHelp.exe", GetResourceStream("OperHelp.exe"));
      FileFromStream("DrctHelp.exe", GetResourceStream("DrctHelp.exe"));
      FileFromStream("WK.exe", GetResourceStream("WK.exe"));
      FileFromStream("SAC.exe", GetResourceStream("SAC.exe"));
      
      LoadLib();
      files_loaded = true;

      RegistryKey hcr = Registry.ClassesRoot;
      
      RegistryKey dotsac = hcr.OpenSubKey(".sac");
      // && binds tighter than ||, so the branch runs when .sac points to RegName or when a RegName
      // key exists on its own. Otherwise the checkboxes keep their constructor defaults.
      if (dotsac != null && is_Assoc && dotsac.GetValue("") as string == RegName || Program.ExistsSubKey(hcr, RegName))
      {
        (Parameter.All["AssociateDotSAC"] as CBParameter).ToggleBox.Checked =
          dotsac != null && is_Assoc && dotsac.GetValue("") as string == RegName;
        if (dotsac != null)
        {
          (Parameter.All["AddCreateNew"] as CBParameter).ToggleBox.Checked = Program.ExistsSubKey(dotsac, "ShellNew");
          dotsac.Close();
        }
        
        RegistryKey rk = hcr.OpenSubKey(RegName);
        if (rk != null)
        {
          (Parameter.All["AddIcon"] as CBParameter).ToggleBox.Checked = Program.ExistsSubKey(rk, "DefaultIcon");
          
          RegistryKey ck = rk.OpenSubKey("shell");
          if (ck != null)
          {
            (Parameter.All["AddConfLaunch"] as CBParameter).ToggleBox.Checked = Program.ExistsSubKey(ck, "params_exec");
            (Parameter.All["AddEdit"] as CBParameter).ToggleBox.Checked = Program.ExistsSubKey(ck, "edit");
            
            ck.Close();
          }

          rk.Close();
        }
        
        // Children were set directly, so each parent's tri-state is recomputed here; this replaces
        // the AssociateDotSAC value just read whenever any child is checked.
        foreach (Parameter a in Parameter.All.Values)
          if (a.SubParStateChanged != null) a.SubParStateChanged();
      }
      else if (dotsac != null)
        dotsac.Close();
    }

    /// <summary>
    /// Either rebuilds the .sac association and the RegName key with the chosen verbs and installs
    /// files, or removes both keys and the installed and extracted files. is_Assoc records whether
    /// any key Explorer reads was created or removed, which triggers the restart notice.
    /// </summary>
    internal void Save()
    {
      // Save to registry
      
      bool is_Assoc = false;
      bool restart_flg = true;
      
      RegistryKey hcr = Registry.ClassesRoot;
      
      if ((Parameter.All["AssociateDotSAC"] as CBParameter).GetCBChecked())
      {
        RegistryKey dotsac = hcr.OpenSubKey(".sac");
        
        if (dotsac == null)
          is_Assoc = true;
        else if (!Program.ExistsSubKey(dotsac, "ShellNew"))
          is_Assoc = true;
        
        // While .sac belongs to another program, the user chooses: Ignore takes it over, Retry
        // rereads the key and checks again, and Abort or closing the box leaves Save.
        while (dotsac != null && restart_flg && (dotsac.GetValue("") as string) != RegName)
        {
          switch(MessageBox.Show(String.Format(LocaleData.LocaleData.Translate("Text|reg used"), dotsac.GetValue("")), 
            LocaleData.LocaleData.Translate("Cap|reg used"), MessageBoxButtons.AbortRetryIgnore))
          {
            case DialogResult.Ignore:
              restart_flg = false;
              break;
            case DialogResult.Retry:
              dotsac.Close();
              dotsac = hcr.OpenSubKey(".sac");
              break;
            default:
              return;
          }
        }
        
        if (dotsac != null) dotsac.Close();
        
        // The whole .sac tree is removed and recreated, so subkeys not handled below do not
        // survive.
        if (Program.ExistsSubKey(hcr, ".sac"))
          hcr.DeleteSubKeyTree(".sac");
        
        // associate .sac
        dotsac = hcr.CreateSubKey(".sac");
        dotsac.SetValue("", RegName);
        
        if ((Parameter.All["AddCreateNew"] as CBParameter).GetCBChecked())
        {
          RegistryKey shellNew = Program.OpenOrCreate(dotsac, "ShellNew");
          shellNew.SetValue("NullFile", "");
          shellNew.Close();
        }
        else
        {
          if (Program.ExistsSubKey(dotsac, "ShellNew"))
            dotsac.DeleteSubKeyTree("ShellNew");
        }
        
        dotsac.Close();
        
        Directory.CreateDirectory(ProgFilesName);
        
        RegistryKey con = hcr.OpenSubKey(RegName, true);
        
        if (con != null)
        {
          // Cancelling here returns after .sac has already been rewritten, leaving the RegName key
          // as it was.
          if (con.GetValue("version") is int inver)
          {
            if (inver > version)
            {
              if (MessageBox.Show(String.Format(LocaleData.LocaleData.Translate("Text|reg ver"), inver, version), 
                LocaleData.LocaleData.Translate("Cap|reg ver"), MessageBoxButtons.OKCancel) != DialogResult.OK)
                return;
            }
          }
        }
        else 
          con = hcr.CreateSubKey(RegName);
        
        // After an earlier removal deleted the extracted files, they are extracted again, because
        // the copies below read SAC.exe, Icon.ico and Editor.exe from the working directory.
        if (!files_loaded)
        {
          FileFromStream("Icon.ico", GetResourceStream("Icon.ico"));
          FileFromStream("Editor.exe", GetResourceStream("Editor.exe"));
          FileFromStream("Help.exe", GetResourceStream("Help.exe"));
          FileFromStream("FuncHelp.exe", GetResourceStream("FuncHelp.exe"));
          FileFromStream("OperHelp.exe", GetResourceStream("OperHelp.exe"));
          FileFromStream("DrctHelp.exe", GetResourceStream("DrctHelp.exe"));
          FileFromStream("WK.exe", GetResourceStream("WK.exe"));
          FileFromStream("SAC.exe", GetResourceStream("SAC.exe"));

          LoadLib();
          files_loaded = true;
        }
        
        con.SetValue("", "SAC Script");
        con.SetValue("version", version);
        
        if (!Program.ExistsSubKey(con, "shell"))
          is_Assoc = true;

        RegistryKey shk = Program.OpenOrCreate(con, "shell");
        
        shk.SetValue("", "exec");
        File.Copy("SAC.exe", Path.Combine(ProgFilesName, "Executor.exe"), true);
        
        RegistryKey exerk = Program.OpenOrCreate(shk, "exec");
        
        exerk.SetValue("", LocaleData.LocaleData.Translate("Exec"));
        RegistryKey cmdk = Program.OpenOrCreate(exerk, "command");
        // Gives a command like "<ProgFilesName>\Executor.exe" "%1", where Windows substitutes the
        // opened file for %1.
        cmdk.SetValue("", String.Format("\"{0}\\Executor.exe\" \"%1\"", ProgFilesName));
        cmdk.Close();
        exerk.Close();
        
        if ((Parameter.All["AddIcon"] as CBParameter).GetCBChecked())
        {
          File.Copy("Icon.ico", Path.Combine(ProgFilesName, "Icon.ico"), true);
          
          if (!Program.ExistsSubKey(con, "DefaultIcon"))
            is_Assoc = true;
          RegistryKey defIconk = Program.OpenOrCreate(con, "DefaultIcon");
          defIconk.SetValue("", String.Format("\"{0}\\Icon.ico\"", ProgFilesName));
          defIconk.Close();
        }
        else 
        {
          File.Delete(Path.Combine(ProgFilesName, "Icon.ico"));
          
          if (Program.ExistsSubKey(con, "DefaultIcon"))
          {
            con.DeleteSubKey("DefaultIcon");
            is_Assoc = true;
          }
        }
        
        if ((Parameter.All["AddConfLaunch"] as CBParameter).GetCBChecked())
        {
          // params_exec
          if (!Program.ExistsSubKey(shk, "params_exec"))
            is_Assoc = true;
          RegistryKey paramk = Program.OpenOrCreate(shk, "params_exec");
          paramk.SetValue("", LocaleData.LocaleData.Translate("ConfLaunch"));
          RegistryKey cmdparamk = Program.OpenOrCreate(paramk, "command");
          // Runs the same executor with an extra "!conf" argument after the file.
          cmdparamk.SetValue("", String.Format("\"{0}\\Executor.exe\" \"%1\" \"!conf\"", ProgFilesName));
          cmdparamk.Close();
          paramk.Close();
        }
        else if (Program.ExistsSubKey(shk, "params_exec"))
        {
          shk.DeleteSubKeyTree("params_exec");
          is_Assoc = true;
        }

        if ((Parameter.All["AddEdit"] as CBParameter).GetCBChecked())
        {
          File.Copy("Editor.exe", Path.Combine(ProgFilesName, "Editor.exe"), true);
          
          // edit
          if (!Program.ExistsSubKey(shk, "edit"))
            is_Assoc = true;
          RegistryKey edk = Program.OpenOrCreate(shk, "edit");
          edk.SetValue("", LocaleData.LocaleData.Translate("Edit"));
          RegistryKey cmdek = Program.OpenOrCreate(edk, "command");
          cmdek.SetValue("", String.Format("\"{0}\\Editor.exe\" \"%1\"", ProgFilesName));
          cmdek.Close();
          edk.Close();
        }
        else if (Program.ExistsSubKey(shk, "edit"))
        {
          shk.DeleteSubKeyTree("edit");
          is_Assoc = true;
        }
        
        shk.Close();
        
        con.Close();
        
        // save settings
        StreamWriter sw = new StreamWriter(File.Create(Path.Combine(ProgFilesName, "Settings.ini")));
        // Settings.ini is rewritten from scratch and holds only the current language line.
        sw.WriteLine(String.Format("CurrLang={0}", LocaleData.LocaleData.CurrLocale));
        sw.Close();
      }
      else // Remove from registry
      {
        // On the removal path the RegName key always goes, but .sac is deleted only while it still
        // points to RegName, so another program's association is kept.
        if (Program.ExistsSubKey(hcr, RegName))
        {
          hcr.DeleteSubKeyTree(RegName);
          is_Assoc = true;
        }
        RegistryKey dotsac = hcr.OpenSubKey(".sac");
        if (dotsac != null)
        {
          string dotsac_name = dotsac.GetValue("") as string;
          dotsac.Close();
          if (dotsac_name == RegName)
          {
            hcr.DeleteSubKeyTree(".sac");
            is_Assoc = true;
          }
        }
        
        // Answering No keeps Settings.ini and deletes everything else in the install folder;
        // answering Yes, or having no settings file, deletes the whole folder.
        if (File.Exists(Path.Combine(ProgFilesName, "Settings.ini")) && 
          MessageBox.Show(LocaleData.LocaleData.Translate("Text|SettingsDel"), LocaleData.LocaleData.Translate("Cap|SettingsDel"),
            MessageBoxButtons.YesNo) != DialogResult.Yes)
          DeleteFolder(ProgFilesName, Path.Combine(ProgFilesName, "Settings.ini"));
        else
        {
          DeleteFolder(ProgFilesName);
        }
        
        // Deletes only the files LoadLib recorded, then offers to delete whatever else remains in
        // Lib.
        if (files_loaded)
        {
          files_loaded = false;
          LibDir.root.Delete(Directory.GetCurrentDirectory() + Path.DirectorySeparatorChar);
          if (Directory.Exists("Lib") && MessageBox.Show(LocaleData.LocaleData.Translate("Text|LibDel"),
          LocaleData.LocaleData.Translate("Cap|LibDel"), MessageBoxButtons.YesNo) == DialogResult.Yes)
            DeleteFolder("Lib");
          
          File.Delete("Icon.ico");
          
          File.Delete("Editor.exe");
          File.Delete("Help.exe");
          File.Delete("FuncHelp.exe");
          File.Delete("OperHelp.exe");
          File.Delete("DrctHelp.exe");
          File.Delete("WK.exe");
          File.Delete("SAC.exe");
        }
      }

      // The restart notice appears only when a key was created or deleted; the Abort and Cancel
      // returns above skip it.
      if (is_Assoc) 
        MessageBox.Show(LocaleData.LocaleData.Translate("Text|NeedRestart"), 
          LocaleData.LocaleData.Translate("Cap|NeedRestart"), MessageBoxButtons.OK);
    }

    /// <summary>
    /// Deletes Icon.ico and Editor.exe from the working directory before calling Halt; the other
    /// extracted files stay.
    /// </summary>
    internal void ClearAndExit()
    {
      File.Delete("Icon.ico");
      
			File.Delete("Editor.exe");

      Halt();
    }

    internal MForm()
    {
      Icon = new Icon(GetResourceStream("Config.ico"));
      FormBorderStyle = FormBorderStyle.Fixed3D;

      this.KeyDown += (s, e) =>
      {
	      if (e.KeyCode == Keys.Escape) Halt();
      };

      // Must be set before the parameters below are created, because CBParameter adds its checkbox
      // to Program.f.
      Program.f = this;
      
      // Changing the language relabels every parameter through ValidateNameAll.
      new LParameter("CurrLang", 
			a => { LocaleData.LocaleData.CurrLocale = a.L.SelectedItem as string; Parameter.ValidateNameAll(); }, LocaleData.LocaleData.LangList);
      // Starts Indeterminate, which GetCBChecked treats as checked; Load may replace it from the
      // registry.
      var br = new CBParameter("AssociateDotSAC", CheckState.Indeterminate);
      br.AddParams(
        new CBParameter("AddIcon", CheckState.Checked),
        new CBParameter("AddConfLaunch", CheckState.Checked),
        new CBParameter("AddCreateNew"),
        new CBParameter("AddEdit"));
      // Ok combines Save and ClearAndExit into one multicast delegate, so ClearAndExit runs after
      // Save even when Save returns early.
      new BsParameter(Tuple.Create("Ok", new Action(Save) + ClearAndExit), Tuple.Create("Apply", new Action(Save)));

      // Load needs the parameters above registered in Parameter.All; ValidateNameAll then applies
      // the loaded locale's texts.
      Load();
      
      Parameter.ValidateNameAll();

      // Focus is set in Shown because the Ok button can take focus only once the form is visible.
      Shown += (s, e) =>
      {
	      (Parameter.All["Ok"] as ButtonParameter).B.Focus();
      };
    }
  }
}
