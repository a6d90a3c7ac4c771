/*
 * Builds a tree of window settings whose controls sit on Program.f. Each constructed Parameter is
 * recorded in Made, and each named one also in All, where a repeated name replaces the earlier
 * entry. AddParams links children to their parent. ValidateNameAll sets each parameter's text from
 * LocaleData by its Name, then ValidatePosAll lays the root parameters out from (10, 10) downward,
 * threading y and maxw through every override, and sizes the window from the result. Program.f
 * must be set before any Parameter is built, since field initialisers and constructors read it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using static PABCSystem.PABCSystem;

namespace Config
{
	// A setting of the window: its controls on Program.f, its text and its sub-parameters.
	public class Parameter
	{
		internal static Dictionary<string, Parameter> All = new Dictionary<string, Parameter>();
		internal static List<Parameter> Made = new List<Parameter>();

		internal string Name, Text;
		internal Parameter Parent;
		internal List<Parameter> SubPar = new List<Parameter>();
		internal Action SubParStateChanged;
		/// <summary>
		/// Captured once at construction. OnForm compares it with the current Program.f, so
		/// parameters made for an earlier window, which Made still holds, are skipped.
		/// </summary>
		internal Form Form = Program.f;

		internal Parameter()
		{
			Made.Add(this);
		}

		internal Parameter(string Name) : this()
		{
			this.Name = Name;
			All[Name] = this;
		}

		internal void AddParams(params Parameter[] pars)
		{
			foreach (var a in pars)
				a.Parent = this;
			// Children are laid out in the order they were added here.
			SubPar.AddRange(pars);
		}

		internal virtual void SetVis(bool val)
		{
		}

		internal virtual bool GetCBChecked() => false;

		// Places its controls from (x, y) down; y becomes the next free line, maxw the widest right edge.
		internal virtual void ValidatePos(int x, ref int y, ref int maxw)
		{
			foreach (var a in SubPar)
				a.ValidatePos(x, ref y, ref maxw);
		}

		internal virtual void ValidateName()
		{
			// Unnamed parameters, such as a row of buttons, keep whatever Text they have.
			if (Name != null)
				Text = LocaleData.LocaleData.Translate(Name);
		}

		static IEnumerable<Parameter> OnForm => Made.Where(a => a.Form == Program.f);

		internal static void ValidatePosAll()
		{
			int y = 10, maxw = 0;
			// Only roots start the layout; children are reached through their parent's
			// ValidatePos.
			foreach (var a in OnForm.Where(a => a.Parent == null))
				a.ValidatePos(10, ref y, ref maxw);
			// Adds a 10 px right margin and 5 px below the last line's own 5 px gap. One button 23
			// px high: y = 10 + 23 + 5 = 38, so the height is 43.
			Program.f.ClientSize = new Size(maxw + 10, y + 5);
		}

		internal static void ValidateNameAll()
		{
			foreach (var a in OnForm)
				a.ValidateName();
			ValidatePosAll();
		}

		internal static void HaltOnEscape(object s, KeyEventArgs e)
		{
			// Halt ends the whole process with exit code 0, so Escape leaves without saving
			// anything.
			if (e.KeyCode == Keys.Escape) Halt();
		}
	}

	public class LParameter : Parameter
	{
		internal Label Title = new Label { AutoSize = true };
		internal ComboBox L = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };

		internal LParameter(string Name, Action<LParameter> changed, string[] items) : base(Name)
		{
			L.Items.AddRange(items);
			Program.f.Controls.AddRange(new Control[] { Title, L });
			L.SelectedIndexChanged += (s, e) => changed(this);
			L.KeyDown += HaltOnEscape;
		}

		internal override void ValidatePos(int x, ref int y, ref int maxw)
		{
			// The label sits 4 px lower to line its text up with the combo box, which starts 5 px
			// to the right of the label.
			Title.Location = new Point(x, y + 4);
			L.Location = new Point(Title.Right + 5, y);
			y += L.Height + 5;
			maxw = Max(maxw, L.Right);
		}

		internal override void ValidateName()
		{
			base.ValidateName();
			Title.Text = Text;
		}
	}

	public class ButtonParameter : Parameter
	{
		internal Button B = new Button { AutoSize = true };

		internal ButtonParameter(string Name, Action action) : base(Name)
		{
			Program.f.Controls.Add(B);
			B.Click += (s, e) => action();
			B.KeyDown += HaltOnEscape;
		}

		internal override void ValidatePos(int x, ref int y, ref int maxw)
		{
			B.Location = new Point(x, y);
			y += B.Height + 5;
			maxw = Max(maxw, B.Right);
		}

		internal override void ValidateName()
		{
			base.ValidateName();
			B.Text = Text;
		}
	}

	// A row of buttons, one per (name, action).
	public class BsParameter : Parameter
	{
		internal BsParameter(params Tuple<string, Action>[] buttons)
		{
			foreach (var a in buttons)
				AddParams(new ButtonParameter(a.Item1, a.Item2));
		}

		internal override void ValidatePos(int x, ref int y, ref int maxw)
		{
			int top = y;
			// Every button starts at the same top, each 5 px right of the previous one's edge.
			// With x = 10 and a 75 px button, the next starts at 90. y ends below the last button.
			foreach (ButtonParameter a in SubPar)
			{
				y = top;
				a.ValidatePos(x, ref y, ref maxw);
				x = a.B.Right + 5;
			}
		}
	}
}
