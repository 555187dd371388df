using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace Nooj
{
	/// <summary>
	/// FormMain: the main (MDI) window of the program; its Main starts the program.
	/// </summary>
	public class FormMain : Form
	{
		public Preferences		preferences;
		public string			applicationDir;
		public string			docDir;
		public string			projectDir;
		public bool				projectMode;
		public bool				DemoVersion = true;
		public BackgroundWorker	backgroundWorker;
		public bool				backgroundWorking;
		public OpenFileDialog	openDicDialog;

		private MainMenu		mainMenu;
		private MenuItem		FileMenu;
		private MenuItem		miFileExit;
		public MenuItem			GrammarMenu;
		public MenuItem			miGrammarShowStructure;
		public MenuItem			miGrammarShowContract;
		public MenuItem			miGrammarDebug;
		public MenuItem			ConcordanceMenu;
		public MenuItem			miConcordanceAnnotate;
		public MenuItem			miConcordanceSyntacticTree;

		//------------------------------------------------------------------
		// FormMain.Main
		//------------------------------------------------------------------
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles ();
			Application.Run (new FormMain ());
		}

		//------------------------------------------------------------------
		// FormMain.FormMain
		//------------------------------------------------------------------
		public FormMain()
		{
			InitializeComponent ();
			applicationDir	= AppDomain.CurrentDomain.BaseDirectory;
			docDir			= Path.Combine (applicationDir, "docdir");
			projectDir		= null;
			projectMode		= false;
			preferences		= Preferences.Load (Path.Combine (docDir, "Preferences.noj"));
			if (preferences == null)
				preferences = new Preferences ();
		}

		#region InitializeComponent
		//------------------------------------------------------------------
		// FormMain.InitializeComponent
		//------------------------------------------------------------------
		private void InitializeComponent()
		{
			this.mainMenu = new MainMenu ();
			this.FileMenu = new MenuItem ("&File");
			this.miFileExit = new MenuItem ("E&xit");
			this.GrammarMenu = new MenuItem ("&Grammar");
			this.miGrammarShowStructure = new MenuItem ("Show Structure");
			this.miGrammarShowContract = new MenuItem ("Show Contract");
			this.miGrammarDebug = new MenuItem ("Debug");
			this.ConcordanceMenu = new MenuItem ("&Concordance");
			this.miConcordanceAnnotate = new MenuItem ("Annotate Text");
			this.miConcordanceSyntacticTree = new MenuItem ("Show Syntactic Tree");
			this.backgroundWorker = new BackgroundWorker ();
			this.openDicDialog = new OpenFileDialog ();
			//
			// menus
			//
			this.miFileExit.Click += new EventHandler (this.miFileExit_Click);
			this.FileMenu.MenuItems.Add (this.miFileExit);
			this.GrammarMenu.MenuItems.AddRange (new MenuItem[] {
				this.miGrammarShowStructure, this.miGrammarShowContract, this.miGrammarDebug });
			this.GrammarMenu.Visible = false;
			this.ConcordanceMenu.MenuItems.AddRange (new MenuItem[] {
				this.miConcordanceAnnotate, this.miConcordanceSyntacticTree });
			this.ConcordanceMenu.Visible = false;
			this.mainMenu.MenuItems.AddRange (new MenuItem[] { this.FileMenu, this.GrammarMenu, this.ConcordanceMenu });
			//
			// backgroundWorker
			//
			this.backgroundWorker.WorkerReportsProgress = true;
			this.backgroundWorker.WorkerSupportsCancellation = true;
			//
			// openDicDialog
			//
			this.openDicDialog.Filter = "Dictionary (*.dic)|*.dic";
			this.openDicDialog.Title = "Open a dictionary";
			//
			// FormMain
			//
			this.ClientSize = new System.Drawing.Size (900, 640);
			this.IsMdiContainer = true;
			this.Menu = this.mainMenu;
			this.Name = "FormMain";
			this.Text = "Linguistic Workbench";
		}
		#endregion

		//------------------------------------------------------------------
		// FormMain.miFileExit_Click
		//------------------------------------------------------------------
		private void miFileExit_Click(object sender, EventArgs e)
		{
			Close ();
		}
	}
}
