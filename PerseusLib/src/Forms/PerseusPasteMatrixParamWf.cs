/*
 * A serializable paste-matrix parameter tied to a PerseusPasteMatrixControl. It builds the control
 * from its stored value and text, and copies selections and filter sub-parameters between the
 * control and the value. It also accepts a dropped file as the pasted table.
 */
using System;
using System.IO;
using BaseLibS.Param;
using BaseLibS.Util;
using PerseusLibS;

namespace PerseusLib.Forms
{
	[Serializable]
	public class PerseusPasteMatrixParamWf : PerseusPasteMatrixParam
	{
		[NonSerialized] private PerseusPasteMatrixControl control;

		public PerseusPasteMatrixParamWf(string name, string text) : base(name, text)
		{
		}

		public override bool IsDropTarget => true;

		/// <summary>
		/// A dropped file's content becomes the pasted table.
		/// </summary>
		public override void Drop(string filename)
		{
			// The text is stored even when no control exists yet, so a later CreateControl parses
			// it.
			text = File.ReadAllText(filename);
			if (control != null)
				control.UpdateFile(text);
		}

		public override void SetValueFromControl()
		{
			Value = control.Value;
			FilterParameterValues = control.GetSubParameterValues();
		}

		public override void UpdateControlFromValue()
		{
			control.Value = Value;
		}

		public override object CreateControl()
		{
			return control = new PerseusPasteMatrixControl(Value[0].Length > 0 ? Value[0].Split(';') : new string[0], text)
			{
				Filter = Filter,
				Value = Value,
			};
		}

		public override ParamType Type => ParamType.WinForms;
	}
}
