/*
 * Checks, without the main window, the rules the window's jobs rest on. These are spoken-number
 * gathering, building a formula from codes and exporting it as TeX and MathML, the three symbol
 * tables, the link between trained codes and training files, the alternatives list, and the
 * handwriting recognizer from training to ranked choices. Each test instance first points the
 * working directory at the shared data copy and loads the TeX and MathML tables that the exports
 * and hex checks read. Text is measured on a small bitmap's Graphics instead of a window's.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Microsoft.Ink;
using Xunit;

namespace MathSpeakWrite.Tests
{
	/// <summary>The rules the jobs rest on: codes, numbers, exports, tables, names and the recognizer.</summary>
	public class RuleTests
	{
		/// <summary>
		/// Shared by all tests for measuring and for converting between ink space and pixels.
		/// </summary>
		static Graphics g = Graphics.FromImage(new Bitmap(10, 10));

		public RuleTests()
		{
			Directory.SetCurrentDirectory(Program.Data);
			RelDrawingBase.initPFC();
			RootRDB root = new RootRDB(0, 200);
			// These fill static tables, among them texHexArray and mathMLHexArray, that the export
			// and table tests read.
			root.aRoot.readTexArrays();
			root.aRoot.readMathMLArrays();
		}

		[Theory]
		[InlineData("5 100 90 1", "591")]
		[InlineData("5 100 2 1000", "502000")]
		[InlineData("2 1000 5", "2005")]
		[InlineData("4 2", "42")]
		[InlineData("3 100 x", "300  x")]
		public void SpokenNumbers_AreGatheredIntoDigits(string spoken, string entered)
		{
			// Number words arrive as digits. In "5 100 90 1", 100 multiplies the 5 to 500, then 90
			// and 1 add to 591. In "5 100 2 1000", 502 times 1000 gives 502000. Digits with
			// nothing between them are joined, so "4 2" becomes 42.
			Assert.Equal(entered, RelDrawingBase.convertTextToNumbers(spoken));
		}

		[Theory]
		[InlineData("@D", "\\frac{}{}", "<m:mfrac><m:mrow></m:mrow><m:mrow></m:mrow></m:mfrac>")]
		[InlineData("@S x", "\\sqrt{\\rm{x}}", "<m:msqrt><m:mi>x</m:mi></m:msqrt>")]
		[InlineData("@N x", "\\sqrt[]{\\rm{x}}", "<m:mroot><m:mrow><m:mi>x</m:mi></m:mrow><m:mrow></m:mrow></m:mroot>")]
		[InlineData("x @P 2", "\\rm{x}^{2}", "<m:msup><m:mi>x</m:mi><m:mrow><m:mi>2</m:mi></m:mrow></m:msup>")]
		[InlineData("x @L i", "\\rm{x}_{\\rm{i}}", "<m:msub><m:mi>x</m:mi><m:mrow><m:mi>i</m:mi></m:mrow></m:msub>")]
		[InlineData("x @3", "\\rm{x}^{3}", "<m:msup><m:mi>x</m:mi><m:mrow><m:mi>3</m:mi></m:mrow></m:msup>")]
		[InlineData("x @O y", "\\frac{\\rm{x}}{\\rm{y}}", "<m:mfrac><m:mrow><m:mi>x</m:mi></m:mrow><m:mrow><m:mi>y</m:mi></m:mrow></m:mfrac>")]
		[InlineData("@O y", "\\frac{}{\\rm{y}}", "<m:mfrac><m:mrow></m:mrow><m:mrow><m:mi>y</m:mi></m:mrow></m:mfrac>")]
		[InlineData("@x61 + @xF2", "\\alpha + \\int", "<m:mi>&#x3B1;</m:mi><m:mi>+</m:mi><m:mi>&#x222B;</m:mi>")]
		[InlineData("1 < 2 & 3", "1 < 2 \\& 3", "<m:mi>1</m:mi><m:mi>&lt;</m:mi><m:mi>2</m:mi><m:mi>&amp;</m:mi><m:mi>3</m:mi>")]
		[InlineData("@B x", "\\bf{x}", "<m:mstyle fontweight=\"bold\"><m:mi>x</m:mi></m:mstyle>")]
		[InlineData("@U x", "\\rm{\\underline{x}}", "<m:munder><m:mi>x</m:mi><m:mo> &#x0332; </m:mo> </m:munder>")]
		[InlineData("@B @I x", "x", "<m:mstyle fontweight=\"bold\" fontstyle=\"italic\"><m:mi>x</m:mi></m:mstyle>")]
		public void Codes_BuildTheFormulaAndExportIt(string text, string tex, string mathML)
		{
			RootRDB root = new RootRDB(0, 200);
			// addWithStr reads the text and its codes into the empty root's colour box;
			// listGetRoot returns the top of the built list, from which both exports run.
			RelDrawingBase formula = RelDrawingBase.addWithStr(text, null, (ColorBoxRDB)root.aRoot, g).listGetRoot();
			Assert.Equal(tex, formula.listConvertToTex());
			Assert.Equal(mathML, formula.listConvertToMathML());
		}

		[Fact]
		public void Tables_GiveEachCodeOneNameAFileNameAndAnExport()
		{
			List<string> codes = new List<string>(), names = new List<string>();
			foreach (string file in new string[] { "_upper.gif", "_lower.gif", "_SD_NumSym.gif" })
			{
				SymbolData table = new SymbolData(KindOfSymbol.num_sym);
				table.ReadData(file);
				Assert.NotEmpty(table.codes);
				foreach (string code in table.codes)
				{
					Assert.DoesNotContain(code, codes);
					// A code names its training file (+.0, B.0, or _v.0 with an underscore before
					// a lower-case code), so it may contain none of these characters.
					Assert.Equal(-1, code.IndexOfAny(new char[] { '/', '\\', '.', '_', ' ' }));
					// Looking up a code's name and then that name's code must give back the same
					// code.
					Assert.Equal(code, table.CodeCorrespondingToName(table.NameCorrespondingToCode(code)));
					if (code.StartsWith("@x"))
					{
						// Each @x code needs an entry in both hex tables, or it could not be
						// exported.
						Assert.Contains(code.Substring(2), RelDrawingBase.texHexArray);
						Assert.Contains(code.Substring(2), RelDrawingBase.mathMLHexArray);
					}
					codes.Add(code);
				}
				foreach (string name in table.names)
				{
					// Names must also be unique across all three tables.
					Assert.DoesNotContain(name, names);
					names.Add(name);
				}
			}
		}

		[Fact]
		public void NameChecker_KnowsTrainedCodesByTheirFilesAndDeletesThem()
		{
			string dir = Path.Combine(Program.Data, "names");
			Directory.CreateDirectory(dir);
			foreach (string file in new string[] { "_a.0", "A.0", "@x61.0", "_upper.gif", "A.tex" })
				File.WriteAllText(Path.Combine(dir, file), "");
			// Files are matched by their name without the extension and without a leading
			// underscore, so _a.0 counts as a and _upper.gif as upper, while _a itself is no name.
			NameChecker nc = new NameChecker(dir + "\\");
			Assert.True(nc.containsName("a") && nc.containsName("A") && nc.containsName("@x61") && nc.containsName("upper"));
			Assert.False(nc.containsName("_a"));
			// deleteFile finds _a.0 from a, and returns false once no such file is left.
			Assert.True(nc.deleteFile("a"));
			Assert.False(File.Exists(Path.Combine(dir, "_a.0")));
			Assert.False(nc.containsName("a"));
			Assert.False(nc.deleteFile("a"));
		}

		[Fact]
		public void Alternatives_ListNamedCodesAndReplaceByListPosition()
		{
			string[] files = { "_upper.gif", "_lower.gif", "_SD_NumSym.gif" };
			SymbolData[] tables = new SymbolData[3];
			for (int i = 0; i < 3; i++)
			{
				tables[i] = new SymbolData(KindOfSymbol.num_sym);
				tables[i].ReadData(files[i]);
			}
			string picked = null;
			AltsWindow alts = new AltsWindow(tables, delegate (string name, string code) { picked = name + " " + code; });
			// Null and unknown codes are left out, but the shown entries keep the numbers of their
			// input positions: 0 for 7 and 3 for @x61. DoAltN(1) takes the second shown entry,
			// alpha, not input position 1.
			alts.changeAlts(new string[] { "7", null, "zz", "@x61" });
			ListBox box = (ListBox)Program.Get(alts, "AltsBox");
			Assert.Equal(new object[] { "0:\tseven", "3:\talpha" }, new ArrayList(box.Items).ToArray());
			alts.DoAltN(1);
			Assert.Equal("alpha @x61", picked);
			alts.Dispose();
		}

		static Strokes written(InkCollector ic, params Point[][] strokes)
		{
			// Clearing first makes the returned collection hold only the strokes given.
			ic.Ink.DeleteStrokes();
			foreach (Point[] stroke in strokes)
				Program.Write(ic, stroke);
			return ic.Ink.Strokes;
		}

		[Fact]
		public void Recognizer_RanksOneChoicePerTrainedCodeBestFirst()
		{
			string dir = Path.Combine(Program.Data, "rec");
			Directory.CreateDirectory(dir);
			Panel panel = new Panel();
			InkCollector ic = new InkCollector(panel.Handle);
			Point[] vee = new Point[21], bigVee = new Point[21], bar = new Point[21];
			for (int i = 0; i < 21; i++)
			{
				// The vee runs from (10,10) down to (30,60) and back to (50,10). bigVee is twice
				// its size, moved, with a wobble of 0 to 2 pixels; bar is flat from (10,30) to
				// (70,30).
				vee[i] = new Point(10 + 2 * i, 10 + 5 * (10 - Math.Abs(10 - i)));
				bigVee[i] = new Point(100 + 4 * i + i % 3, 20 + 10 * (10 - Math.Abs(10 - i)));
				bar[i] = new Point(10 + 3 * i, 30);
			}
			// Empty ink adds no training sample.
			Assert.False(CITHandwriting.addToTrainingFromStrokes(written(ic), g, ic));
			foreach (string code in new string[] { "v", "B" })
			{
				// Training is cleared before each code so its file holds only that code's sample.
				// WriteTraining takes the code and the folder as null-terminated char arrays and
				// returns 0 here.
				CITHandwriting.ClearTraining();
				Assert.True(CITHandwriting.addToTrainingFromStrokes(written(ic, code == "v" ? vee : bar), g, ic));
				Assert.Equal(0, CITHandwriting.WriteTraining((code + "\0").ToCharArray(), (dir + "\\\0").ToCharArray()));
			}
			Assert.True(File.Exists(Path.Combine(dir, "_v.0")) && File.Exists(Path.Combine(dir, "B.0")));
			CITHandwriting.setupRecognition(dir + "\\");
			// Ten slots come back, one per trained code ranked best first, with the rest null. The
			// larger, moved vee still ranks v first.
			Assert.Equal(new string[] { "v", "B", null, null, null, null, null, null, null, null },
				CITHandwriting.RecognizeFromInk(written(ic, bigVee), g, ic));
			Assert.Equal("B", CITHandwriting.RecognizeFromInk(written(ic, bar), g, ic)[0]);
			// the first half of the vee is nearer the bar: only the last point makes it a vee
			Point[] halfAndTop = new Point[12];
			Array.Copy(vee, halfAndTop, 11);
			halfAndTop[11] = vee[20];
			Assert.Equal("v", CITHandwriting.RecognizeFromInk(written(ic, halfAndTop), g, ic)[0]);
			// Resetting training and recognition to the data copy lets later tests recognize as
			// before.
			CITHandwriting.ClearTraining();
			CITHandwriting.setupRecognition(Program.Data + "\\");
			// Disposing the panel also removes the collector's message filter.
			panel.Dispose();
		}
	}
}
