// Stand-in for the Tablet PC ink SDK (Microsoft.Ink): a pen device and its ink collector.
// It holds only the members MathSpeakWrite calls. While the collector is enabled, the left
// mouse button on its control is the pen: a drag is drawn on the control as it is made and
// becomes a stroke, kept in ink space (0.01 mm units) as the real SDK keeps it.
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("MathSpeakWrite.Tests")]

namespace Microsoft.Ink
{
	public delegate void InkCollectorStrokeEventHandler(object sender, InkCollectorStrokeEventArgs e);
	public delegate void InkCollectorMouseUpEventHandler(object sender, CancelMouseEventArgs e);

	public class InkCollectorStrokeEventArgs : EventArgs
	{
		public readonly Stroke Stroke;
		public InkCollectorStrokeEventArgs(Stroke stroke)
		{
			Stroke = stroke;
		}
	}

	public class CancelMouseEventArgs : MouseEventArgs
	{
		public CancelMouseEventArgs(MouseButtons button, int x, int y)
			: base(button, 1, x, y, 0)
		{
		}
	}

	public class Stroke
	{
		private Point[] points;
		internal Stroke(Point[] points)
		{
			this.points = points;
		}
		public Point[] GetPoints()
		{
			return (Point[])points.Clone();
		}
	}

	public class Strokes : IEnumerable
	{
		internal ArrayList list = new ArrayList();
		public int Count
		{
			get { return list.Count; }
		}
		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	public class Ink
	{
		private Strokes strokes = new Strokes();
		public Strokes Strokes
		{
			get { return strokes; }
		}
		public void DeleteStrokes()
		{
			strokes.list.Clear();
		}
	}

	public class Renderer
	{
		public void InkSpaceToPixel(Graphics g, ref Point[] pts)
		{
			for (int i = 0; i < pts.Length; i++)
				pts[i] = new Point((int)Math.Round(pts[i].X * g.DpiX / 2540f), (int)Math.Round(pts[i].Y * g.DpiY / 2540f));
		}
	}

	/// <summary>
	/// Takes the mouse messages of its control from the message loop while enabled, so the
	/// control itself sees no clicks then, as with a pen collector.
	/// </summary>
	public class InkCollector : IMessageFilter
	{
		private const int WM_MOUSEMOVE = 0x200, WM_LBUTTONDOWN = 0x201, WM_LBUTTONUP = 0x202;
		private Control control;
		private bool enabled;
		private ArrayList current;
		private Ink ink = new Ink();
		private Renderer renderer = new Renderer();
		public event InkCollectorStrokeEventHandler Stroke;
		public event InkCollectorMouseUpEventHandler MouseUp;

		public InkCollector(IntPtr handle)
		{
			control = Control.FromHandle(handle);
			control.Paint += new PaintEventHandler(paintInk);
			control.Disposed += delegate { Application.RemoveMessageFilter(this); };
			Application.AddMessageFilter(this);
		}

		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		public bool CollectingInk
		{
			get { return current != null; }
		}

		public Ink Ink
		{
			get { return ink; }
		}

		public Renderer Renderer
		{
			get { return renderer; }
		}

		public bool PreFilterMessage(ref Message m)
		{
			if (!enabled || m.HWnd != control.Handle)
				return false;
			int lp = m.LParam.ToInt32();
			Point p = new Point((short)(lp & 0xFFFF), (short)((lp >> 16) & 0xFFFF));
			if (m.Msg == WM_LBUTTONDOWN)
				penDown(p);
			else if (current != null && m.Msg == WM_MOUSEMOVE)
				penMove(p);
			else if (current != null && m.Msg == WM_LBUTTONUP)
				penUp(p);
			else
				return false;
			return true;
		}

		internal void penDown(Point p)
		{
			control.Capture = true;
			current = new ArrayList();
			current.Add(p);
		}

		internal void penMove(Point p)
		{
			Point last = (Point)current[current.Count - 1];
			current.Add(p);
			using (Graphics g = control.CreateGraphics())
				g.DrawLine(Pens.Black, last, p);
		}

		internal void penUp(Point p)
		{
			penMove(p);
			control.Capture = false;
			Point[] pts = (Point[])current.ToArray(typeof(Point));
			current = null;
			using (Graphics g = control.CreateGraphics())
				for (int i = 0; i < pts.Length; i++)
					pts[i] = new Point((int)Math.Round(pts[i].X * 2540f / g.DpiX), (int)Math.Round(pts[i].Y * 2540f / g.DpiY));
			Stroke s = new Stroke(pts);
			ink.Strokes.list.Add(s);
			if (Stroke != null)
				Stroke(this, new InkCollectorStrokeEventArgs(s));
			if (MouseUp != null)
				MouseUp(this, new CancelMouseEventArgs(MouseButtons.Left, p.X, p.Y));
		}

		private void paintInk(object sender, PaintEventArgs e)
		{
			using (Graphics g = control.CreateGraphics())
				foreach (Stroke s in ink.Strokes)
				{
					Point[] pts = s.GetPoints();
					renderer.InkSpaceToPixel(g, ref pts);
					g.DrawLines(Pens.Black, pts);
				}
		}
	}
}
