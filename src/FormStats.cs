/*
 * Computes four statistics over the rows of a concordance window and shows each one either as a
 * chart drawn on a panel or as a table in a ListView; each can also be written out as a text
 * report. When a corpus form is given, counts are split by corpus text. Otherwise the single text
 * is cut into 20 equal parts by match position. Checking a radio button calls LaunchAnalysis,
 * which computes the chosen statistic once, caches it in fields where null means not yet computed,
 * and then shows the matching control; panel3's Paint handler draws from those caches. The
 * similarity table is built from the TF-IDF weights and computes them first if they are missing.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

namespace Nooj
{
	/// <summary>
	/// Summary description for FormStats.
	/// </summary>
	public class FormStats : System.Windows.Forms.Form
	{
        /// <summary>
        /// formMain supplies the MDI parent and the preferences font. formText is read only when
        /// formCorpus is null, and a non-null formCorpus switches every computation to per-text
        /// corpus mode. formConcordance provides the rows that all statistics count.
        /// </summary>
        FormMain formMain;
		FormText formText;
		FormCorpus formCorpus;
		FormConcordance formConcordance;

		/// Frequency Analysis

	
		Pen pen;
        /// <summary>
        /// Drawing tools shared by the paint methods. They are created in the constructor and
        /// released in Dispose, so any new tool needs both places updated.
        /// </summary>
        Pen pen2;
        Pen penr;
        Pen pen2r;
        Pen dashpen;
        Font font;
        Brush brush;
        Brush brush2;

		/// <summary>
		/// Flat list of pairs, a term string followed by its int count, in descending count order;
		/// the pair for rank r sits at indices 2r and 2r+1. It stays null until ComputeFrequency
		/// runs, and callers use null as the not-computed marker.
		/// </summary>
		ArrayList freq_sortedterms;
        /// <summary>
        /// Number of distinct terms found in the concordance's third column.
        /// </summary>
        int freq_numberofterms;
        /// <summary>
        /// Largest count of any term. It is kept at least 1, so chart scaling never divides by
        /// zero.
        /// </summary>
        int freq_maxfrequency;

        /// <summary>
        /// Standard Score
        /// </summary>

        ArrayList allss;		// list of frequency vectors for each term

        /// <summary>
        /// /// TF-IDF
        /// </summary>

		string[] filenames;					// name of each file that contains  match
        int[] sizeofeachtext;					// list of sizes of each text that contains a match
        /// <summary>
        /// Each distinct row ForeColor counts as one term in the standard score, and this field
        /// holds how many there are.
        /// </summary>
        int nbofcolors;						// how many different colors are there?
        /// <summary>
        /// Indexed [colour][part]. Colour indices follow the order in which colours first appear in
        /// the concordance.
        /// </summary>
        UInt32[][] freqineachtext = null;			// [i][k] = frequency of term of color i in the file #k
        UInt32[] freqincorpus = null;				// [i] = frequency of term of color i in the corpus
        /// <summary>
        /// This size is also reset and refilled by CreateFrequencyReport and ComputeTfidf. In text
        /// mode it is the text buffer length.
        /// </summary>
        int sizeofcorpus = 0;				// size of corpus

        /// <summary>
        /// One Hashtable per text or part. Each starts with int counts per term, is then replaced
        /// by a table of double TF values, and finally by TF-IDF weights. A null value makes
        /// LaunchAnalysis and ComputeDistances compute it.
        /// </summary>
        ArrayList tfidf_freqineachtext = null;    // [n] = Hashtable; cntains frequency of each relevant term
        /// <summary>
        /// Size in characters of each text or part; this is the divisor of TF.
        /// </summary>
        int[] tfidf_sizeofeachtext = null;    // [n] = size of the file #n
        /// <summary>
        /// Part names used as column titles and report labels. In corpus mode these are file names
        /// without their extension.
        /// </summary>
        string[] tfidf_filenames = null;    // [n] = name of the file #n

        /// <summary>
        /// Maps each term to the number of texts or parts whose table contains it, that is, its
        /// document frequency. Entries are added with 0 while counting and incremented afterwards.
        /// </summary>
        Hashtable tfidf_allterms = null;
        /// <summary>
        /// Distances
        /// </summary>

        Hashtable distances = null;

        /// UI

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.SaveFileDialog saveFileDialogReport;
		private System.Windows.Forms.Button bExport;
		private System.Windows.Forms.RadioButton rbTfidf;
		private System.Windows.Forms.RadioButton rbStandardScore;
		private System.Windows.Forms.RadioButton rbFrequency;
        /// <summary>
        /// lvTfidf, lvDist and panel3 all sit in panel2. LaunchAnalysis docks the one it needs to
        /// fill panel2 and hides the other two.
        /// </summary>
        private ListView lvTfidf;
        private RadioButton rbDistance;
        private ListView lvDist;

		/// <summary>
		/// Stores the sibling forms and makes this form an MDI child of the main window. The cache
		/// fields are all left null, so the first LaunchAnalysis for each statistic computes it.
		/// </summary>
		public FormStats(FormMain fm, FormText aformText,FormCorpus aformCorpus,FormConcordance aformConcordance)
		{
			//
			// Required for Windows Form Designer support
			//
			this.InitializeComponent();
			
			formMain = fm;
			this.MdiParent = fm;
			formText = aformText;
			formCorpus = aformCorpus;
			formConcordance = aformConcordance;
			// Both modes get the same window title.
			if (formCorpus!=null) 
			{
				this.Text = "Statistical Analysis";
			}
			else
			{
				this.Text = "Statistical Analysis";
			}

			// The preferences font is cloned, so Dispose can dispose this form's copy without
			// touching the shared font.
			font = (Font)(formMain.preferences.TFont.Clone());
			pen = new Pen(Color.Black, 1.0f);
			pen2 = new Pen(Color.Black, 2.0f);
			penr = new Pen(Color.Red, 1.0f);
			pen2r = new Pen(Color.Red, 2.0f);
			dashpen = new Pen(Color.Black, 1.0f);
			// Custom dash pattern for reference lines: 8 units drawn, 8 skipped, 2 drawn, 8
			// skipped, measured in pen widths.
			dashpen.DashStyle = System.Drawing.Drawing2D.DashStyle.Custom;
			dashpen.DashPattern = new float[]{8, 8, 2, 8};
			brush = new SolidBrush(Color.Black);
			brush2 = new SolidBrush(Color.Red);

            // Null caches mean nothing has been computed yet; LaunchAnalysis tests each one before
            // it draws or fills a list.
            freq_sortedterms = null;
			allss=null;
			tfidf_freqineachtext = null;
            tfidf_sizeofeachtext = null;
            tfidf_allterms = null;
            distances = null;
		}
		
		/// <summary>
		/// Pads with spaces or truncates to exactly len characters, for example ("abc", 5) gives
		/// "abc  " and ("abcdef", 3) gives "abc". Null or empty input is returned unchanged, not
		/// padded.
		/// </summary>
		private string LenFormat(string txt,int len)
		{
			if (txt==null || txt=="") return txt;
			if (txt.Length==len) return txt;
			if (txt.Length>len) return txt.Substring(0,len);
			return txt+new String(' ',len-txt.Length);
		}

        /// <summary>
        /// Only the frequency and standard-score views draw on panel3; the other two views hide the
        /// panel and use list views instead.
        /// </summary>
        private void panel3_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            if (rbStandardScore.Checked)
            {
                PaintStandardScore(g);
                return;
            }
            if (rbFrequency.Checked)
            {
                PaintFrequency(g);
                return;
            }
        }
        // ----------------------------------------
        /// <summary>
        /// computes frequency in the concordance
        /// </summary>
        private void ComputeFrequency()
        {
            // Starting at 1 keeps the maximum non-zero for an empty concordance and already covers
            // terms seen only once.
            freq_maxfrequency = 1;
            // Keys are term texts from the third column, and values are int counts.
            Hashtable terms = new Hashtable();
            foreach (ListViewItem i in formConcordance.lvConcordance.Items)
            {
                string s;
                // Both modes read the term from the same column.
                if (formCorpus != null)
                    s = i.SubItems[2].Text;
                else s = i.SubItems[2].Text;
                // An existing term's count goes up by one; otherwise the term is added with 1.
                if (terms.ContainsKey(s))
                {
                    int n = (int)terms[s];
                    terms[s] = n + 1;
                    // The maximum is only updated on increments, because a first occurrence (1)
                    // can never exceed the starting value.
                    if (n + 1 > freq_maxfrequency) freq_maxfrequency = n + 1;
                }
                else terms.Add(s, 1);
            }
            // The count is taken before sorting, and PaintFrequency limits its columns with it.
            freq_numberofterms = terms.Count;
            // creates /terms, frequency/ pairs, sorts them by descending
            // frequency
            freq_sortedterms = new ArrayList();
            // Insertion sort into the flat pair list. The scan stops at the first pair whose count
            // is lower than the new one and inserts before it. For example, inserting c with 3
            // into [a,5,b,2] stops at index 2 and gives [a,5,c,3,b,2]. Equal counts go after
            // existing ones, so ties keep the Hashtable's enumeration order.
            foreach (string s in terms.Keys)
            {
                int n = (int)terms[s];
                int ii, jj;
                for (ii = 0; ii < freq_sortedterms.Count; ii += 2)
                {
                    string ss = (string)freq_sortedterms[ii];
                    int nn = (int)freq_sortedterms[ii + 1];
                    if (nn < n) break;
                }
                // When no lower count was found, the pair belongs at the end.
                if (ii < freq_sortedterms.Count)
                {
                    freq_sortedterms.Insert(ii, s);
                    freq_sortedterms.Insert(ii + 1, n);
                }
                else
                {
                    freq_sortedterms.Add(s);
                    freq_sortedterms.Add(n);
                }
            }
        }
        // ----------------------------------------
        private void PaintFrequency(Graphics g)
        {
            // Anti-aliasing smooths the rotated labels and the slanted arrowheads.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // main axes
            g.DrawLine(pen, 50, 550, 795, 550);
            // These two short strokes form the arrowhead of the horizontal rank axis.
            g.DrawLine(pen, 795, 550, 785, 547);
            g.DrawLine(pen, 795, 550, 785, 553);
            g.DrawString("Rank", font, brush, (float)755, 555);
            // At most 30 ranks are drawn; the report still lists every term.
            int N = freq_numberofterms;
            if (N > 30) N = 30;
            // Up to 30 ranks are spread over 700 pixels; with 10 terms, each column is 70 pixels
            // wide. An empty concordance has no column to size.
            int dx = N == 0 ? 700 : 700 / N;

            // Vertical frequency axis from y 550 up to 5, with an arrowhead at the top.
            g.DrawLine(pen, 50, 5, 50, 550);
            g.DrawLine(pen, 50, 5, 47, 15);
            g.DrawLine(pen, 50, 5, 53, 15);
            g.DrawString("Frequency", font, brush, (float)55, (float)15);

            // The tick step is the power of ten matching the magnitude of the maximum, for example
            // 1 below 10, 10 for 10 to 99, and 100 for 100 to 999.
            int basefrequency;
            if (freq_maxfrequency < 10) basefrequency = 1;
            else if (freq_maxfrequency < 100) basefrequency = 10;
            else if (freq_maxfrequency < 1000) basefrequency = 100;
            else if (freq_maxfrequency < 10000) basefrequency = 1000;
            else if (freq_maxfrequency < 100000) basefrequency = 10000;
            else if (freq_maxfrequency < 1000000) basefrequency = 100000;
            else basefrequency = 1000000;
            // Ticks are placed at multiples of the step below the maximum, with a minor tick
            // halfway between them. For a maximum of 250 (step 100), labelled ticks fall at y 350
            // and 150 and half ticks at 450 and 250; 300 is not drawn because it is not below 250.
            for (int i = 1; basefrequency * i < freq_maxfrequency; ++i)
            {
                int y = 550 - (int)(basefrequency * i * 500.0 / freq_maxfrequency);
                g.DrawLine(pen, 47, y, 53, y);
                g.DrawString("" + basefrequency * i, font, brush, (float)20, y);
                y = 550 - (int)(500.0 * basefrequency * (i - 0.5) / freq_maxfrequency);
                g.DrawLine(pen, 47, y, 53, y);
            }
            // The maximum itself always maps to y 50, which gets its own label and a dashed guide
            // line.
            g.DrawString("" + freq_maxfrequency, font, brush, (float)20, 50);
            g.DrawLine(dashpen, 50, 50, 795, 50);

            // n walks the pair list two at a time, so n/2 is the zero-based rank; drawing stops
            // after N ranks.
            for (int n = 0; n < freq_sortedterms.Count && n / 2 < N; n += 2)
            {
                string s = (string)freq_sortedterms[n];
                int frequency = (int)freq_sortedterms[n + 1];
                // Rank r is drawn at x = 50 + (r+1)*dx, so the first bar sits one column right of
                // the axis.
                int x = 50 + (n / 2) * dx + dx;
                // Counts are scaled so the maximum spans 500 pixels above the baseline at 550.
                int y = 550 - (int)(frequency * 500.0 / freq_maxfrequency);
                // The origin is moved to the bar's foot and rotated by -90 degrees so the term
                // reads upward. The rotation and translation are then undone in reverse order, so
                // later drawing uses plain panel coordinates.
                g.TranslateTransform(50 + dx * (n / 2 + 1), 545);
                g.RotateTransform(-90);
                g.DrawString(s, font, brush, 0, 0);
                g.RotateTransform(90);
                g.TranslateTransform(-50 - dx * (n / 2 + 1), -545);
                // The bar is a thick red line with a short horizontal cap at its top.
                g.DrawLine(pen2r, x, y, x, 550);
                g.DrawLine(pen2r, x - 5, y, x + 5, y);
                int nn = n / 2 + 1;
                string ss = nn.ToString();
                // Only ranks 1, 5 and 10 get a number under the axis.
                if (nn == 1 || nn == 5 || nn == 10) g.DrawString(ss, font, brush, (float)x, (float)555);
            }
        }
        // ----------------------------------------
        public void CreateFrequencyReport()
        {
            // Nothing is written until ComputeFrequency has run.
            if (freq_sortedterms == null) return;
            // A cancelled dialog returns without any side effect.
            if (this.saveFileDialogReport.ShowDialog() != DialogResult.OK) return;

            StreamWriter fout = null;
            // A failure to open the file is shown with its message, and the report is abandoned
            // before any header is written.
            try
            {
                fout = new StreamWriter(saveFileDialogReport.FileName, false);
            }
            catch (Exception e)
            {
                MessageBox.Show("Cannot create statistical report file " + saveFileDialogReport.FileName + "\r" + e.Message, "NooJ: cannot save statistical report");
                return;
            }
            if (fout == null)
            {
                MessageBox.Show("Cannot create statistical report file " + saveFileDialogReport.FileName, "NooJ: cannot save statistical report");
                return;
            }

            // header
            if (formCorpus != null)
            {
                fout.WriteLine("Corpus " + formCorpus.FullName);
                fout.WriteLine();

                fout.WriteLine("Corpus contains " + formCorpus.lvTexts.Items.Count + " texts.");
                fout.WriteLine("");
                string dir = formCorpus.FullName + "_dir";
                // The shared sizeofcorpus field is recomputed here by summing the buffer length of
                // each text that loads.
                sizeofcorpus = 0;
                foreach (string s in formCorpus.Corpus.ListOfFileTexts)
                {
                    string filename = Path.Combine(dir, s);
                    Ntext mt = Ntext.LoadJustBufferForCorpus(filename,formCorpus.Corpus.Lan);
                    // A text that fails to load is reported in a message box and left out of the
                    // character total; the loop then carries on.
                    if (mt == null) MessageBox.Show("Corpus is corrupted: cannot read text " + filename, "NooJ: Problem");
                    else
                    {
                        sizeofcorpus += mt.buffer.Length;
                    }
                }
                fout.WriteLine("Corpus contains " + sizeofcorpus + " characters.");
                fout.WriteLine("");

                fout.WriteLine("Concordance has "  + formConcordance.lvConcordance.Items.Count + " matches.");
                fout.WriteLine("");
            }
            else
            {
                fout.WriteLine("Text " + formText.FullName);
                fout.WriteLine();

                fout.WriteLine("Text contains " + formText.MyText.buffer.Length + " characters.");
                fout.WriteLine("");

                fout.WriteLine("Concordance has " + formConcordance.lvConcordance.Items.Count + " matches.");
                fout.WriteLine("");
            }

            // content
            fout.WriteLine("Rank\tTerm\tFrequency");
            for (int n = 0; n < freq_sortedterms.Count; n += 2)
            {
                string s = (string)freq_sortedterms[n];
                int frequency = (int)freq_sortedterms[n + 1];
                fout.WriteLine((n / 2 + 1) + "\t" + s + "\t" + frequency);
            }

            fout.WriteLine("");
            // Closing the writer flushes the report before the success message appears.
            fout.Close();
            MessageBox.Show("Success: Terms Frequency report saved in file " + this.saveFileDialogReport.FileName, "NooJ: frequency report successfully created");
        }
        #region Standard Score
        // ----------------------------------------
        private void ComputeStandardScore()
        {
            // All shared arrays are reset, because both branches refill them from scratch.
            nbofcolors = 0;
            freqineachtext = null;
            freqincorpus = null;
            sizeofcorpus = 0;

            // colorlist maps each colour to its index in first-seen order. listofcolors keeps the
            // same order, so each score vector can carry its colour.
            Hashtable colorlist = new Hashtable();
            ArrayList listofcolors = new ArrayList();

            if (formCorpus != null)
            {
                // Arrays are sized by the corpus text count. Slots for texts that fail to load
                // stay 0 or null at the end.
                this.sizeofeachtext = new int[formCorpus.lvTexts.Items.Count];
                this.filenames = new string[formCorpus.lvTexts.Items.Count];

                // computes sizeofeachtext
                string dir = formCorpus.FullName + "_dir";
                int i = 0;
                // i advances only for texts that load, so the text names stay packed at the front
                // of filenames.
                foreach (string s in formCorpus.Corpus.ListOfFileTexts)
                {
                    string filename = Path.Combine(dir, s);
                    Ntext mt = Ntext.LoadJustBufferForCorpus(filename,formCorpus.Corpus.Lan);
                    if (mt == null) MessageBox.Show("Corpus is corrupted: cannot read text " + filename, "NooJ: Problem");
                    else
                    {
                        sizeofeachtext[i] = mt.buffer.Length;
                        sizeofcorpus += mt.buffer.Length;
                        filenames[i] = Path.GetFileNameWithoutExtension(s);
                        ++i;
                    }
                }

                // computes colors
                foreach (ListViewItem row in formConcordance.lvConcordance.Items)
                {
                    Color color = row.ForeColor;
                    if (!colorlist.ContainsKey(color))
                    {
                        colorlist.Add(color, nbofcolors);
                        listofcolors.Add(color);
                        ++nbofcolors;
                    }
                }
                // One row of per-part counts per colour, all starting at zero.
                freqineachtext = new UInt32[nbofcolors][];
                freqincorpus = new UInt32[nbofcolors];
                for (int k = 0; k < nbofcolors; ++k) freqineachtext[k] = new UInt32[formCorpus.lvTexts.Items.Count];

                // computes frequencies
                foreach (ListViewItem row in formConcordance.lvConcordance.Items)
                {
                    // A row's file is found by comparing its first column, without extension,
                    // against the loaded names. Rows whose file is not found add nothing.
                    string s = Path.GetFileNameWithoutExtension(row.SubItems[0].Text);
                    i = -1;
                    for (int k = 0; k < filenames.Length; ++k)
                        if (s == filenames[k]) { i = k; break; }
                    if (i != -1)
                    {
                        // The count goes up both for the matching text and for the colour's corpus
                        // total.
                        int n = (int)colorlist[row.ForeColor];
                        freqineachtext[n][i]++;
                        freqincorpus[n]++;
                    }
                }
            }
            else
            {
                // computes sizeofeachtext
                this.sizeofeachtext = new int[20];
                this.filenames = new string[20];

                this.sizeofeachtext = new int[20];
                this.filenames = new string[20];
                int total = formText.MyText.buffer.Length;
                sizeofcorpus = total;
                // Each part is labelled "Part #1" to "Part #20".
                for (int i = 0; i < 20; ++i)
                {
                    sizeofeachtext[i] += total / 20;
                    filenames[i] = ("Part #" + (i + 1));
                }

                // computes colors
                foreach (ListViewItem row in formConcordance.lvConcordance.Items)
                {
                    Color color = row.ForeColor;
                    if (!colorlist.ContainsKey(color))
                    {
                        colorlist.Add(color, nbofcolors);
                        listofcolors.Add(color);
                        ++nbofcolors;
                    }
                }
                freqineachtext = new UInt32[nbofcolors][];
                freqincorpus = new UInt32[nbofcolors];
                for (int k = 0; k < nbofcolors; ++k) freqineachtext[k] = new UInt32[20];

                // computes frequencies
                foreach (ListViewItem row in formConcordance.lvConcordance.Items)
                {
                    // Rows without a Tag carry no position and are skipped.
                    if (row.Tag == null) continue;
                    // Part index = position * 20 / total, truncated. With total 1000 and position
                    // 537, the result is 10.74, which is truncated to part 10.
                    int n = (int)(((int)(((ArrayList)row.Tag)[2])) * 20.0 / total);
                    int k = (int)colorlist[row.ForeColor];
                    freqineachtext[k][n]++;
                    freqincorpus[k]++;
                }
            }

            // N is the number of parts, the divisor in the mean of squared deviations.
            int N = filenames.Length;
            // ECART holds each colour's standard deviation of observed minus expected counts over
            // the parts. NECART holds the same value with every difference first divided by the
            // colour's total count.
            double[] ECART = new double[freqineachtext.Length];
            double[] NECART = new double[freqineachtext.Length];
            for (int i = 0; i < freqineachtext.Length; ++i)
            {
                UInt32 normalizationfactor = 0;
                double sum = 0;
                for (int j = 0; j < filenames.Length; ++j)
                {
                    UInt32 NOBS = freqineachtext[i][j];
                    normalizationfactor += NOBS;
                    // Expected count = colour total multiplied by this part's share of the corpus
                    // size. For example, 40 matches and a 250-character part in a 1000-character
                    // corpus give 10.
                    double NGOAL = (1.0 * freqincorpus[i] * sizeofeachtext[j] / sizeofcorpus);
                    // Dividing each squared deviation by N and summing gives their mean; its
                    // square root is the standard deviation.
                    sum += ((NOBS - NGOAL) * (NOBS - NGOAL)) / N;
                }
                ECART[i] = Math.Sqrt(sum);
                double sum2 = 0;
                for (int j = 0; j < filenames.Length; ++j)
                {
                    UInt32 NOBS = freqineachtext[i][j];
                    double NGOAL = (1.0 * freqincorpus[i] * sizeofeachtext[j] / sizeofcorpus);
                    // normalizationfactor now holds the colour's total over the parts, so this
                    // deviation equals ECART divided by that total. For example, an SD of 3 with
                    // 40 matches gives 0.075.
                    sum2 += (((NOBS - NGOAL) / normalizationfactor) * ((NOBS - NGOAL) / normalizationfactor)) / N;
                }
                NECART[i] = Math.Sqrt(sum2);
            }

            // Each vector holds the Color at index 0 followed by one standard score per part, in
            // filenames order.
            allss = new ArrayList();
            for (int i = 0; i < freqineachtext.Length; ++i)
            {
                ArrayList vector = new ArrayList();
                vector.Add(listofcolors[i]);
                for (int j = 0; j < filenames.Length; ++j)
                {
                    UInt32 NOBS = freqineachtext[i][j];
                    double NGOAL = (1.0 * freqincorpus[i] * sizeofeachtext[j] / sizeofcorpus);
                    // Standard score = (observed - expected) / SD. For example, 16 observed, 10
                    // expected and an SD of 3 give 2.
                    double SS = ((NOBS - NGOAL) / ECART[i]);
                    vector.Add(SS);
                }
                allss.Add(vector);
            }
        }
        // ----------------------------------------
        private void PaintStandardScore(Graphics g)
        {
            // Horizontal part axis at y 300, which is the zero score line.
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // main axis
            g.DrawLine(pen, 5, 300, 795, 300);
            // These two short strokes form the arrowhead of the horizontal axis.
            g.DrawLine(pen, 795, 300, 785, 297);
            g.DrawLine(pen, 795, 300, 785, 303);
            // Each vector begins with its colour, so N is the number of parts plus one, also when
            // an empty concordance gives no vector; this is why labels check i against
            // filenames.Length.
            int N = filenames.Length + 1;
            // dx is the horizontal spacing per slot across 700 pixels.
            double dx = 700.0 / N;
            // With 30 slots or fewer, every slot gets a tick and a label rotated by -45 degrees.
            // The label is drawn one slot to the right, where the matching score point lies.
            if (N <= 30)
            {
                for (int i = 0; i < N; ++i)
                {
                    g.DrawLine(pen, 50 + (int)(dx * i), 297, 50 + (int)(dx * i), 303);
                    if (i < filenames.Length)
                    {
                        g.TranslateTransform(45 + (int)(dx * (i + 1)), 290);
                        g.RotateTransform(-45);
                        g.DrawString(filenames[i], font, brush, 0, 0);
                        g.RotateTransform(45);
                        g.TranslateTransform(-45 - (int)(dx * (i + 1)), -290);
                    }
                }
            }
            else
            {
                // With more slots, only every (N/20)-th part and the last one are labelled. For
                // example, 41 parts give N = 42, a step of 2, labels on even indices, and the last
                // label at index 40. N above 30 keeps the step at least 1.
                int every = N / 20;
                for (int i = 0; i < N; ++i)
                {
                    if (i < filenames.Length)
                        if (i % every == 0 || i == filenames.Length - 1)
                        {
                            g.DrawLine(pen, 50 + (int)(dx * i), 297, 50 + (int)(dx * i), 303);
                            g.TranslateTransform(45 + (int)(dx * (i + 1)), 290);
                            g.RotateTransform(-45);
                            g.DrawString(filenames[i], font, brush, 0, 0);
                            g.RotateTransform(45);
                            g.TranslateTransform(-45 - (int)(dx * (i + 1)), -290);
                        }
                }
            }

            // Vertical score axis from y 5 to 595, with an arrowhead at the top.
            g.DrawLine(pen, 50, 5, 50, 595);
            g.DrawLine(pen, 50, 5, 47, 15);
            g.DrawLine(pen, 50, 5, 53, 15);
            g.DrawString("Standard Score", font, brush, (float)55, (float)15);
            // Only the highest positive score sets the scale. Index 0 of each vector is the
            // colour, so the scan starts at 1.
            double max_y = 0;
            foreach (ArrayList allscores in allss)
            {
                for (int i = 1; i < allscores.Count; ++i)
                {
                    double s = (double)allscores[i];
                    if (s > max_y) max_y = s;
                }
            }
            int dy;

            // dy is the number of pixels per score unit. Up to 2.2 it is fixed at 113; above that,
            // 250 / max, so the top score lands 250 pixels above the axis. For example, a maximum
            // of 5 gives 50 pixels.
            if (max_y <= 2.2) dy = 113;
            else dy = (int)(250.0 / max_y);

            double max_y2;
            // Upper bound for the tick labels. For a maximum of 5, ticks run from -6 to 5; for a
            // maximum of 1, they run from -2 to 3.
            if (max_y < 2.2) max_y2 = 3.2;
            else max_y2 = max_y + 1;
            for (int i = -(int)max_y - 1; i < max_y2; ++i)
            {
                g.DrawLine(pen, 47, 300 - i * dy, 53, 300 - i * dy);
                g.DrawString("" + i, font, brush, new Point(30, 300 - i * dy));
                // Dashed guides at +2 and -2 mark two standard deviations from the expected count.
                if (i == 2 || i == -2) g.DrawLine(dashpen, 50, 300 - i * dy, 795, 300 - i * dy);
            }

            if (allss != null && allss.Count > 0)
            {
                foreach (ArrayList scorevector in allss)
                {
                    // The vector's colour picks the line style: green is long dashes, blue is
                    // short dashes, red is solid, and any other colour is dash-dot.
                    Color color = (Color)scorevector[0];
                    // This local pen hides the field of the same name and is disposed after its
                    // line is drawn.
                    Pen pen = new Pen(color, 2.0f);
                    if (color == Color.Green)
                    {
                        pen.DashCap = System.Drawing.Drawing2D.DashCap.Round;
                        pen.DashPattern = new float[] { 6.0f, 6 };
                    }
                    else if (color == Color.Blue)
                    {
                        pen.DashCap = System.Drawing.Drawing2D.DashCap.Round;
                        pen.DashPattern = new float[] { 2.0f, 3 };
                    }
                    else if (color == Color.Red) { }
                    else
                    {
                        pen.DashCap = System.Drawing.Drawing2D.DashCap.Round;
                        pen.DashPattern = new float[] { 4.0f, 2f, 1f, 3 };
                    }
                    // (0,0) means there is no previous point yet, so the first score draws only
                    // its cross marker.
                    Point lastpoint = new Point(0, 0);
                    for (int i = 1; i < scorevector.Count; ++i)
                    {
                        double value = (double)scorevector[i];
                        if (lastpoint.X != 0 || lastpoint.Y != 0)
                            g.DrawLine(pen, lastpoint.X, lastpoint.Y, 50 + (int)(dx * i), 300 - (float)value * dy);
                        // Each score gets a small cross 6 pixels wide and 6 pixels high.
                        g.DrawLine(pen, 50 + (int)(dx * i - 3), 300 - (float)value * dy, 50 + (int)(dx * i + 3), 300 - (float)value * dy);
                        g.DrawLine(pen, 50 + (int)(dx * i), 300 - (float)value * dy - 3, 50 + (int)(dx * i), 300 - (float)value * dy + 3);
                        lastpoint.X = 50 + (int)(dx * i);
                        // The y value is stored as an int, so the next segment starts from the
                        // rounded point.
                        lastpoint.Y = (int)(300 - (float)value * dy);
                    }
                    pen.Dispose();
                }
            }
        }
        // ----------------------------------------
        public void CreateStandardScoreReport()
        {
            // The report reads filenames, freqineachtext, freqincorpus and sizeofcorpus, which are
            // filled by ComputeStandardScore.
            if (this.saveFileDialogReport.ShowDialog() != DialogResult.OK) return;

            StreamWriter fout = null;
            try
            {
                fout = new StreamWriter(saveFileDialogReport.FileName, false);
            }
            catch (Exception e)
            {
                MessageBox.Show("Cannot create statistical report file " + saveFileDialogReport.FileName + "\r" + e.Message, "NooJ: cannot save statistical report");
                return;
            }
            if (fout == null)
            {
                MessageBox.Show("Cannot create statistical report file " + saveFileDialogReport.FileName, "NooJ: cannot save statistical report");
                return;
            }
            // N is the part count and matches the divisor used in ComputeStandardScore.
            int N = filenames.Length;

            // header
            if (formCorpus != null)
            {
                // The corpus header gives the text count and total characters, followed by a
                // legend of the abbreviations used in the table.
                fout.WriteLine("Corpus " + formCorpus.FullName);
                fout.WriteLine();
                fout.Write(formCorpus.lvTexts.Items.Count + " texts\t");
                fout.WriteLine(sizeofcorpus + " characters");

                fout.WriteLine("");
                fout.WriteLine("NT: \tnumber of texts in corpus = " + N);
                fout.WriteLine("NM: \tnumber of matches in corpus");
                fout.WriteLine("AF: \tabsolute frequency in each text");
                fout.WriteLine("RS: \trelative size of each text (in chars) = size of each text / total size of corpus");
                fout.WriteLine("EF: \texpected frequency in each text = NM * RS");
                fout.WriteLine("SD: \tstandard deviation = Sqr (Sum (AF - EF)^2) / NT)");
                fout.WriteLine("NSD: \tnormalized standard deviation = SD/NM");	
                fout.WriteLine("SS: \tstandard score = (AF - EF) / SD");
                fout.WriteLine("");
                fout.WriteLine("");

                fout.Write(LenFormat("Text", 15) + "\t");
                fout.WriteLine("Size   \t");
            }
            else
            {
                // The text-mode header describes the fixed split into 20 parts.
                fout.WriteLine("Text " + formText.FullName);
                fout.WriteLine();

                fout.Write("20 parts\t");
                fout.WriteLine(sizeofcorpus + " characters");

                fout.WriteLine("");
                fout.WriteLine("NT: \tnumber of parts in text = 20");
                fout.WriteLine("NM: \tnumber of matches in text");
                fout.WriteLine("AF: \tabsolute frequency in each part");
                fout.WriteLine("RS: \trelative size of each part = 1/20");
                fout.WriteLine("EF: \texpected frequency in each part = AF * RS");
                fout.WriteLine("SD: \tstandard deviation = Sqr (Sum ((AF - EF)^2 / NT))");
                fout.WriteLine("NSD: \tnormalized standard deviation = SD/NM");	
                fout.WriteLine("SS: \tstandard score = (AF - EF) / SD");
                fout.WriteLine("");
                fout.WriteLine("");
            }

            // SD and normalised SD are recomputed with the same formulas as ComputeStandardScore.
            // Here they are written once per colour, with a [k] suffix only when there is more
            // than one colour.
            double[] ECART = new double[freqineachtext.Length];
            double[] NECART = new double[freqineachtext.Length];
            for (int i = 0; i < freqineachtext.Length; ++i)
            {
                UInt32 normalizationfactor = 0;
                double sum = 0;
                for (int j = 0; j < filenames.Length; ++j)
                {
                    UInt32 NOBS = freqineachtext[i][j];
                    normalizationfactor += NOBS;
                    double NGOAL = (1.0 * freqincorpus[i] * sizeofeachtext[j] / sizeofcorpus);
                    sum += ((NOBS - NGOAL) * (NOBS - NGOAL)) / N;
                }
                ECART[i] = Math.Sqrt(sum);

                double sum2 = 0;
                for (int j = 0; j < filenames.Length; ++j)
                {
                    UInt32 NOBS = freqineachtext[i][j];
                    double NGOAL = (1.0 * freqincorpus[i] * sizeofeachtext[j] / sizeofcorpus);

                    sum2 += (((NOBS - NGOAL) / normalizationfactor) * ((NOBS - NGOAL) / normalizationfactor)) / N;
                }
                NECART[i] = Math.Sqrt(sum2);
                if (freqineachtext.Length > 1)
                {
                    fout.WriteLine("NM[" + (i + 1) + "] = " + normalizationfactor);
                    fout.WriteLine("SD[" + (i + 1) + "] = " + ECART[i]);
                    fout.WriteLine("NSD[" + (i + 1) + "] = " + NECART[i]);
                }
                else
                {
                    fout.WriteLine("NM = " + normalizationfactor);
                    fout.WriteLine("SD = " + ECART[i]);
                    fout.WriteLine("NSD = " + NECART[i]);
                }
            }


            // The column header has Part and Size, followed by AF, EF and SS for each colour in
            // colour-index order.
            fout.Write(LenFormat("Part", 15) + "\t");
            fout.Write("Size   \t");
            for (int i = 0; i < freqineachtext.Length; ++i)
            {
                if (freqineachtext.Length > 1)
                {
                    fout.Write("AF[" + (i + 1) + "]\t");
                    fout.Write("EF[" + (i + 1) + "]\t");
                    fout.Write("SS[" + (i + 1) + "]\t");
                }
                else
                {
                    fout.Write("AF\t");
                    fout.Write("EF\t");
                    fout.Write("SS\t");
                }
            }
            fout.WriteLine("");

            // One line per part, giving its name, size, and the observed count, expected count and
            // standard score for each colour.
            for (int i = 0; i < filenames.Length; ++i)
            {
                fout.Write(LenFormat(filenames[i], 20) + "\t");
                fout.Write(sizeofeachtext[i] + "\t");
                for (int j = 0; j < freqineachtext.Length; ++j)
                {
                    // The array is read as [colour][part], the reverse of this loop's nesting.
                    UInt32 NOBS = freqineachtext[j][i];
                    fout.Write(NOBS + "\t");

                    double NGOAL = (1.0 * freqincorpus[j] * sizeofeachtext[i] / sizeofcorpus);
                    fout.Write(NGOAL + "\t");

                    // The count is cast to double before subtracting, so the score can be
                    // negative.
                    double SS = ((1.0 * freqineachtext[j][i] - NGOAL) / ECART[j]);
                    fout.Write(SS + "\t");
                }
                fout.WriteLine("");
            }

            fout.Close();
            MessageBox.Show("Success: Standard Score report saved in file " + this.saveFileDialogReport.FileName, "NooJ: standard score report successfully created");
        }
        #endregion
        #region TF-IDF
        // ----------------------------------------
        private void ComputeTfidf()
        {
            // computes size of each text
            tfidf_freqineachtext = null;
            // The caches are reset so a second call rebuilds them.
            tfidf_sizeofeachtext = null;
            tfidf_allterms = new Hashtable();

            int N;

            if (formCorpus != null)
            {
                string dir = formCorpus.FullName + "_dir";
                // In corpus mode N is the text count and is also the numerator of the IDF ratio.
                N = formCorpus.lvTexts.Items.Count;
                this.tfidf_sizeofeachtext = new int[N];
                this.tfidf_filenames = new string[N];
                // i advances only for texts that load, so names and sizes stay packed at the
                // front.
                int i = 0;
                sizeofcorpus = 0;
                foreach (string s in formCorpus.Corpus.ListOfFileTexts)
                {
                    string filename = Path.Combine(dir, s);
                    Ntext mt = Ntext.LoadJustBufferForCorpus(filename,formCorpus.Corpus.Lan);
                    if (mt == null) MessageBox.Show("Corpus is corrupted: cannot read text " + filename, "NooJ: Problem");
                    else
                    {
                        tfidf_sizeofeachtext[i] = mt.buffer.Length;
                        tfidf_filenames[i] = Path.GetFileNameWithoutExtension(s);
                        sizeofcorpus += mt.buffer.Length;
                        ++i;
                    }
                }

                // computes freq
                tfidf_freqineachtext = new ArrayList();
                // One empty count table per text, created before the rows are counted.
                for (int i2 = 0; i2 < N; ++i2) tfidf_freqineachtext.Add(new Hashtable());
                foreach (ListViewItem row in formConcordance.lvConcordance.Items)
                {
                    // Untagged rows are skipped here as in the other modes, even in corpus mode.
                    if (row.Tag == null) continue;
                    // Rows are matched to a text by file name without extension; rows with an
                    // unknown file are ignored.
                    string s = Path.GetFileNameWithoutExtension(row.SubItems[0].Text);
                    i = -1;
                    for (int k = 0; k < tfidf_filenames.Length; ++k)
                        if (s == tfidf_filenames[k]) { i = k; break; }
                    if (i != -1)
                    {
                        Hashtable freqinthistext = (Hashtable)tfidf_freqineachtext[i];
                        // The term is the third column, the same one the frequency view counts.
                        string term = row.SubItems[2].Text;

                        if (freqinthistext.ContainsKey(term))
                        {
                            int valuesofar = (int)freqinthistext[term];
                            freqinthistext[term] = valuesofar + 1;
                        }
                        else
                        {
                            freqinthistext.Add(term, 1);
                            // A new term is registered with a document frequency of 0; the DF pass
                            // further down counts it.
                            if (!tfidf_allterms.ContainsKey(term)) tfidf_allterms.Add(term, 0);
                        }
                    }
                }
            }
            else
            {
                // In text mode there are 20 parts of total/20 characters each.
                N = 20;
                int total = formText.MyText.buffer.Length;

                // computes sizeofeachtext
                this.tfidf_sizeofeachtext = new int[20];
                this.tfidf_sizeofeachtext = new int[20];
                this.tfidf_filenames = new string[20];
                for (int i = 0; i < 20; ++i)
                {
                    this.tfidf_filenames[i] = "Part #" + (i + 1);
                    this.tfidf_sizeofeachtext[i] += total / 20;
                }

                // computes freq
                tfidf_freqineachtext = new ArrayList();
                for (int i2 = 0; i2 < 20; ++i2) tfidf_freqineachtext.Add(new Hashtable());
                foreach (ListViewItem row in formConcordance.lvConcordance.Items)
                {
                    if (row.Tag == null) continue;
                    // Part index = position * 20 / total, truncated, the same mapping as in
                    // ComputeStandardScore.
                    int i = (int)(((int)(((ArrayList)row.Tag)[2])) * 20.0 / total);
                    Hashtable freqinthistext = (Hashtable)tfidf_freqineachtext[i];
                    string term = row.SubItems[2].Text;

                    if (freqinthistext.ContainsKey(term))
                    {
                        int valuesofar = (int)freqinthistext[term];
                        freqinthistext[term] = valuesofar + 1;
                    }
                    else
                    {
                        freqinthistext.Add(term, 1);
                        if (!tfidf_allterms.ContainsKey(term)) tfidf_allterms.Add(term, 0);
                    }
                }
            }


            // computes term freq
            for (int i = 0; i < tfidf_freqineachtext.Count; ++i)
            {
                // The int count table of each part is replaced by a table of double TF values. The
                // IDF and TF-IDF steps rely on this order.
                Hashtable freqinthistext = (Hashtable)tfidf_freqineachtext[i];
                Hashtable tf = new Hashtable();
                foreach (string s in freqinthistext.Keys)
                {
                    int n = (int)freqinthistext[s];
                    int mylength = s.Length;
                    // TF = count * term length / part size. For example, a three-letter term seen
                    // 4 times in a 1200-character part gives 0.01.
                    double normalizedranking = (1.0 * n * mylength) / tfidf_sizeofeachtext[i];
                    tf.Add(s, normalizedranking);
                }
                tfidf_freqineachtext[i] = tf;
            }
            // computes inverseDocumentFrequency
            for (int i = 0; i < tfidf_freqineachtext.Count; ++i)
            {
                // A term's document frequency goes up once for each part table that contains it.
                Hashtable freqinthistext = (Hashtable)tfidf_freqineachtext[i];
                foreach (string s in freqinthistext.Keys)
                {
                    int n = (int)tfidf_allterms[s];
                    tfidf_allterms[s] = n + 1;
                }
            }
            // computes tf-idf = tf * log(N / df)
            for (int i = 0; i < tfidf_freqineachtext.Count; ++i)
            {
                Hashtable freqinthistext = (Hashtable)tfidf_freqineachtext[i];
                Hashtable tf = new Hashtable();
                foreach (string s in freqinthistext.Keys)
                {
                    // The cast to double holds only because the TF pass has already replaced the
                    // int counts.
                    double n = (double)freqinthistext[s];
                    // Weight = TF * log10(N / DF). For example, N = 20 and DF = 5 give log10 4,
                    // about 0.602, so a TF of 0.01 becomes about 0.00602. A term found in every
                    // part gets weight 0.
                    double tfidf = (n) * Math.Log10((double)N / (int)tfidf_allterms[s]);
                    tf.Add(s, tfidf);
                }
                // The TF table is replaced by the weight table that FillInLvTfidf, the reports and
                // ComputeDistance read.
                tfidf_freqineachtext[i] = tf;
            }
        }
        // ----------------------------------------
        public void CreateTfidfReport()
        {
            // The report reads the TF-IDF tables and names filled by ComputeTfidf.
            if (this.saveFileDialogReport.ShowDialog() != DialogResult.OK) return;

            StreamWriter fout = null;
            try
            {
                fout = new StreamWriter(saveFileDialogReport.FileName, false);
            }
            catch (Exception e)
            {
                MessageBox.Show("Cannot create Relevance report file " + saveFileDialogReport.FileName + "\r" + e.Message, "NooJ: cannot save Relevance report");
                return;
            }
            if (fout == null)
            {
                MessageBox.Show("Cannot create Relevance report file " + saveFileDialogReport.FileName, "NooJ: cannot save Relevance report");
                return;
            }


            // header
            if (formCorpus != null)
            {
                fout.WriteLine("Corpus " + formCorpus.FullName);
                fout.WriteLine();
                fout.Write(formCorpus.lvTexts.Items.Count + " documents\t");
                fout.WriteLine("");
            }
            else
            {
                fout.WriteLine("Text " + formText.FullName);
                fout.WriteLine();

                fout.Write("20 parts\t");
                fout.WriteLine("");
            }
            // ND is the number of part names, including unfilled slots.
            fout.WriteLine("ND: \tnumber of documents in corpus = " + tfidf_filenames.Length);
            fout.WriteLine("ND(T): \tnumber of documents in which term T occurs");
            fout.WriteLine("C(T,D): \tnumber of occurrences of term T in document D");
            fout.WriteLine("TF: \tnormalized frequency of term T in document D = C(T,D) * Term size / Document size");
            fout.WriteLine("IDF: \tinverse document frequency = ND / ND(T)");
            fout.WriteLine("Relevance:\t TF-IDF = Weight of term T in document D = TF * log10 (ND / IDF)");
            fout.WriteLine("");

            // One line per part and term, in the form name;term;weight, in Hashtable order.
            for (int ii = 0; ii < tfidf_freqineachtext.Count; ++ii)
            {
                Hashtable tf = (Hashtable)tfidf_freqineachtext[ii];
                foreach (string s in tf.Keys)
                {
                    double tfidf = (double)tf[s];
                    fout.WriteLine(tfidf_filenames[ii] + ";" + s + ";" + tfidf);
                }
            }

            fout.Close();
            MessageBox.Show("Success: Relevance report saved in file " + this.saveFileDialogReport.FileName, "NooJ: Relevance report successfully created");
        }
        // ----------------------------------------
        private void FillInLvTfidf()
        {
            // BeginUpdate and EndUpdate batch the many row additions into one repaint.
            lvTfidf.BeginUpdate();
            lvTfidf.Items.Clear();
            lvTfidf.Columns.Clear();

            // The first column holds the term, followed by one column per part in tfidf_filenames
            // order.
            lvTfidf.Columns.Add("Term", 10, HorizontalAlignment.Left);
            foreach (string s in tfidf_filenames) lvTfidf.Columns.Add(s, 10, HorizontalAlignment.Left);

            // Each row is one term from the document-frequency table, with one cell per part.
            foreach (string s in tfidf_allterms.Keys)
            {
                ArrayList row = new ArrayList();
                row.Add(s);

                double max = 0;
                for (int ii = 0; ii < tfidf_freqineachtext.Count; ++ii)
                {
                    Hashtable tf = (Hashtable)tfidf_freqineachtext[ii];

                    // A cell is left blank when the part lacks the term or its weight is 0.
                    if (!tf.ContainsKey(s)) row.Add("");
                    else
                    {
                        double td = (double)tf[s];
                        if (td == 0) row.Add("");
                        else
                        {
                            row.Add(td.ToString("F10"));
                            // The row maximum is tracked over the non-zero weights.
                            if (td > max) max = td;
                        }
                    }
                }

                // The row is copied to a string array because ListViewItem takes its cells from
                // one.
                string[] subitems = new string[row.Count];
                row.CopyTo(subitems);
                ListViewItem li = new ListViewItem(subitems);
                // Without this, the item style would override the per-cell colours set below.
                li.UseItemStyleForSubItems = false;
                // Every cell whose rounded weight equals the row maximum is shown red on yellow,
                // so ties are all marked.
                for (int j = 1; j < li.SubItems.Count; ++j)
                {
                    string tdv = li.SubItems[j].Text;
                    if (tdv == "") continue;
                    // The weight being tested was formatted with F10 and parsed back, so the row's
                    // maximum is rounded the same way before the two are compared.
                    if (double.Parse(tdv) >= double.Parse(max.ToString("F10")))
                    {
                        li.SubItems[j].ForeColor = Color.Red;
                        li.SubItems[j].BackColor = Color.Yellow;
                    }
                }
                lvTfidf.Items.Add(li);
            }

            // A width of -2 asks the list view to size each column automatically. Every column,
            // including the term column, is right-aligned.
            for (int i = 0; i < lvTfidf.Columns.Count; ++i)
            {
                lvTfidf.Columns[i].Width = -2;
                lvTfidf.Columns[i].TextAlign = HorizontalAlignment.Right;
            }
            lvTfidf.EndUpdate();
        }
        #endregion
        #region Distances
        /// <summary>
        /// computes Sqrt{Sum[k=1 to N] (Weight(Term1,Document[k])-Weight(Term2,Document[k]))^2}
        /// </summary>
        private double ComputeDistance(string term1, string term2)
        {
            // The sum starts at 0, so a term absent from every part has distance 0 to another
            // absent term.
            double sum = 0;
            // A term compared with itself returns 0 without scanning the parts.
            if (term1 == term2) return 0;

            // Euclidean distance over the parts, with a missing weight counting as 0. For example,
            // weights (0.3, 0) and (0, 0.4) give sqrt(0.09 + 0.16) = 0.5.
            for (int ii = 0; ii < tfidf_freqineachtext.Count; ++ii)
            {
                Hashtable tf = (Hashtable)tfidf_freqineachtext[ii];
                double term1w = 0;
                if (tf.ContainsKey(term1)) term1w = (double)tf[term1];

                double term2w = 0;
                if (tf.ContainsKey(term2)) term2w = (double)tf[term2];

                double delta = (term2w - term1w) * (term2w - term1w);
                sum += delta;
            }
            return Math.Sqrt(sum);
        }
        private void ComputeDistances()
        {
            // Similarity needs the TF-IDF weights, so they are computed first if they are missing.
            if (tfidf_freqineachtext == null) this.ComputeTfidf();
            // This reads the first part's table, so there must be at least one part.
            Hashtable tfidf = (Hashtable)tfidf_freqineachtext[0];
            distances = new Hashtable();
            // Every ordered pair is computed, including each term with itself, so the work grows
            // with the square of the term count. Each term maps to a flat list of name and
            // distance pairs.
            foreach (string s in tfidf_allterms.Keys)
            {
                ArrayList termdistances = new ArrayList();
                foreach (string s2 in tfidf_allterms.Keys)
                {
                    double d = ComputeDistance(s, s2);
                    termdistances.Add(s2);
                    termdistances.Add(d);
                }
                distances.Add(s, termdistances);
            }
        }
        private void FillInLvDist()
        {
            // The table is rebuilt from scratch on each call, inside one update batch.
            lvDist.BeginUpdate();
            lvDist.Items.Clear();
            lvDist.Columns.Clear();

            lvDist.Columns.Add("Term", 10, HorizontalAlignment.Left);
            // Columns and rows both follow the key order of distances, so the table is square and
            // symmetric.
            foreach (string s in distances.Keys) lvDist.Columns.Add(s, 10, HorizontalAlignment.Left);

            foreach (string term1 in distances.Keys)
            {
                ArrayList row = new ArrayList();
                row.Add(term1);
                ArrayList termdistances = (ArrayList)distances[term1];
                foreach (string term2 in distances.Keys)
                {
                    // -1 stays only if term2 is missing from term1's list, which cannot happen
                    // when ComputeDistances built it.
                    double d = -1;
                    for (int jj = 0; jj < termdistances.Count; jj+=2)
                    {
                        if ((string)termdistances[jj] == term2)
                        {
                            d = (double)termdistances[jj + 1];
                            break;
                        }
                    }
                    // Zero distances, such as the diagonal or two terms with identical weights,
                    // are shown blank.
                    if (d==0) row.Add("");
                    else row.Add(d.ToString("F10"));
                }
                string[] subitems = new string[row.Count];
                row.CopyTo(subitems);
                ListViewItem li = new ListViewItem(subitems);
                lvDist.Items.Add(li);
            }
            for (int i = 0; i < lvDist.Columns.Count; ++i)
            {
                lvDist.Columns[i].Width = -2;
                lvDist.Columns[i].TextAlign = HorizontalAlignment.Right;
            }
            lvDist.EndUpdate();
        }
        // ----------------------------------------
        private void CreateDistReport()
        {
            // The report reads the distances table built by ComputeDistances.
            if (this.saveFileDialogReport.ShowDialog() != DialogResult.OK) return;

            StreamWriter fout = null;
            try
            {
                fout = new StreamWriter(saveFileDialogReport.FileName, false);
            }
            catch (Exception e)
            {
                MessageBox.Show("Cannot create Similarity report file " + saveFileDialogReport.FileName + "\r" + e.Message, "NooJ: cannot save Similarity report");
                return;
            }
            if (fout == null)
            {
                MessageBox.Show("Cannot create Similarity report file " + saveFileDialogReport.FileName, "NooJ: cannot save Similarity report");
                return;
            }


            // header
            if (formCorpus != null)
            {
                fout.WriteLine("Corpus " + formCorpus.FullName);
                fout.WriteLine();
                fout.Write(formCorpus.lvTexts.Items.Count + " documents\t");
                fout.WriteLine("");
            }
            else
            {
                fout.WriteLine("Text " + formText.FullName);
                fout.WriteLine();

                fout.Write("20 parts\t");
                fout.WriteLine("");
            }
            // The legend is the same as in the relevance report, plus a line describing the
            // distance.
            fout.WriteLine("ND: \tnumber of documents in corpus = " + tfidf_filenames.Length);
            fout.WriteLine("ND(T): \tnumber of documents in which term T occurs");
            fout.WriteLine("C(T,D): \tnumber of occurrences of term T in document D");
            fout.WriteLine("TF: \tnormalized frequency of term T in document D = C(T,D) * Term size / Document size");
            fout.WriteLine("IDF: \tinverse document frequency = ND / ND(T)");
            fout.WriteLine("TF-IDF: \tWeight of term T in document D = TF * log10 (ND / IDF)");
            fout.WriteLine("Similarity: \tDistance between TFIDF of term1 and TFIDF of term2 DIST = d(TFIDF1,TFIDF2)");
            fout.WriteLine("");

            // The header row starts each name with a tab so the names line up over the matrix
            // columns.
            foreach (string s in distances.Keys)
            {
                fout.Write("\t" + s);
            }
            fout.WriteLine();
            // Each line starts with the row term and then lists its distance to every term in key
            // order.
            foreach (string s in distances.Keys)
            {
                fout.Write(s + "\t");
                ArrayList row = new ArrayList();
                row.Add(s);
                ArrayList termdistances = (ArrayList)distances[s];
                foreach (string s2 in distances.Keys)
                {
                    double d = -1;
                    for (int jj = 0; jj < termdistances.Count; jj += 2)
                    {
                        if ((string)termdistances[jj] == s2)
                        {
                            d = (double)termdistances[jj + 1];
                            break;
                        }
                    }
                    // A pair that is not found is written as -1.
                    fout.Write(d);
                    fout.Write("\t");
                }
                fout.WriteLine();
            }

            fout.Close();
            MessageBox.Show("Success: Similarity report saved in file " + this.saveFileDialogReport.FileName, "NooJ: Similarity report successfully created");
        }
        #endregion

		/// <summary>
		/// Each branch computes its statistic only when its cache is null, then shows the single
		/// control that displays it. Because CheckedChanged fires for both the button being cleared
		/// and the one being set, a switch runs this method twice. The cache keeps the second run
		/// cheap, although the list views are refilled.
		/// </summary>
		private void LaunchAnalysis()
		{
            if (rbFrequency.Checked)
            {
                if (freq_sortedterms == null) // not yet computed
                {
                    ComputeFrequency();
                }
                lvTfidf.Hide();
                lvDist.Hide();
                // Docking fill lets the chart panel take the area the list views leave.
                panel3.Dock = DockStyle.Fill;
                panel3.Show();
                // Refresh forces panel3_Paint to redraw from the current cache.
                panel3.Refresh();
            }
			else if (rbStandardScore.Checked)
			{
				if (allss == null) // not yet computed
				{
					ComputeStandardScore();
				}
                lvTfidf.Hide();
                lvDist.Hide();
                panel3.Dock = DockStyle.Fill;
				panel3.Show();
				panel3.Refresh();
			}
			else if (rbTfidf.Checked)
			{
                // TF-IDF is computed once; the table below is refilled on every display.
                if (tfidf_freqineachtext == null) this.ComputeTfidf();

                panel3.Hide();
                lvDist.Hide();
                lvTfidf.Dock = DockStyle.Fill;
                lvTfidf.Show();
                this.FillInLvTfidf();
                lvTfidf.Refresh();
			}
            else if (rbDistance.Checked)
            {
                // The distances cache also computes TF-IDF when needed.
                if (distances == null) this.ComputeDistances();

                lvTfidf.Hide();
                panel3.Hide();
                lvDist.Dock = DockStyle.Fill;
                lvDist.Show();
                this.FillInLvDist();
                lvDist.Refresh();
            }
        }
		/// <summary>
		/// Only the report of the checked view is written. Each writer reads that view's caches,
		/// which LaunchAnalysis filled when the button was checked.
		/// </summary>
		private void bExport_Click(object sender, System.EventArgs e)
		{
            if (rbFrequency.Checked)
                this.CreateFrequencyReport();
            else if (rbStandardScore.Checked)
                this.CreateStandardScoreReport();
            else if (rbTfidf.Checked)
                this.CreateTfidfReport();
            else if (rbDistance.Checked)
                this.CreateDistReport();
        }
		/// <summary>
		/// All four radio handlers defer to LaunchAnalysis, which reads which button is checked.
		/// </summary>
		private void rbFrequency_CheckedChanged(object sender, System.EventArgs e)
		{
            LaunchAnalysis();
        }
        private void rbStandardScore_CheckedChanged(object sender, System.EventArgs e)
        {
            this.LaunchAnalysis();
        }
        private void rbTfidf_CheckedChanged(object sender, System.EventArgs e)
        {
            LaunchAnalysis();
        }

        private void rbDist_CheckedChanged(object sender, System.EventArgs e)
        {
            LaunchAnalysis();
        }

        /// <summary>
        /// Besides the designer components, this releases the pens, brushes and the cloned font
        /// created in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
				pen.Dispose();
				pen2.Dispose();
				penr.Dispose();
				pen2r.Dispose();
				dashpen.Dispose();
				brush.Dispose();
				brush2.Dispose();
				font.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.panel1 = new System.Windows.Forms.Panel();
            this.rbDistance = new System.Windows.Forms.RadioButton();
            this.bExport = new System.Windows.Forms.Button();
            this.rbTfidf = new System.Windows.Forms.RadioButton();
            this.rbStandardScore = new System.Windows.Forms.RadioButton();
            this.rbFrequency = new System.Windows.Forms.RadioButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.lvDist = new System.Windows.Forms.ListView();
            this.lvTfidf = new System.Windows.Forms.ListView();
            this.panel3 = new System.Windows.Forms.Panel();
            this.saveFileDialogReport = new System.Windows.Forms.SaveFileDialog();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rbDistance);
            this.panel1.Controls.Add(this.bExport);
            this.panel1.Controls.Add(this.rbTfidf);
            this.panel1.Controls.Add(this.rbStandardScore);
            this.panel1.Controls.Add(this.rbFrequency);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(802, 41);
            this.panel1.TabIndex = 0;
            // 
            // rbDistance
            // 
            this.rbDistance.AutoSize = true;
            this.rbDistance.Location = new System.Drawing.Point(289, 12);
            this.rbDistance.Name = "rbDistance";
            this.rbDistance.Size = new System.Drawing.Size(65, 17);
            this.rbDistance.TabIndex = 9;
            this.rbDistance.TabStop = true;
            this.rbDistance.Text = "Similarity";
            this.rbDistance.UseVisualStyleBackColor = true;
            this.rbDistance.CheckedChanged += new System.EventHandler(this.rbDist_CheckedChanged);
            // 
            // bExport
            // 
            this.bExport.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.bExport.Location = new System.Drawing.Point(698, 9);
            this.bExport.Name = "bExport";
            this.bExport.Size = new System.Drawing.Size(92, 23);
            this.bExport.TabIndex = 8;
            this.bExport.Text = "Export Report";
            this.bExport.UseVisualStyleBackColor = true;
            this.bExport.Click += new System.EventHandler(this.bExport_Click);
            // 
            // rbTfidf
            // 
            this.rbTfidf.AutoSize = true;
            this.rbTfidf.Location = new System.Drawing.Point(206, 12);
            this.rbTfidf.Name = "rbTfidf";
            this.rbTfidf.Size = new System.Drawing.Size(77, 17);
            this.rbTfidf.TabIndex = 7;
            this.rbTfidf.TabStop = true;
            this.rbTfidf.Text = "Relevance";
            this.rbTfidf.UseVisualStyleBackColor = true;
            this.rbTfidf.CheckedChanged += new System.EventHandler(this.rbTfidf_CheckedChanged);
            // 
            // rbStandardScore
            // 
            this.rbStandardScore.AutoSize = true;
            this.rbStandardScore.Location = new System.Drawing.Point(101, 12);
            this.rbStandardScore.Name = "rbStandardScore";
            this.rbStandardScore.Size = new System.Drawing.Size(99, 17);
            this.rbStandardScore.TabIndex = 6;
            this.rbStandardScore.TabStop = true;
            this.rbStandardScore.Text = "Standard Score";
            this.rbStandardScore.UseVisualStyleBackColor = true;
            this.rbStandardScore.CheckedChanged += new System.EventHandler(this.rbStandardScore_CheckedChanged);
            // 
            // rbFrequency
            // 
            this.rbFrequency.AutoSize = true;
            this.rbFrequency.Location = new System.Drawing.Point(12, 12);
            this.rbFrequency.Name = "rbFrequency";
            this.rbFrequency.Size = new System.Drawing.Size(83, 17);
            this.rbFrequency.TabIndex = 5;
            this.rbFrequency.TabStop = true;
            this.rbFrequency.Text = "Frequencies";
            this.rbFrequency.UseVisualStyleBackColor = true;
            this.rbFrequency.CheckedChanged += new System.EventHandler(this.rbFrequency_CheckedChanged);
            // 
            // panel2
            // 
            this.panel2.AutoScroll = true;
            this.panel2.BackColor = System.Drawing.SystemColors.Control;
            this.panel2.Controls.Add(this.lvDist);
            this.panel2.Controls.Add(this.lvTfidf);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 41);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(802, 600);
            this.panel2.TabIndex = 1;
            // 
            // lvDist
            // 
            this.lvDist.FullRowSelect = true;
            this.lvDist.GridLines = true;
            this.lvDist.Location = new System.Drawing.Point(419, 281);
            this.lvDist.Name = "lvDist";
            this.lvDist.Size = new System.Drawing.Size(342, 195);
            this.lvDist.TabIndex = 2;
            this.lvDist.UseCompatibleStateImageBehavior = false;
            this.lvDist.View = System.Windows.Forms.View.Details;
            // 
            // lvTfidf
            // 
            this.lvTfidf.FullRowSelect = true;
            this.lvTfidf.GridLines = true;
            this.lvTfidf.Location = new System.Drawing.Point(419, 24);
            this.lvTfidf.Name = "lvTfidf";
            this.lvTfidf.Size = new System.Drawing.Size(342, 195);
            this.lvTfidf.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvTfidf.TabIndex = 1;
            this.lvTfidf.UseCompatibleStateImageBehavior = false;
            this.lvTfidf.View = System.Windows.Forms.View.Details;
            // 
            // panel3
            // 
            this.panel3.BackColor = System.Drawing.Color.White;
            this.panel3.Location = new System.Drawing.Point(75, 251);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(325, 259);
            this.panel3.TabIndex = 0;
            this.panel3.Visible = false;
            this.panel3.Paint += new System.Windows.Forms.PaintEventHandler(this.panel3_Paint);
            // 
            // saveFileDialogReport
            // 
            this.saveFileDialogReport.Filter = "Text|*.txt";
            // 
            // FormStats
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(802, 641);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(818, 39);
            this.Name = "FormStats";
            this.Text = "Statistical Analysis";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.ResumeLayout(false);

        }
		#endregion
	}
}
