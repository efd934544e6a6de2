using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MathSpeakWrite.Tests
{
	/// <summary>
	/// The program as its README starts it: the main window, shown, with a copy of the data folder
	/// as the working directory. Its handlers are called as its controls call them.
	/// </summary>
	public class Program : IDisposable
	{
		public static readonly string Repo = findRepo();
		public static readonly string Data = copyData();
		public readonly CBMainWin Win;

		public Program()
		{
			Directory.SetCurrentDirectory(Data);
			Win = new CBMainWin();
			Win.Show();
			Application.DoEvents();
		}

		public void Dispose()
		{
			Win.Dispose();
			Application.DoEvents();
		}

		static string findRepo()
		{
			string dir = Path.GetDirectoryName(typeof(Program).Assembly.Location);
			while (!File.Exists(Path.Combine(dir, "MathSpeakWrite.csproj")))
				dir = Path.GetDirectoryName(dir);
			return dir;
		}

		static string copyData()
		{
			string dir = Path.Combine(Path.GetTempPath(), "msw-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			foreach (string f in Directory.GetFiles(Path.Combine(Repo, "data")))
				File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
			return dir;
		}

		public static object Call(object target, string method, params object[] args)
		{
			try
			{
				return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				throw e.InnerException;
			}
		}

		public static object Get(object target, string field)
		{
			return target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
		}

		/// <summary>Runs a handler of the window as its button or menu item does.</summary>
		public void Click(string handler)
		{
			Call(Win, handler, Win, EventArgs.Empty);
		}

		public void Type(string keys)
		{
			foreach (char c in keys)
				Call(Win, "K_Press", Win, new KeyPressEventArgs(c));
		}

		public RelDrawingBase Root
		{
			get { return ((RootRDB)Get(Win, "daRoot")).aRoot; }
		}

		public string Tex
		{
			get { return Root.listConvertToTex(); }
		}

		/// <summary>
		/// Runs open, answering each modal window it shows as a user would: a file dialog gets the
		/// next of the file names, a message box is read and closed. Returns the messages.
		/// </summary>
		public static ArrayList Answer(Action open, params string[] fileNames)
		{
			ArrayList messages = new ArrayList();
			int next = 0;
			Form filled = null;
			Timer t = new Timer();
			t.Interval = 100;
			t.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
				{
					FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
					if (text != null)
					{
						messages.Add(text.GetValue(f));
						f.Close();
					}
					else if (f.GetType().Name == "DialogForm" && f.Visible && f != filled)
						fillFileDialog(filled = f, fileNames[next++]);
				}
			};
			t.Start();
			try
			{
				open();
			}
			finally
			{
				t.Dispose();
			}
			return messages;
		}

		/// <summary>
		/// Runs open, taking one of the steps at each tick of its dialog loop; a window still open
		/// after the last step is closed, and the test fails.
		/// </summary>
		public static void During(Action open, params Action[] steps)
		{
			int next = 0;
			bool left = false;
			Timer t = new Timer();
			t.Interval = 100;
			t.Tick += delegate
			{
				if (next < steps.Length)
					steps[next++]();
				else
					foreach (Form f in new ArrayList(Application.OpenForms))
						if (f.Modal)
						{
							left = true;
							f.Close();
						}
			};
			t.Start();
			try
			{
				open();
			}
			finally
			{
				t.Dispose();
			}
			Assert.False(left, "a window stayed open");
		}

		public static T Find<T>() where T : Form
		{
			foreach (Form f in Application.OpenForms)
				if (f is T)
					return (T)f;
			return null;
		}

		static void fillFileDialog(Form f, string fileName)
		{
			Control label = null, button = null;
			foreach (Control c in f.Controls)
				if (c.Text == "File name:")
					label = c;
				else if (c is Button && (c.Text == "Save" || c.Text == "Open"))
					button = c;
			foreach (Control c in f.Controls)
				if (c is ComboBox && Math.Abs(c.Top - label.Top) < 10)
					c.Text = fileName;
			// clicked once this tick is over, as a user's click comes from the loop
			f.BeginInvoke(new MethodInvoker(((Button)button).PerformClick));
		}

		/// <summary>Writes on the collector's control with the pen, through the given pixels.</summary>
		public static void Write(Microsoft.Ink.InkCollector ic, Point[] pixels)
		{
			ic.penDown(pixels[0]);
			for (int i = 1; i < pixels.Length - 1; i++)
				ic.penMove(pixels[i]);
			ic.penUp(pixels[pixels.Length - 1]);
		}

		/// <summary>The pixels of a sample from a training file shipped in the data folder.</summary>
		public static Point[] Sample(string file, int line, int dx)
		{
			string[] v = File.ReadAllLines(Path.Combine(Repo, "data", file))[line].Split(' ');
			Point[] pts = new Point[int.Parse(v[0])];
			for (int i = 0; i < pts.Length; i++)
				pts[i] = new Point(int.Parse(v[1 + 2 * i]) + dx, int.Parse(v[2 + 2 * i]));
			return pts;
		}
	}
}
