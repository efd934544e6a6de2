/*
 * Runs a pen-, keyboard- and speech-driven formula editor in which every input becomes a text
 * string handed to textToScreen, which edits a linked list of RelDrawingBase nodes held under
 * daRoot. selectedRDB marks the current symbol and lastCB the ColorBoxRDB where the next entry
 * goes; these two and daRoot are always serialized together as one three-element ArrayList for
 * undo, redo, save and load. Ink is recognized only after a timer sees several idle ticks with
 * strokes present, and the alternatives are offered in a side window whose pick replaces the last
 * entry. The formula can also be exported as TeX/PDF or MathML HTML, and FormulaBinder limits
 * which types a loaded file may resolve to.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Ink;
using SpeechLib;

namespace MathSpeakWrite
{
	/// <summary>
	/// In Edit mode the next text replaces the selected symbol; in Insert mode it is added at
	/// lastCB.
	/// </summary>
	public enum CBMode {Insert,Edit}

	/// <summary>
	/// Lets a loaded .iMath file build only the formula's own types and the framework types they
	/// hold, so that a file can't have any other object made.
	/// </summary>
	public class FormulaBinder : SerializationBinder
	{
		/// <summary>
		/// Framework types that a saved formula graph contains besides the program's own classes,
		/// matched by full name.
		/// </summary>
		private static Type[] held={typeof(ArrayList),typeof(Font),typeof(FontStyle),typeof(GraphicsUnit)};

		public override Type BindToType(string assemblyName, string typeName)
		{
			foreach(Type t in held)
				if(t.FullName==typeName)
					return t;
			// Any type name defined in the same assembly as RootRDB resolves here; the
			// assemblyName argument is ignored.
			Type own=typeof(RootRDB).Assembly.GetType(typeName);
			if(own!=null)
				return own;
			// The exception escapes Deserialize, so mi_Load_Click leaves the current formula
			// unchanged.
			throw new SerializationException("Not part of a formula: "+typeName);
		}
	}

	public class CBMainWin : System.Windows.Forms.Form
	{
		private bool lastWasHex=false;
		/// <summary>
		/// Idle ticks needed before recognition; with TimerInt 100 the count goes 0→1→2→3 over
		/// three ticks and the fourth tick recognizes, roughly 400 ms after the last stroke.
		/// </summary>
		private static int MaxTOs=3;
		private static int TimerInt=100;
		private ColorBoxRDB lastCB=null;
		private RelDrawingBase selectedRDB=null;
		private RootRDB daRoot=null;
		private Microsoft.Ink.InkCollector myInkCollector;
		private CBMode gMode=CBMode.Insert;
		private System.Windows.Forms.Timer daTimer=null;
		private int int_count=0;
		private SpSharedRecoContext objRecoContext;
		private ISpeechRecoGrammar grammar;
		private bool wasDown=false;
		AltsWindow aAW=null;
		public string upperPath="_upper.gif";
		public string lowerPath="_lower.gif";
		public string nsPath="_SD_NumSym.gif";
		private SymbolData SD_upper=new SymbolData(KindOfSymbol.hand_upper);
		private SymbolData SD_lower=new SymbolData(KindOfSymbol.hand_lower);
		private SymbolData SD_NumSym=new SymbolData(KindOfSymbol.num_sym);
		public string iconPath="MathIcon.ico";
		public string startingDir="";
		/// <summary>
		/// Each entry is a MemoryStream holding the serialized [daRoot, lastCB, selectedRDB] list;
		/// the last entry is the newest.
		/// </summary>
		private ArrayList undoStates=new ArrayList();
		private ArrayList redoStates=new ArrayList();
		public string dataPath="";
		private System.Windows.Forms.Panel PpandC;
		private System.Windows.Forms.Button B_ClearScreen;
		private System.Windows.Forms.MainMenu mainMenu1;
		private System.Windows.Forms.MenuItem FileMenu;
		private System.Windows.Forms.MenuItem mi_Quit;
		private System.Windows.Forms.MenuItem mi_Fonts;
		private System.Windows.Forms.Button bEdit;
		private System.Windows.Forms.MenuItem mi_TextDescription;
		private System.Windows.Forms.Button b_Deselect;
		private System.Windows.Forms.MenuItem m_Handwriting;
		private System.Windows.Forms.MenuItem mi_CITEnable;
		private System.Windows.Forms.MenuItem mi_Enabled;
		private System.Windows.Forms.Button Undo;
		private System.Windows.Forms.MenuItem mi_TrainLaunchTraining;
		private System.Windows.Forms.Button Redo;
		private System.Windows.Forms.MenuItem mi_TexTranslation;
		private System.Windows.Forms.MenuItem miTexPDF;
		private System.Windows.Forms.MenuItem mimathML;
		private System.Windows.Forms.MenuItem miSpeech;
		private System.Windows.Forms.MenuItem miDebug;
		private System.Windows.Forms.MenuItem miSave;
		private System.Windows.Forms.MenuItem menuItem1;
		private System.Windows.Forms.MenuItem mi_contents;
		private System.Windows.Forms.MenuItem miLoad;
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Swaps the last recognized entry for the alternative picked in the alternates window:
		/// undo removes it, the code is inserted, then the pre-undo snapshot is pushed last so it
		/// sits on top of the undo stack.
		/// </summary>
		private void AltsCallBack(string name, string code)
		{
			IFormatter formatter = new BinaryFormatter();
			ArrayList states=new ArrayList();
			states.Add(daRoot);
			states.Add(lastCB);
			states.Add(selectedRDB);
			MemoryStream aMemStream=new MemoryStream();
			// Serializing the three references as one graph keeps lastCB and selectedRDB pointing
			// into the same node objects as daRoot after deserialization.
			formatter.Serialize(aMemStream,states);
			b_Undo_Click(this,null);
			textToScreen(code);
			undoStates.Add(aMemStream);
			Focus();
		}

		private void AltsSetup()
		{
			// The alternates window gets the same three symbol sets the recognizer and trainer
			// use.
			SymbolData[]SDList={SD_upper,SD_lower,SD_NumSym};
			aAW=new AltsWindow(SDList,new MathSpeakWrite.AltDel(AltsCallBack));
			// Places the window flush against the right edge of the main form.
			aAW.SetDesktopLocation(Location.X+Size.Width,Location.Y);
			Icon aicon=new Icon(iconPath);
			aAW.Icon=aicon;
			aAW.Show();
			aAW.Focus();
			Focus();
		}

		/// <summary>
		/// Handles a pen tap or mouse release on the panel: finds the node under the point and
		/// makes it either the insertion box or the selected symbol.
		/// </summary>
		protected void clickFunc(int x,int y)
		{
			Graphics g=PpandC.CreateGraphics();
			// Subtracts the horizontal scroll offset so x is in formula coordinates.
			RelDrawingBase aRDB=daRoot.intersectsWith(x-PpandC.AutoScrollPosition.X,y,g);
			g.Dispose();
			if(aRDB==null)
				return;
			Console.WriteLine("On UP: Clearing Screen");
			// Deletes the collected ink so the tap's stroke is not later picked up by the timer
			// and recognized as a symbol.
			mi_ClearInk_Click(null,null);
			Console.WriteLine("On Up: Screen Cleared");
			Console.WriteLine("Num Strokes = "+myInkCollector.Ink.Strokes.Count);
			// Exact type test: a tapped box becomes the insertion point, while any other node
			// becomes the selection, with neighbor boxes moved from the old selection to the new
			// one.
			if (aRDB.GetType()==typeof(ColorBoxRDB))
			{
				gMode=CBMode.Insert;
				lastCB=(ColorBoxRDB)aRDB;
			}
			else
			{
				gMode=CBMode.Insert;
				if(selectedRDB!=null)
					selectedRDB.removeNeighborCBs();
				selectedRDB=aRDB;
				selectedRDB.addNeighborCBs();
				lastCB=null;
			}
			PpandC.Refresh();
		}

		/// <summary>
		/// Callers push a snapshot before changing the formula and then empty redoStates, since a
		/// new edit invalidates redo history.
		/// </summary>
		private void saveUndoFile()
		{
			IFormatter formatter = new BinaryFormatter();
			ArrayList states=new ArrayList();
			states.Add(daRoot);
			states.Add(lastCB);
			states.Add(selectedRDB);
			MemoryStream aMemStream=new MemoryStream();
			formatter.Serialize(aMemStream,states);
			undoStates.Add(aMemStream);
		}

		/// <summary>
		/// Used only by undo, so the state being left can be restored by redo.
		/// </summary>
		private void saveRedoFile()
		{
			IFormatter formatter = new BinaryFormatter();
			ArrayList states=new ArrayList();
			states.Add(daRoot);
			states.Add(lastCB);
			states.Add(selectedRDB);
			MemoryStream aMemStream=new MemoryStream();
			formatter.Serialize(aMemStream,states);
			redoStates.Add(aMemStream);
		}

		private void SD_Read()
		{
			// Reloads the three symbol sets from the current paths.
			SD_lower.ReadData(lowerPath);
			SD_upper.ReadData(upperPath);
			SD_NumSym.ReadData(nsPath);
		}

		public CBMainWin()
		{
			// The symbol data is read before redefineRelativePaths, so these names resolve against
			// the current directory at that moment.
			SD_lower.ReadData(lowerPath);
			SD_upper.ReadData(upperPath);
			SD_NumSym.ReadData(nsPath);
			// Controls must exist before bClearScreen_Click refreshes PpandC, and daRoot must
			// exist before its arrays are read.
			InitializeComponent();
			redefineRelativePaths();
			RelDrawingBase.initPFC();
			bClearScreen_Click(null,null);
			daRoot.aRoot.readTexArrays();
			daRoot.aRoot.readMathMLArrays();
		}

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// Builds the panel, buttons and menus; KeyPreview lets the form receive key presses before
        /// its child controls.
        /// </summary>
        private void InitializeComponent()
        {
            this.PpandC = new System.Windows.Forms.Panel();
            this.B_ClearScreen = new System.Windows.Forms.Button();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.FileMenu = new System.Windows.Forms.MenuItem();
            this.miLoad = new System.Windows.Forms.MenuItem();
            this.miSave = new System.Windows.Forms.MenuItem();
            this.miTexPDF = new System.Windows.Forms.MenuItem();
            this.mimathML = new System.Windows.Forms.MenuItem();
            this.mi_Quit = new System.Windows.Forms.MenuItem();
            this.m_Handwriting = new System.Windows.Forms.MenuItem();
            this.mi_CITEnable = new System.Windows.Forms.MenuItem();
            this.mi_TrainLaunchTraining = new System.Windows.Forms.MenuItem();
            this.miSpeech = new System.Windows.Forms.MenuItem();
            this.mi_Enabled = new System.Windows.Forms.MenuItem();
            this.miDebug = new System.Windows.Forms.MenuItem();
            this.mi_Fonts = new System.Windows.Forms.MenuItem();
            this.mi_TextDescription = new System.Windows.Forms.MenuItem();
            this.mi_TexTranslation = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mi_contents = new System.Windows.Forms.MenuItem();
            this.bEdit = new System.Windows.Forms.Button();
            this.b_Deselect = new System.Windows.Forms.Button();
            this.Undo = new System.Windows.Forms.Button();
            this.Redo = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // PpandC
            this.PpandC.AutoScroll = true;
            this.PpandC.AutoScrollMinSize = new System.Drawing.Size(800, 0);
            this.PpandC.BackColor = System.Drawing.Color.LightSteelBlue;
            this.PpandC.Location = new System.Drawing.Point(8, 8);
            this.PpandC.Name = "PpandC";
            this.PpandC.Size = new System.Drawing.Size(472, 384);
            this.PpandC.TabIndex = 0;
            this.PpandC.Paint += new System.Windows.Forms.PaintEventHandler(this.PpandC_Paint);
            // B_ClearScreen
            this.B_ClearScreen.Location = new System.Drawing.Point(8, 400);
            this.B_ClearScreen.Name = "B_ClearScreen";
            this.B_ClearScreen.Size = new System.Drawing.Size(88, 24);
            this.B_ClearScreen.TabIndex = 1;
            this.B_ClearScreen.Text = "Clear Screen";
            this.B_ClearScreen.Click += new System.EventHandler(this.bClearScreen_Click);
            // mainMenu1
            this.mainMenu1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.FileMenu,
            this.m_Handwriting,
            this.miSpeech,
            this.miDebug,
            this.menuItem1});
            // FileMenu
            this.FileMenu.Index = 0;
            this.FileMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.miLoad,
            this.miSave,
            this.miTexPDF,
            this.mimathML,
            this.mi_Quit});
            this.FileMenu.Text = "File";
            // miLoad
            this.miLoad.Index = 0;
            this.miLoad.Text = "Load";
            this.miLoad.Click += new System.EventHandler(this.mi_Load_Click);
            // miSave
            this.miSave.Index = 1;
            this.miSave.Text = "Save";
            this.miSave.Click += new System.EventHandler(this.mi_Save_Click);
            // miTexPDF
            this.miTexPDF.Index = 2;
            this.miTexPDF.Text = "Save As Tex and PDF";
            this.miTexPDF.Click += new System.EventHandler(this.mi_TexPDF_Click);
            // mimathML
            this.mimathML.Index = 3;
            this.mimathML.Text = "Save As MathML";
            this.mimathML.Click += new System.EventHandler(this.mi_mathML_Click);
            // mi_Quit
            this.mi_Quit.Index = 4;
            this.mi_Quit.Text = "Quit";
            this.mi_Quit.Click += new System.EventHandler(this.mi_Quit_Click);
            // m_Handwriting
            this.m_Handwriting.Index = 1;
            this.m_Handwriting.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mi_CITEnable,
            this.mi_TrainLaunchTraining});
            this.m_Handwriting.Text = "Handwriting";
            // mi_CITEnable
            this.mi_CITEnable.Index = 0;
            this.mi_CITEnable.Text = "Enable Handwriting";
            this.mi_CITEnable.Click += new System.EventHandler(this.mi_CITEnable_Click);
            // mi_TrainLaunchTraining
            this.mi_TrainLaunchTraining.Index = 1;
            this.mi_TrainLaunchTraining.Text = "Train Handwriting";
            this.mi_TrainLaunchTraining.Click += new System.EventHandler(this.mi_TrainLaunchTraining_Click);
            // miSpeech
            this.miSpeech.Index = 2;
            this.miSpeech.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mi_Enabled});
            this.miSpeech.Text = "Speech";
            // mi_Enabled
            this.mi_Enabled.Checked = true;
            this.mi_Enabled.Index = 0;
            this.mi_Enabled.Text = "Enable Speech Recognition";
            this.mi_Enabled.Click += new System.EventHandler(this.mi_VoiceEnable_Click);
            // miDebug
            this.miDebug.Index = 3;
            this.miDebug.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mi_Fonts,
            this.mi_TextDescription,
            this.mi_TexTranslation});
            this.miDebug.Text = "Debugging";
            // mi_Fonts
            this.mi_Fonts.Index = 0;
            this.mi_Fonts.Text = "Installed Fonts";
            this.mi_Fonts.Click += new System.EventHandler(this.mi_Fonts_Click);
            // mi_TextDescription
            this.mi_TextDescription.Index = 1;
            this.mi_TextDescription.Text = "Text Description";
            this.mi_TextDescription.Click += new System.EventHandler(this.mi_TextDescription_Click);
            // mi_TexTranslation
            this.mi_TexTranslation.Index = 2;
            this.mi_TexTranslation.Text = "Tex Translation";
            this.mi_TexTranslation.Click += new System.EventHandler(this.mi_TexTranslation_Click);
            // menuItem1
            this.menuItem1.Index = 4;
            this.menuItem1.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mi_contents});
            this.menuItem1.Text = "Help";
            // mi_contents
            this.mi_contents.Index = 0;
            this.mi_contents.Text = "Contents";
            this.mi_contents.Click += new System.EventHandler(this.mi_contents_Click);
            // bEdit
            this.bEdit.Location = new System.Drawing.Point(200, 400);
            this.bEdit.Name = "bEdit";
            this.bEdit.Size = new System.Drawing.Size(88, 24);
            this.bEdit.TabIndex = 5;
            this.bEdit.Text = "Edit";
            this.bEdit.Click += new System.EventHandler(this.b_Edit_Click);
            // b_Deselect
            this.b_Deselect.Location = new System.Drawing.Point(104, 400);
            this.b_Deselect.Name = "b_Deselect";
            this.b_Deselect.Size = new System.Drawing.Size(88, 24);
            this.b_Deselect.TabIndex = 6;
            this.b_Deselect.Text = "Deselect All";
            this.b_Deselect.Click += new System.EventHandler(this.b_Deselect_Click);
            // Undo
            this.Undo.Location = new System.Drawing.Point(296, 400);
            this.Undo.Name = "Undo";
            this.Undo.Size = new System.Drawing.Size(88, 24);
            this.Undo.TabIndex = 7;
            this.Undo.Text = "Undo";
            this.Undo.Click += new System.EventHandler(this.b_Undo_Click);
            // Redo
            this.Redo.Location = new System.Drawing.Point(392, 400);
            this.Redo.Name = "Redo";
            this.Redo.Size = new System.Drawing.Size(88, 24);
            this.Redo.TabIndex = 8;
            this.Redo.Text = "Redo";
            this.Redo.Click += new System.EventHandler(this.b_Redo_Click);
            // CBMainWin
            this.AutoScaleBaseSize = new System.Drawing.Size(6, 13);
            this.ClientSize = new System.Drawing.Size(492, 427);
            this.Controls.Add(this.Redo);
            this.Controls.Add(this.b_Deselect);
            this.Controls.Add(this.bEdit);
            this.Controls.Add(this.B_ClearScreen);
            this.Controls.Add(this.PpandC);
            this.Controls.Add(this.Undo);
            this.Font = new System.Drawing.Font("Bookman Old Style", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.Menu = this.mainMenu1;
            this.Name = "CBMainWin";
            this.Text = "Math Speak & Write";
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.K_Press);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
        }

		/// <summary>
		/// The ink collector, speech objects and file dialogs are COM-based and need a
		/// single-threaded apartment.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			Application.Run(new CBMainWin());
		}

		/// <summary>
		/// Central dispatcher for keyboard, speech, handwriting and alternates: "@" commands are
		/// handled first, then the text is inserted or used to replace the selected symbol.
		/// </summary>
		private void textToScreen(string text)
		{
			Graphics g=PpandC.CreateGraphics();
			if(aAW!=null)
				aAW.clearAlts();
			// A lone "@" changes nothing else and takes no undo snapshot.
			if(text=="@")
			{
				lastWasHex=true;
				return;
			}
			if(lastWasHex)
			{
				text="@"+text;
				lastWasHex=false;
			}
			// "@a" or "@A" followed by one character selects that alternative in the alternates
			// window, e.g. "@a2" calls DoAltN(2); it returns before any undo snapshot.
			if(text.Length==3 && text[0]=='@')
			{
				if(text[1]=='a'||text[1]=='A')
				{
					aAW.DoAltN((int)char.GetNumericValue(text[2]));
					return;
				}
			}
			// Every input past this point pushes an undo snapshot and clears redo, even when it
			// ends up changing nothing.
			saveUndoFile();
			redoStates=new ArrayList();
			// Backspace and "@E"/"@e" delete; b_Delete_Click pushes its own snapshot as well.
			if(text=="\b"||text=="@E"||text=="@e")
			{
				b_Delete_Click(null,null);
				return;
			}
			// Style toggles apply only when the selection is exactly a SymbolRDB; otherwise "@b",
			// "@i" or "@u" fall through and are inserted as text.
			if((text=="@b"||text=="@B")&&selectedRDB!=null&& selectedRDB.GetType()==typeof(SymbolRDB))
			{
				SymbolRDB aSRDB=(SymbolRDB)selectedRDB;
				if(aSRDB.isBold())
					aSRDB.makeBold(g,false);
				else
					aSRDB.makeBold(g,true);
				PpandC.Refresh();
				return;
			}
			if((text=="@i"||text=="@I")&&selectedRDB!=null&& selectedRDB.GetType()==typeof(SymbolRDB))
			{
				SymbolRDB aSRDB=(SymbolRDB)selectedRDB;
				if(aSRDB.isItalic())
					aSRDB.makeItalic(g,false);
				else
					aSRDB.makeItalic(g,true);
				PpandC.Refresh();
				return;
			}
			if((text=="@u"||text=="@U")&&selectedRDB!=null&& selectedRDB.GetType()==typeof(SymbolRDB))
			{
				SymbolRDB aSRDB=(SymbolRDB)selectedRDB;
				if(aSRDB.isUnderline())
					aSRDB.makeUnderline(g,false);
				else
					aSRDB.makeUnderline(g,true);
				PpandC.Refresh();
				return;
			}
			// The replacement is built inside a fresh box sharing the selected node's parents, and
			// spliced in only if it produced at least one node after that box; the mode reverts to
			// Insert either way.
			if(gMode==CBMode.Edit)
			{
				if(selectedRDB!=null&&selectedRDB.GetType()!=typeof(ColorBoxRDB))
				{
					selectedRDB.removeNeighborCBs();
					RelDrawingBase retVal=RelDrawingBase.addWithStr(text,new ColorBoxRDB(null,selectedRDB.parents),null,g);
					if(retVal!=null&&retVal.listGetRoot().next!=null)
					{
						selectedRDB.replaceSelfWith(retVal.listGetRoot().next,retVal);
						selectedRDB=retVal;
						daRoot.aRoot=selectedRDB.listGetRoot();
						selectedRDB.addNeighborCBs();
					}
					gMode=CBMode.Insert;
				}
			}
			else if (gMode==CBMode.Insert)
			{
				// With no box chosen, insertion uses the box directly after the selected symbol,
				// if there is one.
				if(lastCB==null&&selectedRDB!=null&&selectedRDB.next!=null&&selectedRDB.next.GetType()==typeof(ColorBoxRDB))
					lastCB=(ColorBoxRDB)selectedRDB.next;
				if(lastCB!=null)
				{
					RelDrawingBase holder=selectedRDB;
					// A selected symbol is passed as the node to insert after; with a box
					// selected, null is passed instead.
					if(selectedRDB!=null && selectedRDB.GetType()!=typeof(ColorBoxRDB))
						selectedRDB=RelDrawingBase.addWithStr(text,selectedRDB,lastCB,g);
					else
						selectedRDB=RelDrawingBase.addWithStr(text,null,lastCB,g);
					// A null result means the text was not accepted: the selection is restored and
					// the method returns without repainting, leaving the snapshot on the undo
					// stack.
					if(selectedRDB==null)
					{
						selectedRDB=holder;
						return;
					}
					else
					{
						// The insertion can create a new list head, so the root pointer is re-read
						// from the new node.
						daRoot.aRoot=selectedRDB.listGetRoot();
						lastCB=null;
						if(holder!=null)
							holder.removeNeighborCBs();
						selectedRDB.addNeighborCBs();
					}
				}
			}
			PpandC.Refresh();
		}

		/// <summary>
		/// Treats upperPath as absolute if it contains ':' and otherwise prefixes all five paths
		/// with the current directory, e.g. "_upper.gif" becomes "&lt;cwd&gt;\_upper.gif";
		/// startingDir is recorded only in that case.
		/// </summary>
		public void redefineRelativePaths()
		{
			char[] sep={':'};
			if(upperPath.IndexOfAny(sep)==-1)
			{
				string gData=Directory.GetCurrentDirectory()+@"\";
				upperPath=gData+upperPath;
				lowerPath=gData+lowerPath;
				nsPath=gData+nsPath;
				dataPath=gData+dataPath;
				iconPath=gData+iconPath;
				startingDir=Directory.GetCurrentDirectory();
			}
		}

		private void bClearScreen_Click(object sender, System.EventArgs e)
		{
			// The new root's first node is a ColorBoxRDB, serving as both selection and insertion
			// point; no undo snapshot is taken.
			daRoot=new RootRDB(0f,200f);
			selectedRDB=daRoot.aRoot;
			lastCB=(ColorBoxRDB)daRoot.aRoot;
			PpandC.Refresh();
		}

		private void b_Delete_Click(object sender, System.EventArgs e)
		{
			saveUndoFile();
			redoStates=new ArrayList();
			// Deleting the first symbol: if only its box follows, the box becomes the whole list;
			// otherwise the next node becomes the head and selection, and the box after it the
			// insertion point.
			if(selectedRDB==daRoot.aRoot&&selectedRDB.GetType()!=typeof(ColorBoxRDB))
			{
				if(selectedRDB.next!=null&&selectedRDB.next.next==null)
				{
					daRoot.aRoot=selectedRDB.next;
					daRoot.aRoot.prev=null;
					selectedRDB=daRoot.aRoot;
					lastCB=(ColorBoxRDB)selectedRDB;
				}
				else
				{
					daRoot.aRoot.removeNeighborCBs();
					daRoot.aRoot=selectedRDB.next;
					daRoot.aRoot.prev=null;
					selectedRDB=daRoot.aRoot;
					selectedRDB.addNeighborCBs();
					lastCB=(ColorBoxRDB)selectedRDB.next;
				}
			}
			else if(selectedRDB!=null)
			{
				// Any other node is removed and the selection moves to its predecessor, which is
				// null when the deleted node was first.
				RelDrawingBase holder=selectedRDB;
				selectedRDB=holder.prev;
				holder.deleteSelf();
				if(selectedRDB!=null)
					selectedRDB.addNeighborCBs();
			}
			PpandC.Refresh();
		}

		private void b_Deselect_Click(object sender, System.EventArgs e)
		{
			if(selectedRDB!=null)
			{
				selectedRDB.removeNeighborCBs();
				selectedRDB=null;
				lastCB=null;
				PpandC.Refresh();
			}
		}

		private void b_Edit_Click(object sender, System.EventArgs e)
		{
			// Only arms Edit mode; the replacement happens on the next text input.
			if(selectedRDB!=null&&selectedRDB.GetType()!=typeof(ColorBoxRDB))
				gMode=CBMode.Edit;
		}

		/// <summary>
		/// Pops the newest redo snapshot after pushing the current state onto undo, so redo and
		/// undo can alternate.
		/// </summary>
		private void b_Redo_Click(object sender, System.EventArgs e)
		{
			IFormatter formatter = new BinaryFormatter();
			if(redoStates.Count<1)
				return;
			saveUndoFile();
			MemoryStream aMemStream=(MemoryStream)redoStates[redoStates.Count-1];
			// Serialize leaves the stream position at its end, so it must be rewound before
			// reading.
			aMemStream.Seek(0,SeekOrigin.Begin);
			ArrayList states=(ArrayList)formatter.Deserialize(aMemStream);
			daRoot=(RootRDB)states[0];
			lastCB=(ColorBoxRDB)states[1];
			selectedRDB=(RelDrawingBase)states[2];
			redoStates.RemoveAt(redoStates.Count-1);
			PpandC.Refresh();
			if(aAW!=null)
				aAW.clearAlts();
		}

		/// <summary>
		/// Mirror of redo: pushes the current state onto redo, then restores and removes the newest
		/// undo snapshot.
		/// </summary>
		private void b_Undo_Click(object sender, System.EventArgs e)
		{
			IFormatter formatter = new BinaryFormatter();
			if(undoStates.Count<1)
				return;
			saveRedoFile();
			MemoryStream aMemStream=(MemoryStream)undoStates[undoStates.Count-1];
			aMemStream.Seek(0,SeekOrigin.Begin);
			ArrayList states=(ArrayList)formatter.Deserialize(aMemStream);
			daRoot=(RootRDB)states[0];
			lastCB=(ColorBoxRDB)states[1];
			selectedRDB=(RelDrawingBase)states[2];
			undoStates.RemoveAt(undoStates.Count-1);
			PpandC.Refresh();
			if(aAW!=null)
				aAW.clearAlts();
		}

		private void Form1_Load(object sender, System.EventArgs e)
		{
			PpandC.MouseUp+= new System.Windows.Forms.MouseEventHandler(this.OnUp);
			// Done in Load rather than the constructor because the collector attaches to the
			// panel's window handle.
			myInkCollector=new InkCollector(this.PpandC.Handle);
			myInkCollector.Stroke+=new Microsoft.Ink.InkCollectorStrokeEventHandler(this.I_strokeHandler);
			myInkCollector.MouseUp+=new InkCollectorMouseUpEventHandler(this.I_mouseUpHandler);
			// The timer is created here but started only when handwriting is enabled.
			daTimer=new Timer();
			daTimer.Interval=TimerInt;
			daTimer.Tick+=new EventHandler(this.T_TickEventHandler);
			CITHandwriting.setupRecognition(dataPath);
			objRecoContext=new SpSharedRecoContext();
			grammar=objRecoContext.CreateGrammar(0);
			// Dictation lets free-form phrases reach Reco_Event.
			grammar.DictationSetState(SpeechRuleState.SGDSActive);
			objRecoContext.Recognition+=new _ISpeechRecoContextEvents_RecognitionEventHandler(this.Reco_Event);
			// The collector is created disabled, so this toggle turns ink and the alternates
			// window on.
			mi_CITEnable_Click(sender,e);//enable the ink at start
			mi_VoiceEnable_Click(sender,e);//turn the speech recognition on at the start
		}

		private void I_mouseUpHandler(object sender,Microsoft.Ink.CancelMouseEventArgs e)
		{
			clickFunc(e.X,e.Y);
		}

		/// <summary>
		/// Each finished stroke restarts the idle count, so recognition waits until the writer
		/// pauses.
		/// </summary>
		private void I_strokeHandler(object sender,Microsoft.Ink.InkCollectorStrokeEventArgs e)
		{
			int_count=0;
		}

		private void K_Press(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Backspace arrives as "\b", which textToScreen treats as delete.
			string text=e.KeyChar.ToString();
			textToScreen(text);
		}

		private void mi_CITEnable_Click(object sender, System.EventArgs e)
		{
			// Enabling starts the recognition timer and opens the alternates window; disabling
			// stops the timer and closes it.
			myInkCollector.Enabled=!(myInkCollector.Enabled);
			mi_CITEnable.Checked=myInkCollector.Enabled;
			if(myInkCollector.Enabled)
			{
				daTimer.Start();
				AltsSetup();
			}
			else
			{
				daTimer.Stop();
				aAW.Close();
				aAW=null;
			}
		}

		private void mi_ClearInk_Click(object sender, System.EventArgs e)
		{
			Console.WriteLine("ClearInk: Deleting Strokes");
			// Strokes are left alone while a stroke is still being drawn.
			if(myInkCollector!=null&&myInkCollector.Ink.Strokes!=null&&myInkCollector.Ink.Strokes.Count>0&&!myInkCollector.CollectingInk)
				myInkCollector.Ink.DeleteStrokes();
			else
				Console.WriteLine("Was unable to Clear screen");
			Console.WriteLine("ClearInk: Strokes Deleted");
			PpandC.Invalidate();//this is trying to flush the screen contents
			PpandC.Update();
		}

		private void mi_VoiceEnable_Click(object sender, System.EventArgs e)
		{
			// The check mark shows the state before this click, so the recognizer is set to its
			// opposite and the mark flipped.
			if(!this.mi_Enabled.Checked)
				objRecoContext.State=SpeechRecoContextState.SRCS_Enabled;
			else
				objRecoContext.State=SpeechRecoContextState.SRCS_Disabled;
			this.mi_Enabled.Checked=!this.mi_Enabled.Checked;
		}

		private void mi_Fonts_Click(object sender, System.EventArgs e)
		{
			// Lists every installed font family in one comma-separated message.
			System.Drawing.Text.InstalledFontCollection iFC=new System.Drawing.Text.InstalledFontCollection();
			FontFamily[] fonts=iFC.Families;
			string somestring="";
			for(int i=0;i<fonts.Length;i++)
			{
				somestring+=fonts[i].Name+", ";
			}
			MessageBox.Show(somestring);
		}

		private void mi_Load_Click(object sender, System.EventArgs e)
		{
			OpenFileDialog oFD=new OpenFileDialog();
			oFD.DefaultExt="iMath";
			oFD.Filter="Math Files (*.iMath) | *.iMath";
			if(oFD.ShowDialog()==DialogResult.OK)
			{
				IFormatter formatter = new BinaryFormatter();
				// The binder restricts which types the file may resolve to; the undo and redo
				// stacks are kept as they are.
				formatter.Binder=new FormulaBinder();
				Stream stream = new FileStream(oFD.FileName, FileMode.Open);
				try
				{
					ArrayList states=(ArrayList)formatter.Deserialize(stream);
					daRoot=(RootRDB)states[0];
					lastCB=(ColorBoxRDB)states[1];
					selectedRDB=(RelDrawingBase)states[2];
				}
				finally
				{
					// The file is closed even if deserialization throws, and the exception then
					// propagates.
					stream.Close();
				}
				PpandC.Refresh();
			}
		}

		private void mi_mathML_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog sFD=new SaveFileDialog();
			sFD.DefaultExt=".html";
			sFD.Filter="HTML Files (*.html) | *.html";
			if(sFD.ShowDialog()==DialogResult.OK)
			{
				// The converted markup is wrapped in an HTML page that declares the m namespace
				// through the MathPlayer object and is then opened in Internet Explorer.
				string holder=daRoot.aRoot.listConvertToMathML();
				StreamWriter outStr=new StreamWriter(sFD.FileName);
				outStr.WriteLine("<HTML XMLNS:m=\"http://www.w3.org/1998/Math/MathML\">");
				outStr.WriteLine("<HEAD><OBJECT ID=MathPlayer CLASSID=\"clsid:32F66A20-7614-11D4-BD11-00104BD3F987\">");
				outStr.WriteLine("</OBJECT><?IMPORT NAMESPACE=\"m\" IMPLEMENTATION=\"#MathPlayer\" ?></HEAD>");
				outStr.WriteLine("<BODY>");
				outStr.WriteLine("<m:math>");
				outStr.WriteLine(holder);
				outStr.WriteLine("</m:math>");
				outStr.WriteLine("</BODY>");
				outStr.WriteLine("</HTML>");
				outStr.Flush();
				outStr.Close();
				System.Diagnostics.Process.Start("iexplore","\"file://"+sFD.FileName+"\"");
			}
		}

		private void mi_Quit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		private void mi_Save_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog sFD=new SaveFileDialog();
			sFD.DefaultExt="iMath";
			sFD.Filter="Math Files (*.iMath)|*.iMath";
			if(sFD.ShowDialog(this)==DialogResult.OK)
			{
				IFormatter formatter = new BinaryFormatter();
				// Writes the same three-element list as the undo snapshots, which is the layout
				// mi_Load_Click expects.
				Stream stream = new FileStream(sFD.FileName, FileMode.Create);
				ArrayList states=new ArrayList();
				states.Add(daRoot);
				states.Add(lastCB);
				states.Add(selectedRDB);
				formatter.Serialize(stream,states);
				stream.Close();
			}
			// Restores the working directory, since the dialog may change it and later relative
			// paths depend on it.
			Directory.SetCurrentDirectory(startingDir);
		}

		private void mi_TextDescription_Click(object sender, System.EventArgs e)
		{
			// Shows the node list's debug text.
			MessageBox.Show(daRoot.aRoot.listDebugStr());
		}

		private void mi_TexPDF_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog sFD=new SaveFileDialog();
			if(sFD.ShowDialog(this)==DialogResult.OK)
			{
				// All output names share the chosen file's directory and base name, e.g.
				// "D:\out\eq.txt" gives eq.tex, eq.pdf, eq.log and eq.aux in D:\out.
				string noExt=Path.Combine(Path.GetDirectoryName(sFD.FileName),Path.GetFileNameWithoutExtension(sFD.FileName));
				string texFile=noExt+".tex";
				string pdfFile=noExt+".pdf";
				string logFile=noExt+".log";
				string auxFile=noExt+".aux";
				string translation=daRoot.aRoot.listConvertToTex();
				StreamWriter outStr=new StreamWriter(texFile);
				outStr.WriteLine("\\documentclass{article}");
				outStr.WriteLine("\\usepackage {amssymb}");
				outStr.WriteLine("\\begin{document}");
				outStr.WriteLine("\\begin{math}");
				outStr.WriteLine(translation);
				outStr.WriteLine("\\end{math}");
				outStr.WriteLine("\\end{document}");
				outStr.Flush();
				outStr.Close();
				try
				{
					// Batch mode keeps pdflatex from waiting for input, and WaitForExit ensures
					// the log and aux files exist before they are deleted.
					System.Diagnostics.ProcessStartInfo pSI=new System.Diagnostics.ProcessStartInfo("pdflatex","-interaction=batchmode \""+texFile+"\"");
					pSI.UseShellExecute=true;
					pSI.WorkingDirectory=Path.GetDirectoryName(texFile);
					System.Diagnostics.Process p=System.Diagnostics.Process.Start(pSI);
					p.WaitForExit();
				}
				catch
				{
					MessageBox.Show("You need to install a latex translator");
				}
				// Each step has its own try, so a failure in one still lets the later steps run.
				try
				{
					File.Delete(logFile);
					File.Delete(auxFile);
				}
				catch
				{
					MessageBox.Show("Error deleting intermediate files");
				}
				try
				{
					System.Diagnostics.Process.Start("xdg-open","\""+pdfFile+"\"");
				}
				catch
				{
					MessageBox.Show("Check the output of pdfLatex, pdf creation failed");
				}
				Directory.SetCurrentDirectory(startingDir);
			}
		}

		private void mi_TexTranslation_Click(object sender, System.EventArgs e)
		{
			string translation=daRoot.aRoot.listConvertToTex();
			MessageBox.Show(translation,"TeX Translation");
			// Writes to the current directory under a fixed name, without the amssymb package used
			// by the PDF export.
			StreamWriter outStr=new StreamWriter("texTranslation.tex");
			outStr.WriteLine("\\documentclass{article}");
			outStr.WriteLine("\\begin{document}");
			outStr.WriteLine("\\begin{math}");
			outStr.WriteLine(translation);
			outStr.WriteLine("\\end{math}");
			outStr.WriteLine("\\end{document}");
			outStr.Flush();
			outStr.Close();
			Directory.SetCurrentDirectory(startingDir);
		}

		private void mi_TrainLaunchTraining_Click(object sender, System.EventArgs e)
		{
			// Opened modally with the shared symbol sets and paths.
			TrainerMainWin tMW=new TrainerMainWin(SD_NumSym,SD_upper,SD_lower,dataPath,iconPath);
			tMW.ShowDialog();
		}

		protected void OnUp(object sender,System.Windows.Forms.MouseEventArgs e)
		{
			// Plain mouse releases on the panel take the same path as ink collector releases.
			clickFunc(e.X,e.Y);
		}

		private void PpandC_Paint(Object sender, System.Windows.Forms.PaintEventArgs e)
		{
			// The scroll width follows the formula width so wide formulas can be scrolled.
			PpandC.AutoScrollMinSize=new Size((int)daRoot.width(),0);
			Graphics g=PpandC.CreateGraphics();
			g.Clear(System.Drawing.Color.LightSteelBlue);
			// AutoScrollPosition is zero or negative, so this translation shifts the drawing left
			// as the panel scrolls.
			g.Transform=new System.Drawing.Drawing2D.Matrix(1,0,0,1,PpandC.AutoScrollPosition.X,PpandC.AutoScrollPosition.Y);
			daRoot.drawAll(g);
			g.Dispose();
		}

		private void Reco_Event(int StreamNum, object StreamPos, SpeechLib.SpeechRecognitionType RecType,
			ISpeechRecoResult res)
		{
			// Takes the whole phrase, converts spoken number words to numerals, and feeds it
			// through the same path as typed text.
			string text=res.PhraseInfo.GetText(0,-1,true);
			text=RelDrawingBase.convertTextToNumbers(text);
			textToScreen(text);
		}

		/// <summary>
		/// Recognition trigger: the count resets while ink is being drawn or none exists and grows
		/// by one per idle tick while strokes remain, firing once it reaches MaxTOs.
		/// </summary>
		private void T_TickEventHandler(object sender,EventArgs e)
		{
			// Keeps the alternates window minimized or restored along with the main form.
			if(aAW!=null)
				aAW.WindowState=this.WindowState;
			if(myInkCollector.CollectingInk)
			{
				int_count=0;
				Console.WriteLine("Still Collecting Ink, IC="+int_count);
			}
			else if(int_count>=MaxTOs&&myInkCollector.Enabled&&myInkCollector.Ink.Strokes.Count>=1&&wasDown==false)
			{
				Console.WriteLine("Tick Event Handler is Recognizing, ic = "+int_count);
				string[] text=CITHandwriting.RecognizeFromInk(myInkCollector.Ink.Strokes,
					PpandC.CreateGraphics(),myInkCollector);
				mi_ClearInk_Click(sender,e);
				int_count=0;
				// The best candidate is inserted and the full list is offered as alternatives.
				textToScreen(text[0]);
				aAW.changeAlts(text);
			}
			else
			{
				if(myInkCollector.Ink.Strokes.Count!=0)
					int_count++;
				else
					int_count=0;
			}
		}

		private void mi_contents_Click(object sender, System.EventArgs e)
		{
			// The help file is opened by a name relative to the current directory.
			System.Windows.Forms.Help.ShowHelp(this, "Math Speak And Write Help.chm");
		}
	}
}
