/*
 * Drives the main window through each user job by calling its private handlers by name. Keys, pen
 * strokes, timer ticks and spoken phrases are fed in the way its controls and engines would feed
 * them, and the test then checks the formula's TeX and the files and programs the job produces.
 * xUnit builds a new class instance, and so a new shown window, for every test. The copied data
 * folder is shared by all tests, so a test that changes training files puts them back in a finally
 * block. xdg-open and the help viewer are shell scripts that append their command line to a calls
 * file, which lastCall polls.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Ink;
using Xunit;

namespace MathSpeakWrite.Tests
{
	/// <summary>One test a job of shared/JOBS.md, through the window's own handlers.</summary>
	public class JobTests : IDisposable
	{
		/// <summary>
		/// A fresh window for each test; Program's constructor makes the data copy the working
		/// directory before the window opens.
		/// </summary>
		Program p = new Program();
		/// <summary>
		/// Set once for the class. It is read in the constructor, so PATH and the help viewer
		/// variable are in place before any test body launches a program.
		/// </summary>
		static string bin = recorders();

		public JobTests()
		{
			// Removing the calls file means lastCall sees only the programs this test launches.
			File.Delete(Path.Combine(bin, "calls"));
		}

		public void Dispose()
		{
			p.Dispose();
		}

		/// <summary>A folder first on PATH whose xdg-open and help viewer note how they were called.</summary>
		static string recorders()
		{
			string dir = Path.Combine(Program.Data, "bin");
			Directory.CreateDirectory(dir);
			foreach (string name in new string[] { "xdg-open", "helpviewer" })
			{
				// Each recorder appends its own path ($0) and its arguments to the calls file.
				// chmod makes it executable so it can be run from PATH.
				File.WriteAllText(Path.Combine(dir, name), "#!/bin/sh\necho \"$0 $*\" >> \"" + dir + "/calls\"\n");
				System.Diagnostics.Process.Start("chmod", "+x \"" + Path.Combine(dir, name) + "\"").WaitForExit();
			}
			// Putting the recorder folder first on PATH makes these scripts win over any installed
			// program of the same name.
			Environment.SetEnvironmentVariable("PATH", dir + ":" + Path.Combine(Program.Repo, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
			// Help contents go to the program this variable names, so the help test finds its call
			// in the calls file too.
			Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", Path.Combine(dir, "helpviewer"));
			return dir;
		}

		static string lastCall(string name)
		{
			string calls = Path.Combine(bin, "calls");
			// Polls up to 50 times, 100 ms apart (about five seconds), because the launched script
			// writes the file on its own. Returns the first line that starts with the script's
			// full path, or null if none appears.
			for (int i = 0; i < 50; i++, Thread.Sleep(100))
				if (File.Exists(calls))
					foreach (string line in File.ReadAllLines(calls))
						if (line.StartsWith(Path.Combine(bin, name)))
							return line;
			return null;
		}

		void tick(int times)
		{
			// T_TickEventHandler is the window's timer handler, so calling it counts ticks without
			// waiting for a real timer. The handwriting tests show that two ticks after the pen
			// lifts are too few and four are enough.
			for (int i = 0; i < times; i++)
				p.Click("T_TickEventHandler");
		}

		InkCollector ink
		{
			// The window's private collector, read by reflection so strokes can be written on its
			// panel.
			get { return (InkCollector)Program.Get(p.Win, "myInkCollector"); }
		}

		void tap(int x, int y)
		{
			// A stroke whose two points coincide; the Clicking test shows the window takes it as a
			// click that selects a symbol and leaves no ink.
			Program.Write(ink, new Point[] { new Point(x, y), new Point(x, y) });
		}

		[Fact]
		public void Start_ShowsAnEmptyFormulaWithHandwritingOnAndSpeechOff()
		{
			Assert.Equal("Math Speak & Write", p.Win.Text);
			// The empty formula is a single ColorBoxRDB that draws itself. The alternatives window
			// aAW is open because handwriting starts on, and the voice menu item starts unchecked.
			Assert.IsType<ColorBoxRDB>(p.Root);
			Assert.True(((ColorBoxRDB)p.Root).drawSelf);
			Assert.True(ink.Enabled);
			Assert.True(((Form)Program.Get(p.Win, "aAW")).Visible);
			Assert.False(((MenuItem)Program.Get(p.Win, "mi_Enabled")).Checked);
		}

		[Fact]
		public void Typing_EntersSymbolsAndCodesAfterTheSelection()
		{
			// Codes typed on an empty formula add nothing to its TeX. Later, a backspace removes
			// the last element, here the empty fraction made by @D.
			p.Type("@P@L@2");
			Assert.Equal("", p.Tex);
			p.Type("x+1@D");
			Assert.Equal("\\rm{x} + 1 \\frac{}{}", p.Tex);
			p.Type("\b");
			Assert.Equal("\\rm{x} + 1", p.Tex);
		}

		[Theory]
		[InlineData("@B", "\\bf{x}")]
		[InlineData("@I", "x")]
		[InlineData("@U", "\\rm{\\underline{x}}")]
		public void Typing_StyleCodesToggleTheSelectedSymbol(string code, string styled)
		{
			p.Type("x" + code);
			Assert.Equal(styled, p.Tex);
			// Typing the same style code again on the selected symbol turns the style back off.
			p.Type(code);
			Assert.Equal("\\rm{x}", p.Tex);
		}

		[Fact]
		public void Clicking_SelectsASymbolAndTheNextInputFollowsIt()
		{
			p.Type("x+1");
			// The tap at (2, 205) lands on the first symbol, so the y typed next goes right after
			// x and before + 1.
			tap(2, 205);
			Assert.Equal("x", Program.Get(Program.Get(p.Win, "selectedRDB"), "text"));
			Assert.Equal(0, ink.Ink.Strokes.Count);
			p.Type("y");
			Assert.Equal("\\rm{x} \\rm{y} + 1", p.Tex);
		}

		[Fact]
		public void Edit_ReplacesTheSelectedElement()
		{
			p.Type("x+1");
			tap(2, 205);
			p.Click("b_Edit_Click");
			// A space after Edit leaves the selected x in place; a symbol typed after Edit
			// replaces it.
			p.Type(" ");
			Assert.Equal("\\rm{x} + 1", p.Tex);
			p.Click("b_Edit_Click");
			p.Type("7");
			Assert.Equal("7 + 1", p.Tex);
		}

		[Fact]
		public void DeselectAll_HidesTheBoxesAndTakesNoInput()
		{
			p.Type("x");
			p.Click("b_Deselect_Click");
			Assert.Null(Program.Get(p.Win, "selectedRDB"));
			// listDebugStr reports drawStatus for each element; none being True means no selection
			// box is drawn, and typed input is then ignored.
			Assert.DoesNotContain("drawStatus = [True]", p.Root.listDebugStr());
			p.Type("y");
			Assert.Equal("\\rm{x}", p.Tex);
		}

		[Fact]
		public void ClearScreen_LeavesAnEmptyFormula()
		{
			p.Type("x+1");
			p.Click("bClearScreen_Click");
			// Clearing puts back one empty colour box, which takes the next input.
			Assert.IsType<ColorBoxRDB>(p.Root);
			Assert.Equal("", p.Tex);
			p.Type("z");
			Assert.Equal("\\rm{z}", p.Tex);
		}

		[Fact]
		public void UndoRedo_StepTheFormulaBackAndForward()
		{
			p.Type("ab");
			// Each typed symbol is one undo step: two undos from "ab" reach the empty formula, and
			// two redos restore both.
			p.Click("b_Undo_Click");
			Assert.Equal("\\rm{a}", p.Tex);
			p.Click("b_Undo_Click");
			Assert.Equal("", p.Tex);
			p.Click("b_Redo_Click");
			p.Click("b_Redo_Click");
			Assert.Equal("\\rm{a} \\rm{b}", p.Tex);
		}

		[Fact]
		public void SaveAndLoad_WriteTheFormulaAndReadItBack()
		{
			string file = Path.Combine(Program.Data, "saved.iMath");
			p.Type("x@D");
			// Answer types the file name into the Save dialog and presses Save; after the clear it
			// does the same for Open.
			Program.Answer(() => p.Click("mi_Save_Click"), file);
			p.Click("bClearScreen_Click");
			Program.Answer(() => p.Click("mi_Load_Click"), file);
			Assert.Equal("\\rm{x} \\frac{}{}", p.Tex);
			// Input after loading goes after the loaded fraction, at the end of the formula.
			p.Type("2");
			Assert.Equal("\\rm{x} \\frac{}{} 2", p.Tex);
		}

		[Fact]
		public void SaveAsTexAndPdf_WritesTheTexBesideTheChosenNameAndOpensThePdf()
		{
			string dir = Path.Combine(Program.Data, "tex out");
			Directory.CreateDirectory(dir);
			p.Type("x+1");
			// The dialog gets a .pdf name; the .tex is written beside it with the same base name,
			// and xdg-open is handed the PDF's path.
			Program.Answer(() => p.Click("mi_TexPDF_Click"), Path.Combine(dir, "eq.pdf"));
			Assert.Equal(new string[] { "\\documentclass{article}", "\\usepackage {amssymb}", "\\begin{document}",
				"\\begin{math}", "\\rm{x} + 1", "\\end{math}", "\\end{document}" }, File.ReadAllLines(Path.Combine(dir, "eq.tex")));
			Assert.EndsWith("xdg-open " + Path.Combine(dir, "eq.pdf"), lastCall("xdg-open"));
			// The PDF is built only where pdflatex is installed, and then the folder holds just
			// the PDF and the TeX.
			if (File.Exists("/usr/bin/pdflatex"))
				Assert.Equal(new string[] { "eq.pdf", "eq.tex" }, Array.ConvertAll(Directory.GetFiles(dir), Path.GetFileName));
		}

		[Fact]
		public void SaveAsMathML_WritesThePageAndHandsItToTheBrowser()
		{
			string page = Path.Combine(Program.Data, "page.html");
			p.Type("x@P");
			Program.Answer(() => p.Click("mi_mathML_Click"), page);
			string html = File.ReadAllText(page);
			Assert.Contains("<m:math>\n<m:mi>x</m:mi>\n</m:math>", html);
			Assert.Contains("xdg-open file://" + page, lastCall("xdg-open"));
		}

		[Fact]
		public void Quit_EndsTheProgram()
		{
			p.Click("mi_Quit_Click");
			Assert.True(p.Win.IsDisposed);
		}

		[Fact]
		public void Handwriting_IsRecognizedAfterThePenLiftsAndAnAlternativeCanReplaceIt()
		{
			// The first line of the shipped 7.0 training file, moved 200 pixels right, is written
			// as one stroke. Two ticks later nothing is entered; after four, the 7 is entered and
			// the ink is cleared.
			Program.Write(ink, Program.Sample("7.0", 0, 200));
			tick(2);
			Assert.Equal("", p.Tex);
			tick(2);
			Assert.Equal("7", p.Tex);
			Assert.Equal(0, ink.Ink.Strokes.Count);
			AltsWindow alts = (AltsWindow)Program.Get(p.Win, "aAW");
			ListBox box = (ListBox)Program.Get(alts, "AltsBox");
			Assert.Equal(10, box.Items.Count);
			Assert.Equal("0:\tseven", box.Items[0]);
			// Each entry is "n:\t" followed by a name, with n one digit for ten entries, so
			// Substring(3) keeps the name. Replace With swaps the 7 for that choice's code, and
			// nameOf turns the code back into the name.
			string second = ((string)box.Items[1]).Substring(3);
			box.SelectedIndex = 1;
			Program.Call(alts, "B_ReplaceWith_Click", null, EventArgs.Empty);
			Assert.Equal(second, nameOf(p.Tex));
		}

		static string nameOf(string code)
		{
			// Looks the code up only in _SD_NumSym.gif.
			SymbolData nums = new SymbolData(KindOfSymbol.num_sym);
			nums.ReadData(Path.Combine(Program.Repo, "data", "_SD_NumSym.gif"));
			return nums.NameCorrespondingToCode(code);
		}

		[Fact]
		public void Handwriting_MenuItemTurnsTheInkOffAndOn()
		{
			// Turning handwriting off disables the collector and drops the alternatives window
			// (aAW becomes null); turning it on again brings back a visible one.
			p.Click("mi_CITEnable_Click");
			Assert.False(ink.Enabled);
			Assert.Null(Program.Get(p.Win, "aAW"));
			p.Click("mi_CITEnable_Click");
			Assert.True(ink.Enabled);
			Assert.True(((Form)Program.Get(p.Win, "aAW")).Visible);
		}

		static Point[][] plus(int dx)
		{
			// Two 13-point strokes with points 5 pixels apart, crossing at their middles. With dx
			// = 0, the bar runs from (100,150) to (160,150) and the upright from (130,120) to
			// (130,180); dx moves both to the right.
			Point[] across = new Point[13], down = new Point[13];
			for (int i = 0; i < 13; i++)
			{
				across[i] = new Point(dx + 100 + 5 * i, 150);
				down[i] = new Point(dx + 130, 120 + 5 * i);
			}
			return new Point[][] { across, down };
		}

		/// <summary>Picks a symbol in the trainer's Symbol Chooser and runs one of its buttons.</summary>
		static SymChooser choose(string name, string button)
		{
			// The chooser is found among the open forms. The item is picked by its shown text,
			// which the training tests show has "* " in front for symbols that already have a
			// training file.
			SymChooser chooser = Program.Find<SymChooser>();
			ListBox list = (ListBox)Program.Get(chooser, "SymbolsLB");
			list.SelectedIndex = list.Items.IndexOf(name);
			Program.Call(chooser, button, null, EventArgs.Empty);
			return chooser;
		}

		[Fact]
		public void TrainHandwriting_TeachesASymbolThatTheCanvasKnowsAtOnce()
		{
			SymChooser chooser = null;
			// During runs one step per timer tick inside the trainer's dialog loop. The steps pick
			// plus and press Train, write two samples 10 pixels apart and save them, check that
			// the chooser is back with plus marked, and exit it.
			Program.During(() => p.Click("mi_TrainLaunchTraining_Click"),
				() => chooser = choose("plus", "TrainB_Click"),
				delegate
				{
					TrainerMainWin trainer = Program.Find<TrainerMainWin>();
					InkCollector ic = (InkCollector)Program.Get(trainer, "ic");
					for (int sample = 0; sample < 2; sample++)
					{
						foreach (Point[] stroke in plus(10 * sample))
							Program.Write(ic, stroke);
						Program.Call(trainer, "b_AddSample_Click", null, EventArgs.Empty);
					}
					Program.Call(trainer, "b_Save_Click", null, EventArgs.Empty);
				},
				delegate
				{
					Assert.True(chooser.Visible);
					Assert.Contains("* plus", ((ListBox)Program.Get(chooser, "SymbolsLB")).Items.Cast<string>());
					Program.Call(chooser, "b_Exit_Click", null, EventArgs.Empty);
				});
			try
			{
				// Each sample is one line of the symbol's training file, here +.0 for the code +.
				// A plus written on the main canvas is then recognized without a restart.
				Assert.Equal(2, File.ReadAllLines(Path.Combine(Program.Data, "+.0")).Length);
				foreach (Point[] stroke in plus(200))
					Program.Write(ink, stroke);
				tick(4);
				Assert.Equal("+", p.Tex);
			}
			finally
			{
				// The data copy is shared by all tests, so the new training file is removed.
				File.Delete(Path.Combine(Program.Data, "+.0"));
			}
		}

		[Fact]
		public void TrainHandwriting_DeleteSelectedForgetsASymbol()
		{
			try
			{
				Program.During(() => p.Click("mi_TrainLaunchTraining_Click"),
					delegate
					{
						// Deleting the trained seven removes its mark in the list and its 7.0
						// file. The same handwriting is then still recognized as something, but
						// not as 7.
						SymChooser chooser = choose("* seven", "b_Delete_Click");
						Assert.Contains("seven", ((ListBox)Program.Get(chooser, "SymbolsLB")).Items.Cast<string>());
						Program.Call(chooser, "b_Exit_Click", null, EventArgs.Empty);
					});
				Assert.False(File.Exists(Path.Combine(Program.Data, "7.0")));
				Program.Write(ink, Program.Sample("7.0", 0, 200));
				tick(4);
				Assert.NotEqual("", p.Tex);
				Assert.NotEqual("7", p.Tex);
			}
			finally
			{
				// Puts the shipped file back for the tests that follow.
				File.Copy(Path.Combine(Program.Repo, "data", "7.0"), Path.Combine(Program.Data, "7.0"), true);
			}
		}

		[Fact]
		public void Speech_EntersRecognizedNumbersWhileEnabled()
		{
			p.Click("mi_VoiceEnable_Click");
			// hear posts the phrase to the window's thread, so DoEvents is needed to run the
			// recognition handler. The phrase "5 100 90 1" is entered as 591; once voice is off, a
			// heard 7 changes nothing.
			SpeechLib.SpSharedRecoContext.hear("5 100 90 1");
			Application.DoEvents();
			Assert.Equal("591", p.Tex);
			p.Click("mi_VoiceEnable_Click");
			SpeechLib.SpSharedRecoContext.hear("7");
			Application.DoEvents();
			Assert.Equal("591", p.Tex);
		}

		[Theory]
		[InlineData("@O y", "\\frac{\\rm{x}}{\\rm{y}} + 1")]
		[InlineData("@2 y", "\\rm{x}^{2} \\rm{y} + 1")]
		public void Speech_WithTheSuperscriptBoxOfASymbolClickedKeepsWhatFollowsIt(string phrase, string tex)
		{
			p.Type("x+1");
			tap(2, 205);
			RelDrawingBase x = (RelDrawingBase)Program.Get(p.Win, "selectedRDB");
			// The second tap, right of and above the selected x, hits its superscript box, which
			// becomes lastCB. The spoken codes then act on x and leave the + 1 after it.
			tap((int)x.width + 11, 189);
			Assert.Same(Program.Get(x, "exp"), Program.Get(p.Win, "lastCB"));
			p.Click("mi_VoiceEnable_Click");
			SpeechLib.SpSharedRecoContext.hear(phrase);
			Application.DoEvents();
			Assert.Equal(tex, p.Tex);
		}

		[Fact]
		public void InstalledFonts_ListsTheFontFamilies()
		{
			ArrayList shown = Program.Answer(() => p.Click("mi_Fonts_Click"));
			// The message lists the installed family names, each followed by ", ".
			Assert.Contains(FontFamily.Families[0].Name + ", ", (string)shown[0]);
		}

		[Fact]
		public void TextDescription_DescribesEveryElement()
		{
			p.Type("x");
			ArrayList shown = Program.Answer(() => p.Click("mi_TextDescription_Click"));
			Assert.StartsWith("Symbol: ID", (string)shown[0]);
			Assert.Contains("text = [x]", (string)shown[0]);
			Assert.Contains("Colorbox: ID", (string)shown[0]);
		}

		[Fact]
		public void TexTranslation_ShowsAndWritesTheTex()
		{
			p.Type("x+1");
			ArrayList shown = Program.Answer(() => p.Click("mi_TexTranslation_Click"));
			Assert.Equal("\\rm{x} + 1", shown[0]);
			// The TeX is also written to texTranslation.tex in the working directory.
			Assert.Contains("\\rm{x} + 1", File.ReadAllText(Path.Combine(Program.Data, "texTranslation.tex")));
		}

		[Fact]
		public void HelpContents_OpensTheHelpFileInTheViewer()
		{
			p.Click("mi_contents_Click");
			Assert.EndsWith("Math Speak And Write Help.chm", lastCall("helpviewer"));
			// The help file copied with the data starts with ITSF, the signature of a compiled
			// help file.
			Assert.Equal("ITSF", File.ReadAllText(Path.Combine(Program.Data, "Math Speak And Write Help.chm")).Substring(0, 4));
		}
	}
}
