using System;
using Microsoft.Ink;
using System.Runtime.InteropServices;
using System.Drawing;

namespace MathSpeakWrite
{
	/// <summary>
	/// This class handles the interface to WinCitDll.dll. It has all the
	/// methods needed to pass Microsoft Ink strokes to the recognizer. If you want
	/// to tweek the recognizer, this is one file you will need
	/// </summary>

	public class CITHandwriting
	{
		#region testing_functions
		[DllImport("WinCitDll.dll")]
		public static extern int TestSquare(int input);
		#endregion
		

		[DllImport("WinCitDll.dll")]
		public static extern float ProbOfChoice(int choicenum, [In] int[] xs, 
			[In] int[] ys, int arrsize, [In] char[] path);

		[DllImport("WinCitDll.dll")]
		public static extern int NameOfChoice(int choicenum, [In] int[] xs, 
			[In] int[] ys, int arrsize, [Out] char[] buf, [In] char[] path);

		/// <summary>
		/// Imported from WinCitDll.dll. Returns the probability of the best
		/// match for the given points.
		/// </summary>
		/// <param name="xs">
		/// array of x coords. Values at the same index in both xs and ys
		/// represent a single point in space.
		/// </param>
		/// <param name="ys">
		/// array of y coords. Values at the same index in both xs and ys
		/// represent a single point in space.
		/// </param>
		/// <param name="arrsize">
		/// number of slots in xs (as well as ys).
		/// </param>
		/// <param name="path">
		/// location of the .cfg file that contains strokes to be loaded into
		/// training
		/// </param>
		[DllImport("WinCitDll.dll")]
		public static extern float ProbOfBest([In] int[] xs, [In] int[] ys, 
			int arrsize, [In] char[] path);

		/// <summary>
		/// Imported from WinCitDll.dll. Function call is exactly like
		/// ProbOfBest but instead of returning the probability of the best,
		/// copies the name of the best into the buf array.
		/// </summary>
		/// <param name="xs">
		/// array of x coords. Values at the same index in both xs and ys
		/// represent a single point in space.
		/// </param>
		/// <param name="ys">
		/// array of y coords. Values at the same index in both xs and ys
		/// represent a single point in space.
		/// </param>
		/// <param name="arrsize">
		/// number of slots in xs (as well as ys).
		/// </param>
		/// <param name="buf">
		/// array of char representing a C-style string that will be filled with
		/// the name of the match.
		/// </param>
		/// <param name="path">
		/// location of the .cfg file that contains strokes to be loaded into
		/// training
		/// </param>
		[DllImport("WinCitDll.dll")]
		public static extern int NameOfBest([In] int[] xs, [In] int[] ys, 
			int arrsize, [Out] char[] buf, [In] char[] path);

		/// <summary>
		/// Imported from WinCitDll.dll. Loads the given points as the profile
		/// to be matched against the strokes from the .cfg file.
		/// </summary>
		/// <param name="xs">
		/// array of x coords. Values at the same index in both xs and ys
		/// represent a single point in space.
		/// </param>
		/// <param name="ys">
		/// array of y coords. Values at the same index in both xs and ys
		/// represent a single point in space.
		/// </param>
		/// <param name="arrsize">
		/// number of slots in xs (as well as ys).
		/// </param>
		/// <param name="path">
		/// location of the .cfg file that contains strokes to be loaded into
		/// training
		/// </param>
		[DllImport("WinCitDll.dll")]
		public static extern int LoadAsProfile([In] int[] xs, [In] int[] ys, 
			int arrsize, char[] path);

		[DllImport("WinCitDll.dll")]
		public static extern float ProfProbOfChoice(int choicenum);

		[DllImport("WinCitDll.dll")]
		public static extern int ProfNameOfChoice(int choicenum, 
			[Out] char[] buf);

		/// <summary>
		/// Imported from WinCitDll.dll. Adds the points handed in through xs
		/// and ys to the training data.
		/// </summary>
		/// <param name="xs">
		/// array of x coords. Values at the same index in both xs and ys
		/// represent a single point in space.
		/// </param>
		/// <param name="ys">
		/// array of y coords. Values at the same index in both xs and ys
		/// represent a single point in space.
		/// </param>
		/// <param name="arrsize">
		/// number of slots in xs (as well as ys).
		/// </param>
		[DllImport("WinCitDll.dll")]
		public static extern void AddToTraining([In] int[] xs, [In] int[] ys, 
			int arrsize);

