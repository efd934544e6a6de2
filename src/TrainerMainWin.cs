using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Ink;

namespace MathSpeakWrite
{
	/// <summary>
	/// Records handwriting samples, one symbol at a time. The Symbol Chooser picks the symbol;
	/// each sample written on the ink panel is added to the recognizer's training, and saving
	/// writes them as that symbol's training file and reloads the recognizer.
	/// </summary>
	public class TrainerMainWin : System.Windows.Forms.Form
	{
		private string dataPath;
		private string symName,symCode;
		private int numSamples=0;
		private SymChooser chooser;
		private InkCollector ic;
		private System.Windows.Forms.Label l_Prompt;
		private System.Windows.Forms.Panel inkPanel;
		private System.Windows.Forms.Button b_AddSample;
		private System.Windows.Forms.Button b_Save;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public TrainerMainWin(SymbolData nums, SymbolData upper, SymbolData lower, string dataPath, string iconPath)
		{
			InitializeComponent();
			this.dataPath=dataPath;
			Icon=new Icon(iconPath);
			chooser=new SymChooser(nums,lower,upper,new NameChecker(dataPath),this);
			chooser.VisibleChanged+=new EventHandler(this.chooser_VisibleChanged);
		}

		/// <summary>
		/// Called by the chooser's Stop Training: the samples not saved are dropped.
		/// </summary>
		public void CloseWithoutSaving()
		{
			CITHandwriting.ClearTraining();
			Close();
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.l_Prompt = new System.Windows.Forms.Label();
			this.inkPanel = new System.Windows.Forms.Panel();
			this.b_AddSample = new System.Windows.Forms.Button();
			this.b_Save = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// l_Prompt
			// 
			this.l_Prompt.Location = new System.Drawing.Point(8, 8);
			this.l_Prompt.Name = "l_Prompt";
			this.l_Prompt.Size = new System.Drawing.Size(284, 32);
			this.l_Prompt.TabIndex = 0;
			this.l_Prompt.Text = "Please choose a symbol in the Symbol Chooser";
			// 
			// inkPanel
			// 
			this.inkPanel.BackColor = System.Drawing.Color.White;
			this.inkPanel.Location = new System.Drawing.Point(8, 44);
			this.inkPanel.Name = "inkPanel";
			this.inkPanel.Size = new System.Drawing.Size(284, 230);
			this.inkPanel.TabIndex = 1;
			// 
			// b_AddSample
			// 
			this.b_AddSample.Enabled = false;
			this.b_AddSample.Location = new System.Drawing.Point(8, 282);
			this.b_AddSample.Name = "b_AddSample";
			this.b_AddSample.Size = new System.Drawing.Size(136, 24);
			this.b_AddSample.TabIndex = 2;
			this.b_AddSample.Text = "Add Sample";
			this.b_AddSample.Click += new System.EventHandler(this.b_AddSample_Click);
			// 
			// b_Save
			// 
			this.b_Save.Enabled = false;
			this.b_Save.Location = new System.Drawing.Point(156, 282);
			this.b_Save.Name = "b_Save";
			this.b_Save.Size = new System.Drawing.Size(136, 24);
			this.b_Save.TabIndex = 3;
			this.b_Save.Text = "Save Samples";
			this.b_Save.Click += new System.EventHandler(this.b_Save_Click);
			// 
			// TrainerMainWin
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(300, 314);
			this.Controls.Add(this.b_Save);
			this.Controls.Add(this.b_AddSample);
			this.Controls.Add(this.inkPanel);
			this.Controls.Add(this.l_Prompt);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TrainerMainWin";
			this.Text = "Handwriting Trainer";
			this.Load += new System.EventHandler(this.TrainerMainWin_Load);
			this.Closed += new System.EventHandler(this.TrainerMainWin_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		private void TrainerMainWin_Load(object sender, System.EventArgs e)
		{
			ic=new InkCollector(inkPanel.Handle);
			ic.Enabled=true;
			// Shown from within this dialog's own loop, which would otherwise disable it.
			BeginInvoke(new MethodInvoker(this.showChooser));
		}

		private void showChooser()
		{
			chooser.Show(this);
			chooser.SetDesktopLocation(Location.X+Size.Width,Location.Y);
		}

		/// <summary>
		/// The chooser hides itself with selName and selCode set once a symbol is picked.
		/// </summary>
		private void chooser_VisibleChanged(object sender, System.EventArgs e)
		{
			if(chooser.Visible||chooser.selCode==null)
				return;
			symName=chooser.selName;
			symCode=chooser.selCode;
			CITHandwriting.ClearTraining();
			numSamples=0;
			showPrompt();
			b_AddSample.Enabled=b_Save.Enabled=true;
		}

		private void showPrompt()
		{
			l_Prompt.Text="Write \""+symName+"\" in the box, then Add Sample ("+numSamples+" added)";
		}

		private void b_AddSample_Click(object sender, System.EventArgs e)
		{
			if(!CITHandwriting.addToTrainingFromStrokes(ic.Ink.Strokes,inkPanel.CreateGraphics(),ic))
			{
				MessageBox.Show("Please write the symbol in the box first");
				return;
			}
			numSamples++;
			ic.Ink.DeleteStrokes();
			inkPanel.Invalidate();
			showPrompt();
		}

		private void b_Save_Click(object sender, System.EventArgs e)
		{
			if(numSamples==0)
			{
				MessageBox.Show("Please add a sample first");
				return;
			}
			if(CITHandwriting.WriteTraining((symCode+"\0").ToCharArray(),(dataPath+"\0").ToCharArray())!=0)
				MessageBox.Show("Unable to save the samples");
			CITHandwriting.ClearTraining();
			CITHandwriting.setupRecognition(dataPath);
			numSamples=0;
			b_AddSample.Enabled=b_Save.Enabled=false;
			l_Prompt.Text="Please choose a symbol in the Symbol Chooser";
			chooser.setupLB();
			chooser.Show();
		}

		private void TrainerMainWin_Closed(object sender, System.EventArgs e)
		{
			CITHandwriting.ClearTraining();
			// The recognizer forgets what the chooser's Delete Selected removed.
			CITHandwriting.setupRecognition(dataPath);
			chooser.Dispose();
		}
	}
}
