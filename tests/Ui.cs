using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace VaultClientUILib.Tests
{
	/// <summary>
	/// Shows controls in a form and plays the part of the user and the message loop.
	/// </summary>
	static class Ui
	{
		public static Form Show(params Control[] controls)
		{
			Form form = new Form();
			form.ClientSize = new Size(700, 400);
			form.Controls.AddRange(controls);
			form.Show();
			Pump();
			return form;
		}

		public static void Pump()
		{
			for (int i = 0; i < 5; i++)
			{
				Application.DoEvents();
			}
		}

		/// <summary>
		/// Lets the form handle its messages until the condition holds, for ten seconds at most.
		/// </summary>
		public static bool PumpUntil(Func<bool> done)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!done() && DateTime.Now < end)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			return done();
		}

		/// <summary>
		/// Calls a protected handler such as OnMouseUp, as the control's own input does.
		/// </summary>
		public static void Raise(object target, string handler, EventArgs e)
		{
			MethodInfo method = target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
				null, new Type[] {e.GetType()}, null);
			method.Invoke(target, new object[] {e});
			Pump();
		}
	}
}