		[DllImport("WinCitDll.dll")]
		public static extern void ClearTraining();

		[DllImport("WinCitDll.dll")]
		public static extern void LoadAsRecognizer([In] char[] path);

		[DllImport("WinCitDll.dll")]
		public static extern void LoadProfWithRec([In] int[] xs, [In] int[] ys, 
			int arrsize);

		[DllImport("WinCitDll.dll")]
		public static extern int WriteTraining([In] char[] name, 
			[In] char[] path);

		/// <summary>
		/// Returns the index of the first zero char, or the array length when there is none.
		/// </summary>
		public static int CStringLength(char[] aCstr)
		{
			int i = 0;
			for (; i < aCstr.Length; i++)
				if (aCstr[i] == 0)
					return i;
			
			return i;
		}
		public static void setupRecognition(string datapath)
		{
			// The char array reaches the recognizer as a C string, so it carries its own zero.
			LoadAsRecognizer((datapath+"\0").ToCharArray());
		}
		
		/// <summary>
		/// Gets the points from the given drawn strokes, hands them to the recognizer
		/// and collects the names of the first ten choices.
		/// </summary>
		/// <param name="daStrokes">Drawn strokes from Microsoft ink</param>
		/// <param name="g">Graphics context</param>
		/// <param name="ic">Ink collector</param>
		/// <returns>
		/// An array of ten strings holding the names of the recognized choices; a slot
		/// stays null when the recognizer gave no name for that choice
		/// </returns>
		public static string[] RecognizeFromInk(Strokes daStrokes, Graphics g, InkCollector ic)
		{
			char []buf= new char[128];
			int[] xVals, yVals;
			string[] res = new string[10];

			xVals = xCoordsFromStrokes(daStrokes, g, ic);
			yVals = yCoordsFromStrokes(daStrokes, g, ic);
			
			// Every collected point is given to the recognizer, as addToTrainingFromStrokes does.
			LoadProfWithRec(xVals,yVals,xVals.Length);

			for(int i=0; i<10; i++)
			{
				// A nonzero return means no name for that choice, and the slot in res stays null.
				if (ProfNameOfChoice(i, buf) == 0)
				{
					// The buffer is reused across choices, so only the characters up to the first
					// zero belong to this name.
					res[i] = new String(buf, 0, CStringLength(buf));
				}
			}
			return res;
		}

		public static bool addToTrainingFromStrokes(Strokes daStrokes, 
			Graphics g, InkCollector ic)
		{
			int[] xVals, yVals;

			xVals = xCoordsFromStrokes(daStrokes, g, ic);
			// Empty ink is rejected before any call into the recognizer, so no empty training
			// sample is added.
			if (xVals.Length < 1)
				return false;

			yVals = yCoordsFromStrokes(daStrokes, g, ic);
			AddToTraining(xVals, yVals, xVals.Length);

			return true;
		}

		/// <summary>
		/// Returns the points of all the given strokes in order, turned from ink space into
		/// pixels by the collector's renderer.
		/// </summary>
		private static Point[] pixelsFromStrokes(Strokes daStrokes, Graphics g, InkCollector ic)
		{
			System.Collections.ArrayList all = new System.Collections.ArrayList();
			foreach (Stroke s in daStrokes)
				all.AddRange(s.GetPoints());
			Point[] points = (Point[])all.ToArray(typeof(Point));
			ic.Renderer.InkSpaceToPixel(g, ref points);
			return points;
		}

		public static int[] xCoordsFromStrokes(Strokes daStrokes, Graphics g, InkCollector ic)
		{
			Point[] points = pixelsFromStrokes(daStrokes, g, ic);
			int[] xs = new int[points.Length];
			for (int i = 0; i < points.Length; i++)
				xs[i] = points[i].X;
			return xs;
		}

		public static int[] yCoordsFromStrokes(Strokes daStrokes, Graphics g, InkCollector ic)
		{
			Point[] points = pixelsFromStrokes(daStrokes, g, ic);
			int[] ys = new int[points.Length];
			for (int i = 0; i < points.Length; i++)
				ys[i] = points[i].Y;
			return ys;
		}
	}
}
