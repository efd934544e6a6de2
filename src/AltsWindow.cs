/*
 * Shows handwriting alternatives in a small tool window. changeAlts maps each symbol code to a
 * long name through the first SymbolData that knows it and lists the matches, keeping Names in the
 * same order as the list box rows. Choosing a row, by button or DoAltN, maps the name back to a
 * code and passes both to the callback given at construction.
 */
namespace MathSpeakWrite {
	using System;
	using System.Drawing;
	using System.Collections;
	using System.ComponentModel;
	using System.Windows.Forms;

	public delegate void AltDel(string name, string code);

	/// <summary>
	/// Summary description for AltsWindow.
	/// </summary>
	public class AltsWindow : System.Windows.Forms.Form {
		private System.Windows.Forms.ListBox AltsBox;
		private System.Windows.Forms.Button button1;
		private MathSpeakWrite.SymbolData[]symData;
		private System.Collections.ArrayList Names;
		private AltDel callback;
        /// <summary>
        /// Required designer variable.
        /// </summary>
		private System.ComponentModel.Container components = null;
		
		public AltsWindow(SymbolData []allSyms, AltDel aDel) {
			InitializeComponent();
			Names= new ArrayList();
			symData= allSyms;
			callback= aDel;
		}
		
		
		public void changeAlts(string[] arr)
		{
			AltsBox.Items.Clear();
			Names.Clear();
			for(int i=0; i<arr.Length;i++)
			{
				string longname=null;
				// The first SymbolData returning a name wins; codes none recognize are left out.
				foreach(SymbolData sd in symData) {
					longname= sd.NameCorrespondingToCode(arr[i]);
					if(longname!=null)
						break;
				}
				if(longname!=null)
				{
					Names.Add(longname);
					// The prefix is the index in arr, so with codes a, x, b and x unknown the rows
					// read 0: and 2:.
					AltsBox.Items.Add(i+":\t"+longname);
				}
			}
			this.Refresh();
		}

		public void clearAlts()
		{
			AltsBox.Items.Clear();
		}
		

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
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
			this.AltsBox = new System.Windows.Forms.ListBox();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// AltsBox
			// 
			this.AltsBox.Location = new System.Drawing.Point(8, 8);
			this.AltsBox.Name = "AltsBox";
			this.AltsBox.Size = new System.Drawing.Size(216, 173);
			this.AltsBox.TabIndex = 0;
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(8, 192);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(216, 24);
			this.button1.TabIndex = 1;
			this.button1.Text = "Replace Last Char With Selected";
			this.button1.Click += new System.EventHandler(this.B_ReplaceWith_Click);
			// 
			// AltsWindow
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(232, 222);
			this.ControlBox = false;
			this.Controls.Add(this.button1);
			this.Controls.Add(this.AltsBox);
			this.Name = "AltsWindow";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Handwriting Alternatives";
			this.ResumeLayout(false);

		}
		#endregion

		private void B_ReplaceWith_Click(object sender, System.EventArgs e){
			int select = AltsBox.SelectedIndex;
			if(select==-1){
				return;
			}
			DoAltN(select);
		}

		/// <summary>
		/// n indexes Names, whose order matches the rows; it must be below Names.Count.
		/// </summary>
		public void DoAltN(int n){
			string sel= (string)Names[n];
			string code=null;
			foreach(SymbolData sd in symData) {
				code= sd.CodeCorrespondingToName(sel);
				if(code!=null)
					break;
			}
			if(code!=null)
				callback(sel, code);
		}
	}
}
