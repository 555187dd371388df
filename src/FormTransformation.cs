using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Nooj
{

/// <summary>
/// An MDI child of the main window that is tied to one grammar window and keeps its own Engine for
/// every run.
/// </summary>
public class FormTransformation : Form
{
/// <summary>
/// Supplies preferences, directories and the background worker to the engine, and is the MDI
/// parent.
/// </summary>
public FormMain formMain;
/// <summary>
/// The grammar window whose loaded Grammar, language and file path every run uses.
/// </summary>
public FormGrammar formGrammar;
public string CurrentGraph;
/// <summary>
/// Created once in the constructor and reused by every click; its linguistic resources are reloaded
/// at the start of each run.
/// </summary>
public Engine engine;

#region Init

/// <summary>
/// Text direction is taken from the grammar's language when it is set.
/// </summary>
public FormTransformation(FormMain fm, FormGrammar fg)
{
InitializeComponent();

MdiParent = fm;
// The font is cloned so that the text box holds its own Font object rather than sharing the
// preferences' instance.
tbText.Font = (Font) fm.preferences.TFont.Clone();

// Right-to-left display follows the grammar's language when it has one; with no language the text
// box keeps its designer setting.
if(fg.Lan != null) 
	tbText.RightToLeft = fg.Lan.RightToLeft ? RightToLeft.Yes : RightToLeft.No;

formMain = fm;
formGrammar = fg;

lFullname.Text = fg.FullName;

if(formGrammar.Lan != null)
	tbText.RightToLeft = formGrammar.Lan.RightToLeft ? RightToLeft.Yes : RightToLeft.No;

// The engine takes the grammar's language and the main window's directories, project mode,
// preferences and background worker; preferences and docDir are then assigned again on the
// engine's fields.
engine = new Engine(formGrammar.Lan, formMain.applicationDir, formMain.docDir, formMain.projectDir, formMain.projectMode, formMain.preferences, false, formMain.backgroundWorker);
engine.preferences = formMain.preferences;
engine.docDir = formMain.docDir;
}
#endregion Init

/// <summary>
/// Tells whether info is exactly one bracketed annotation. The outer brackets are stripped and a
/// depth counter starts at 1; it must never reach 0 inside and must end at 1. Example:
/// "&lt;a&lt;b&gt;c&gt;" gives "a&lt;b&gt;c", and the counter goes 2, then 1, so the result is
/// true. "&lt;a&gt;&lt;b&gt;" gives "a&gt;&lt;b", where the first '&gt;' drops the counter to 0, so
/// the result is false. A null or empty string gives false, and "&lt;&gt;" gives true.
/// </summary>
private bool IsASingleAnnotation(string info)
{
if(info == null || info == "") 
	return false;

if(info[0] != '<')
	return false;

if(info[info.Length - 1] != '>') 
	return false;

// Only the inner text is scanned, so the counter tracks nesting relative to the outer pair.
info = info.Substring(1, info.Length - 2);
int c = 1;
for(int i = 0; i < info.Length; i++)
	{
	if(info[i] == '<')
		c++;
	else if(info[i] == '>')
		c--;
	// A return to depth 0 before the end means the outer '<' closed early, so the text holds two
	// or more sibling annotations.
	if(c == 0)
		return false;
	}

if(c != 1) 
	return false;

return true;
}

/// <summary>
/// Removes the embedded annotations of a single annotation, keeping only the root information
/// </summary>
private string RemoveAllStructureButRoot(string analysis)
{
// Returns null unless the text is wrapped in '<' and '>'.
if(analysis == null || analysis == "" || analysis[0] != '<' || analysis[analysis.Length - 1] != '>') 
	return null;

StringBuilder sb = new StringBuilder();

// ignore analysis[0] and analysis[analysis.Length - 1]
for(int i = 1; i < analysis.Length - 1; i++)
	{
	// At an embedded '<' the characters up to the next '+' or '>' are skipped, so the embedded
	// annotation's first field is dropped but its features are kept. Example: "<N+Hum<A+x>+y>"
	// becomes "N+Hum+x+y", because the A is skipped, each '>' is dropped, and the rest is copied.
	if(analysis[i] == '<')
		{
		i++;
		while(i < analysis.Length - 1 && analysis[i] != '+' && analysis[i] != '>')
			i++;
		}
	// Every '>' is dropped here, including those that close embedded annotations.
	if(analysis[i] != '>') sb.Append(analysis[i]);
	}

return sb.ToString();
}

/* Convert the list of variables and their annotation into a Hash */
private string StoreVariablesInHash(ArrayList solvariables, int i, bool topmost, out int ifollow, out Hashtable hvar)
{
hvar = new Hashtable();
ifollow = i;
string info = "";

// Outside a variable, any item that is not "$(" followed by a name is skipped, so the top-level
// call collects every variable in the trace.
while(i < solvariables.Count)
	{
	string v = (string) solvariables[i];

	if(v == null)
		{
		i++;
		continue;
		}
	if(v.Length < 2)
		{
		i++;
		continue;
		}
	if(v[0] != '$')
		{
		i++;
		continue;
		}
	if(v[1] != '(')
		{
		i++;
		continue;
		}
	
	// The name is whatever follows "$(", up to the end of the item.
	string variable = v.Substring(2);

	// A "$(" item that is the last item has no value after it and is skipped.
	if(i + 1 >= solvariables.Count)
		{
		i++;
		continue;
		}
		
	i++;

	// loop until you find the closing parenthesis
	while(i < solvariables.Count)
		{
		v = (string) solvariables[i];
		if(v == null || v == "")
			{
			i++;
			continue;
			}

		// Items starting with ':' are ignored and add nothing to the value.
		if(v[0] == ':')
			{
			i++;
			continue;
			}
		
		// At the top level the inner loop only breaks, so scanning goes on to the next "$(". A
		// nested call returns here instead, and ifollow points just past "$)" so the caller can
		// resume there.
		if(v == "$)")
			{
			i++;
			if(topmost)
				break;
			ifollow = i;
			return info;
			}

		/*******************************************************
		* if there is a parenthesis within the parenthesis, recurse
		********************************************************/
		if(v.Length > 2 && v.Substring(0, 2) == "$(")
			{
			int iloc;
			Hashtable hloc;
			// The nested call fills its own table. Its entries are copied only when the name is
			// not already present, so the first value seen for a name wins, and the nested text is
			// also appended to the enclosing variable. Example: for
			// ["$(X","le,DET","$(Y","chat,N","$)","$)"], if ParseDELAF accepts both items, Y gets
			// "<chat,N>" and X gets "<le,DET> <chat,N>".
			string tmp = StoreVariablesInHash(solvariables, i, false, out iloc, out hloc);
			foreach(string key in hloc.Keys)
				{
				if(!hvar.ContainsKey(key))
					{
					hvar.Add(key, (string) hloc[key]);
					}
				}
			if(!hvar.ContainsKey(variable))
				hvar.Add(variable, tmp);
			else
				{
				string previous = (string) hvar[variable];
				hvar[variable] = previous + " " + tmp;
				}
			// info is built without separators and is what a nested call returns to its parent.
			info = info + tmp;
			i = iloc;
			continue;
			}

		/*******************************************************
		* otherwise, if it is a lexeme, insert it and go to next
		********************************************************/
		string annot2;
		if(Dictionary.ParseDELAF(v, out string lexeme, out string lemma, out string analysis))
			annot2 = "<" + v + ">";
		else
			annot2 = v;
		
		if(!hvar.ContainsKey(variable))
			hvar.Add(variable, annot2);
		else
			{
			string previous = (string) hvar[variable];
			hvar[variable] = previous + " " + annot2;
			}
		info = info + annot2;
		i++;
		}
	}

// Reached when the list runs out before a matching "$)", so ifollow is the list's length.
ifollow = i;

return info;
}

/// <summary> 
/// Replaces the variables of a phrase with their values. Variable constraints $( ... $) are checked against
/// the captured values; when a value does not match a constraint, its derivations are computed.
/// Also returns, for each resulting phrase, the table of variables used to produce it.
/// Returns null if a constraint fails.
/// </summary>
private ArrayList ReplaceVariablesWithValuesInInput(string phrase, int ipos, Hashtable hvariables, out ArrayList listofhvars, bool getLexemes)
{
if(phrase == null)
	{
	listofhvars = null;
	return null;
	}
// At the end of the phrase, the base case returns a single empty string and the current table. The
// caller prefixes its token to this, so every full path ends up with exactly one table.
if(ipos >= phrase.Length)
	{
	ArrayList al = new ArrayList();
	al.Add("");
	listofhvars = new ArrayList();
	listofhvars.Add(hvariables);
	return al;
	}

ArrayList aList = null;
ArrayList result = null;
string e = null;

// npos is where the recursive call for the rest of the phrase starts, and e is the text this call
// contributes.
int npos = 0;
// support using \ to indicate characters that follow
if(phrase[ipos] == '\\')
	{
	// A backslash and the character after it are copied together, so the escaped character is
	// never read as '<' or '$'.
	e = phrase.Substring(ipos, 2);
	npos = ipos + 2;
	}
else if(phrase[ipos] == '<')
	{
	// A lexeme symbol runs up to the first '>'. If there is none, the error text is emitted and
	// npos is set to the end of the phrase.
	int n = 0;
	while(ipos + n < phrase.Length && phrase[n + ipos] != '>')
		n++;
	if(ipos + n >= phrase.Length) 
		{
		e = "*Lexeme is not closed*";
		npos = ipos + n;
		}
	else
		{
		string term = phrase.Substring(ipos, n+1);
		if(!Dictionary.ParseLexemeSymbol(term, out string lexeme1, out string lemma1, out string analysis1))
			e = "*Invalid Lexeme: " + term + "*";
		else
			{
			// With getLexemes set the symbol is rebuilt as "<lexeme,lemma,analysis>"; otherwise
			// only the lexeme is kept.
			if(getLexemes) 
				{
				term = "<" + lexeme1 + "," + lemma1 + "," + analysis1 + ">";
				}
			else 
				{
				term = lexeme1;
				}
			// e is still null at this point, and C# concatenation treats null as empty, so the
			// else branch leaves e equal to term.
			if(e == "")
				e = term;
			else
				e = e + term;
			}
		npos = ipos + n + 1;
		}
	}
else if(phrase[ipos] != '$')
	{
	// Any other single character is copied as it is.
	e = phrase.Substring(ipos, 1);
	npos = ipos + 1;
	}

/* It is a variable constraint $( ... ), such as (the <N> $(P <P>) -> un <N> $(P <P>) 
*/
else if(phrase[ipos + 1] == '(')
	{
	/* Read the variable's name */
	int npos2 = ipos + 2;
	// The variable name after "$(" runs up to the first space. Example: in "$(P <P>$) x" the name
	// is "P", and reading continues at the space.
	int j = 0;
	while (npos2 + j < phrase.Length && phrase[npos2 + j] != ' ') j++;
	string variablename = phrase.Substring(npos2, j);
	ArrayList constrainednames = new ArrayList();
	// constrainednames collects the outer variable name and the names of all nested "$(" variables, since all
	// of them receive the same derived value below.
	constrainednames.Add(variablename);
	npos2 = npos2 + j;

	/* Read the risky constraint */
	string rcs = ""; // risky constraint string
	// level counts open "$(" markers. The loop gathers the constraint text in rcs and stops just
	// past the "$)" that brings level to 0. For "$(P <P>$) x" rcs becomes " <P>", and npos2 stops
	// at the space before "x".
	int level = 1;
	while(npos2 < phrase.Length)
		{
		/* Skip inner constraints */
		for(j = 0; npos2 + j < phrase.Length && phrase[npos2 + j] != '<' && phrase[npos2 + j] != '$'; j++) ;
		// If no '<' or '$' remains, the rest of the phrase goes into rcs and the scan ends.
		if(npos2 + j >= phrase.Length)
			{
			rcs += phrase.Substring(npos2);
			npos2 = phrase.Length;
			break;
			}
		if(j > 0) 
			{
			rcs += phrase.Substring(npos2, j);
			npos2 = npos2 + j;
			}
		else if(phrase[npos2] == '<')
			{
			/* parcourir la contrainte */
			j = 1;
			// The symbol is copied whole; embedded <...> parts and quoted strings are stepped over
			// so that a '>' inside them does not end it.
			while(npos2 + j < phrase.Length && phrase[npos2 + j] != '>')
				{
				if(phrase[npos2 + j] == '<') { j++; while(phrase[npos2 + j] != '>') j++; }
				else if(phrase[npos2 + j] == '"') { j++; while(phrase[npos2 + j] != '"') j++; }
				j++;
				}
			j++;
			rcs += phrase.Substring(npos2, j);
			npos2 = npos2 + j;
			}
		else if(phrase[npos2] == '$')
			{
			// "$)" closes one level. Any text up to the next space is skipped as well, and the
			// loop stops when the outermost level closes.
			if (phrase[npos2 + 1] == ')') 
				{
				level--;
				npos2 = npos2 + 2;
				while(npos2 < phrase.Length && phrase[npos2] != ' ')
					npos2++;
				if(level == 0) break;
				}
			else if (phrase[npos2 + 1] == '(') 
				{
				/* remember the name of the inner variable */
				int m = 0;
				// Nested variable names are recorded so that a value fixed later, from a lexeme
				// constraint or a derivation, is given to them as well.
				while(npos2 + 2 + m < phrase.Length && phrase[npos2 + 2 + m] != ' ')
					m++;
				constrainednames.Add(phrase.Substring(npos2 + 2, m));
				level++;
				npos2 = npos2 + 2;
				while(npos2 < phrase.Length && phrase[npos2] != ' ')
					npos2++;
				}
			}
		}
	/* rcs contains the risky constraint */
	string[] constraints = Dictionary.ParseSequenceOfSymbols(rcs);
	// Constraint text that ParseSequenceOfSymbols cannot split yields error text instead of a
	// failure, so the phrase is still produced.
	if(constraints == null || constraints.Length == 0)
		{
		e = "*Invalid constraint " + rcs + "*";
		}
	else
		{
		/* Does the input string match this grammar output? */
		string inputstring = (string) hvariables[variablename];
		// defined becomes false only when the variable has no value and its constraint contains a
		// non-lexeme symbol.
		string[] inputs = null;
		bool defined = true;

		if(inputstring == null) 
			{
			bool blemma = true;
			for(int k = 0; k < constraints.Length; k++)
				{
				if(!Dictionary.IsALexeme(constraints[k]))
					{ 
					blemma = false;
					break;
					}
				}
			if(blemma)
				{
				/* an undefined variable whose constraint is made of lexemes gets the constraint as its value */
				inputs = constraints;
				// A single lexeme constraint becomes the value of every recorded name that is
				// still unset. This writes into hvariables, which the click handler passes in as a
				// clone for this reason.
				if(constraints.Length == 1)
					{
					foreach (string name in constrainednames)
						{
						if (hvariables[name] == null)
							hvariables[name] = constraints[0];
						}
					}
				}
			else 
				{
				/* If not a lexeme symbol, can't compute it */
				e = "*Variable $" + variablename + " is undefined*";
				defined = false;
				}
			}
		else
			{
			// A captured value is split into symbols so it can be compared with the constraint
			// symbol by symbol.
			inputs = Dictionary.ParseSequenceOfSymbols(inputstring);
			}

		if(defined)
			{
			if(inputs == null || inputs.Length == 0)
				{
				e = "*Invalid lexeme " + inputstring + "*";
				}
			else
				{
				/* Do the two sequences match ? */
				if(inputs.Length != constraints.Length)
					{
					// A different number of symbols in the value and in the constraint makes this
					// whole alternative fail.
					listofhvars = null;
					return null;
					}

				/* If multiple words, do not compute the derivations */
				if(inputs.Length > 1)
					{
					/* Do all pairs of words match? */
					for(int k = 0; k < inputs.Length; k++)
						{
						// Each word must satisfy its own constraint, and a single mismatch rejects
						// the phrase. Derivations are not tried for multi-word values.
						string input = inputs[k];
						if(input == null || input == "")
							{
							e = "*Invalid lexeme*";
							break;
							}
						string constr = constraints[k];
						if(constr == null || constr == "")
							{
							e = "*Invalid constraint*";
							break;
							}

						// MatchLexeme is called on the grammar held by the grammar window, not on
						// the optimized grammar loaded in the click handler.
						Dictionary.ParseSymbol(input, out string lexeme2, out string lemma2, out string analysis2, out string[] features2, out bool unused2);
						if(formGrammar.Grammar.MatchLexeme(lexeme2, lemma2, analysis2, features2, constr))
							{
							if(getLexemes) 
								{
								if(e == "") e = input;
								else e = e + " " + input;
								}
							else
								{
								if(e == "") e = lexeme2;
								else e = e + " " + lexeme2;
								}
							}
						else
							{
							listofhvars = null;
							return null;
							}
						}
					}
				else
					{
					// With a single word, a match keeps the word. A failed match against a lexeme
					// constraint yields "*No Match*". Any other constraint falls through to
					// derivations.
					string input = inputs[0];
					if(input == null || input == "")
						{
						e = "*Invalid lexeme*";
						}
					else
						{
						string constr = constraints[0];
						if(constr == null || constr == "")
							{
							e = "*Invalid constraint*";
							}
						else
							{
							// npos is moved past the whole constraint here, so the rest of the
							// phrase resumes after "$)".
							npos = npos2;
							Dictionary.ParseSymbol(input, out string lexeme3, out string lemma3, out string analysis3, out string[] features3, out bool unused4);
							// With getLexemes the matched symbol is kept whole; otherwise only its
							// lexeme is kept.
							if(formGrammar.Grammar.MatchLexeme(lexeme3, lemma3, analysis3, features3, constr))
								{
								if(getLexemes) 
									{
									if(e == "") e = input;
									else e = e + " " + input;
									}
								else
									{
									if(e == "") e = lexeme3;
									else e = e + " " + lexeme3;
									}
								}
							else if(Dictionary.IsALexeme(constr))
								{
								e = "*No Match*";
								}
							else
								{
								/* if no match, try with derivations */
								string[] equiv = engine.ComputeDerivations(input, constr.Substring(1, constr.Length-2));
								// The constraint is passed to ComputeDerivations without its first
								// and last characters, which are its angle brackets.
								if(equiv == null || equiv.Length == 0)
									{
									e = "*Cannot compute " + constr + "*";
									}
								else
									{
									// Each derivation starts its own branch of results and tables,
									// and this method returns from here without reaching the
									// common recursion below.
									aList = new ArrayList();
									listofhvars = new ArrayList();
									npos = npos2;

									/* Loop for all possible matches */
									foreach(string derivation in equiv)
										{
										Dictionary.ParseLexemeSymbol(derivation, out string lexeme4, out string lemma4, out string analysis4);

										/* copy the variables, the constrained ones get the derivation */
										Hashtable hcopy = new Hashtable();

										// hcopy copies every key already in hvariables and gives
										// the constrained ones the derivation. A constrained name
										// with no entry in hvariables is not added.
										foreach(string variable in hvariables.Keys)
											{
											bool isconstrained = false;
											foreach (string variable2 in constrainednames)
												{
												if (variable2 == variable) 
													{
													hcopy.Add(variable, derivation);
													isconstrained = true;
													break;
													}
												}
											if (!isconstrained)
												hcopy.Add(variable, (string)hvariables[variable]);
											}

										// The rest of the phrase is worked out with this branch's
										// table, so later uses of the same variable see the
										// derivation.
										ArrayList clist = ReplaceVariablesWithValuesInInput(phrase, npos, hcopy, out ArrayList xlist, getLexemes);
										/* successful match */
										if (clist != null)
											{
											// With getLexemes the full derivation symbol is
											// written; otherwise only its lexeme. The tables
											// returned for the rest are appended in the same order
											// as the strings, which keeps the two lists aligned.
											foreach(string s in clist)
												{
												StringBuilder sb;
												if(getLexemes) 
													{
													sb = new StringBuilder(derivation);
													}
												else 
													{
													sb = new StringBuilder(lexeme4);
													}

												sb.Append(s);
												aList.Add(sb.ToString());
												}
											foreach (Hashtable h in xlist)
												{
												listofhvars.Add(h);
												}
											}
										}
									// If no derivation leads to a successful rest, the list is
									// empty rather than null.
									return aList;
									}
								}
							}
						}
					}
				}
			}
		}
	// Every path that does not return early resumes after the constraint.
	npos = npos2;
	}

/* It is a variable $X 
*/
else
	{
	int npos2 = ipos + 1;
	int j = 0;
	// A plain variable name stops at a space, '#', '=' or '!'.
	while(npos2 + j < phrase.Length && phrase[npos2 + j] != ' ' && 
		phrase[npos2 + j] != '#' && phrase[npos2 + j] != '=' && phrase[npos2 + j] != '!')
		j++;
	string variablename = phrase.Substring(npos2, j);
	npos2 = npos2 + j;
	string value = (string) hvariables[variablename];

	// Sentential variables ending in  _V or $V
	if(value == null)
		{
		// An unknown name is split at its first '_' or at the first '$' after index 0, whichever
		// comes first. The part before is looked up, and the part after names a property. Example:
		// "N_Gender" looks up "N" and asks for its Gender value. A name with neither separator is
		// reported as undefined.
		bool error = true;
		string sentvar;
		string var = null;
		int p0 = variablename.IndexOf('_');
		int p1 = variablename.IndexOf('$', 1);
		int p2 = p0;
		if(p2 == -1) p2 = p1;
		else if(p1 == -1) p2 = p0;
		else if(p1 < p2) p2 = p1;
		// With no separator found from index 1, the name is searched again for a '$' from index 0.
		if (p2 == -1)
			{
			p2 = variablename.IndexOf('$');
			if (p2 == -1) 
				{
				// cannot parse variable
				sentvar = variablename;
				}
			else
				{
				sentvar = variablename.Substring(0, p2);
				var = variablename.Substring(p2 + 1);
				}
			}
		else
			{
			sentvar = variablename.Substring(0, p2);
			var = variablename.Substring(p2 + 1);
			}
		// A name that was not split is reported in the error text.
		if (sentvar != variablename)
			error = false; // contains _ or $

		if(error)
			e = "*Variable " + variablename + " is undedined*";
		else
			{
			value = (string) hvariables[sentvar];
			if(value == null)
				{
				e = "*Variable " + variablename + " is undedined*";
				}
			else if(var != null) // case where equal to $V
				{
				// The property value is taken from the analysis of the looked-up symbol. If it is
				// itself a lexeme symbol and lexemes are not wanted, it is reduced to its lexeme.
				Dictionary.ParseLexemeSymbol(value, out string lexeme22, out string lemma22, out string analysis22);
				e = Dictionary.GetPropertyValue(var, analysis22);
				if(e == null || e == "")
					{
					e = "*Variable " + variablename + " is undedined*";
					}
				else if(e[0] == '<' && e[e.Length - 1] == '>' && !getLexemes && Dictionary.ParseLexemeSymbol(e, out string se, out string sl, out string sa))
					{
					e = se;
					}
				}
			}
		}
	else if(getLexemes)
		{
		// With getLexemes the stored value is copied as it is.
		e = value;
		}
	else
		{
		// Otherwise every symbol of the value is reduced to its lexeme, and the lexemes are joined
		// with single spaces.
		e = null;
		foreach(string symbol in Dictionary.ParseSequenceOfSymbols(value))
			{
			Dictionary.ParseLexemeSymbol(symbol, out string lexeme5, out string lemma5, out string analysis5);
			if(e == null) e = lexeme5;
			else e = e + " " + lexeme5;
			}
		}
	npos = npos2;
	}

/* The resulting transformed phrase */
result = ReplaceVariablesWithValuesInInput(phrase, npos, hvariables, out listofhvars, getLexemes);
// A failure anywhere in the rest makes this call fail too. Otherwise e is put in front of each
// alternative, and listofhvars keeps the tables the rest returned.
if(result != null)
	{
	aList = new ArrayList();
	foreach(string variable in result)
		{
		StringBuilder sb = new StringBuilder(e);
		sb.Append(variable);
		aList.Add(sb.ToString());
		}
	return aList;
	}
return null;
}

/// <summary> Replaces the variables of a phrase with their values, without keeping track of the variable tables</summary>
private ArrayList ReplaceVariablesWithValuesInInput(string phrase, int ipos, Hashtable hvariables, bool getLexemes)
{
if(phrase == null)
	{
	return null;
	}
// At the end of the phrase the result is a single empty string, so the prefixing below always has
// something to extend.
if(ipos >= phrase.Length)
	{
	ArrayList al = new ArrayList();
	al.Add("");
	return al;
	}

ArrayList aList = null;
ArrayList result = null;
string e = null;
int npos = 0;
// support using \ to indicate characters that follow
if(phrase[ipos] == '\\')
	{
	// A backslash and the character after it are copied together.
	e = phrase.Substring(ipos, 2);
	npos = ipos + 2;
	}
else if(phrase[ipos] == '<')
	{
	int n = 0;
	while(ipos + n < phrase.Length && phrase[n + ipos] != '>')
		n++;
	if(ipos + n >= phrase.Length) 
		{
		e = "*Lexeme is not closed*";
		npos = ipos + n;
		}
	else
		{
		string term = phrase.Substring(ipos, n+1);
		if(!Dictionary.ParseLexemeSymbol(term, out string lexeme1, out string lemma1, out string analysis1))
			e = "*Invalid Lexeme: " + term + "*";
		else
			{
			// Because e is still null, the else branches run. With getLexemes, e becomes the
			// rebuilt term; otherwise it becomes a space followed by the lexeme.
			term = "<" + lexeme1 + "," + lemma1 + "," + analysis1 + ">";
			if(getLexemes) 
				{
				if(e == "") e = term;
				else e += term;
				}
			else
				{
				if(e == "") e = lexeme1;
				else e = e + " " + lexeme1;
				}
			}
		npos = ipos + n + 1;
		}
	}
else if(phrase[ipos] != '$')
	{
	e = phrase.Substring(ipos, 1);
	npos = ipos + 1;
	}

	/* It is a variable constraint $( ... ), such as (the <N> $(P <P>) -> un <N> $(P <P>) 
	*/
	else if(phrase[ipos + 1] == '(')
		{
		int npos2 = ipos + 2;
		int j = 0;
		while (npos2 + j < phrase.Length && phrase[npos2 + j] != ' ') j++;
		string variablename = phrase.Substring(npos2, j);
		npos2 = npos2 + j;
		/* Read the risky constraint */
		string rcs = ""; // risky constraint string
		int level = 1;
		while(npos2 < phrase.Length)
			{
			/* Skip inner constraints */
			for(j = 0; npos2 + j < phrase.Length && phrase[npos2 + j] != '<' && phrase[npos2 + j] != '$'; j++) ;
			if(npos2 + j >= phrase.Length)
				{
				rcs += phrase.Substring(npos2);
				npos2 = phrase.Length;
				break;
				}
			if(j > 0) 
				{
				rcs += phrase.Substring(npos2, j);
				npos2 = npos2 + j;
				}
			else if(phrase[npos2] == '<')
				{
				/* parcourir la contrainte */
				j = 1;
				while(npos2 + j < phrase.Length && phrase[npos2 + j] != '>')
					{
					if(phrase[npos2 + j] == '<') { j++; while(phrase[npos2 + j] != '>') j++; }
					else if(phrase[npos2 + j] == '"') { j++; while(phrase[npos2 + j] != '"') j++; }
					j++;
					}
				j++;
				rcs += phrase.Substring(npos2, j);
				npos2 = npos2 + j;
				}
			else if(phrase[npos2] == '$')
				{
				if (phrase[npos2 + 1] == ')') 
					{
					level--;
					npos2 = npos2 + 2;
					while(npos2 < phrase.Length && phrase[npos2] != ' ')
						npos2++;
					if(level == 0) break;
					}
				else if (phrase[npos2 + 1] == '(') 
					{
					// Nested constraints only change the level, and their names are skipped.
					level++;
					/* ignore this variable constraint */
					npos2 = npos2 + 2;
					while(npos2 < phrase.Length && phrase[npos2] != ' ')
						npos2++;
					}
				}
			}
		/* rcs contains the risky constraint */
		string[] constraints = Dictionary.ParseSequenceOfSymbols(rcs);
		if(constraints == null || constraints.Length == 0)
			{
			e = "*Invalid constraint " + rcs + "*";
			}
		else
			{
			/* Does the input string match this grammar output? */
			string inputstring = (string) hvariables[variablename];
			string[] inputs = null;
			bool defined = true;

			if(inputstring == null) 
				{
				bool blemma = true;
				for(int k = 0; k < constraints.Length; k++)
					{
					if(!Dictionary.IsALexeme(constraints[k]))
						{ 
						blemma = false;
						break;
						}
					}
				// An unset variable whose constraints are all lexemes is checked against the
				// constraints themselves. Nothing is stored in hvariables.
				if(blemma) 
					{
					inputs = constraints;
					}
				else 
					{
					/* If not a lexeme symbol, can't compute it */
					e = "*Variable $" + variablename + " is undefined*";
					defined = false;
					}
				}
			else
				{
				inputs = Dictionary.ParseSequenceOfSymbols(inputstring);
				}

			if(defined)
				{
				if(inputs == null || inputs.Length == 0)
					{
					e = "*Invalid lexeme " + inputstring + "*";
					}
				else
					{
					/* Do the two sequences match ? */
					if(inputs.Length != constraints.Length)
						{
						// Different symbol counts reject this alternative.
						return null;
						}

					/* If multiple words, do not compute the derivations */
					if(inputs.Length > 1)
						{
						/* Do all pairs of words match? */
						for(int k = 0; k < inputs.Length; k++)
							{
							string input = inputs[k];
							if(input == null || input == "")
								{
								e = "*Invalid lexeme*";
								break;
								}
							string constr = constraints[k];
							if(constr == null || constr == "")
								{
								e = "*Invalid constraint*";
								break;
								}

							Dictionary.ParseSymbol(input, out string lexeme2, out string lemma2, out string analysis2, out string[] features2, out bool unused2);
							if(formGrammar.Grammar.MatchLexeme(lexeme2, lemma2, analysis2, features2, constr))
								{
								if(getLexemes) 
									{
									if(e == "") e = input;
									else e += input;
									}
								else
									{
									if(e == "") e = lexeme2;
									else e = e + " " + lexeme2;
									}
								}
							else
								{
								return null;
								}
							}
						}
					else
						{
						string input = inputs[0];
						if(input == null || input == "")
							{
							e = "*Invalid lexeme*";
							}
						else
							{
							string constr = constraints[0];
							if(constr == null || constr == "")
								{
								e = "*Invalid constraint*";
								}
							else
								{
								npos = npos2;
								Dictionary.ParseSymbol(input, out string lexeme3, out string lemma3, out string analysis3, out string[] features3, out bool unused4);
								if(formGrammar.Grammar.MatchLexeme(lexeme3, lemma3, analysis3, features3, constr))
									{
									if(getLexemes) 
										{
										if(e == "") e = input;
										else e += input;
										}
									else
										{
										if(e == "") e = lexeme3;
										else e = e + " " + lexeme3;
										}
									}
								else if(Dictionary.IsALexeme(constr))
									{
									e = "*No match*";
									}
								else
									{
									/* if no match, try with derivations */
									string[] equiv = engine.ComputeDerivations(input, constr.Substring(1, constr.Length-2));
									if(equiv == null || equiv.Length == 0)
										{
										e = "*Cannot compute " + constr + "*";
										}
									else
										{
										aList = new ArrayList();
										// The rest of the phrase is worked out once, with the
										// unchanged table, and joined to every derivation; a
										// failed rest makes the whole call fail.
										ArrayList als = ReplaceVariablesWithValuesInInput(phrase, npos, hvariables, getLexemes);
										if (als == null)
											return null;

										/* Loop for all possible matches */
										foreach(string derivation in equiv)
											{
											// With getLexemes the derivation symbol is kept;
											// otherwise ParseSymbol reduces it to its lexeme.
											StringBuilder sb;
											if(getLexemes) 
												{
												sb = new StringBuilder(derivation);
												}
											else 
												{
												Dictionary.ParseSymbol(derivation, out string lexeme4, out string lemma4, out string analysis4, out string[] unused5, out bool unused6);
												sb = new StringBuilder(lexeme4);
												}
											/* Append the rest of the phrase */
											foreach(string var in als)
												{
												StringBuilder sbv = new StringBuilder(sb.ToString());
												sbv.Append(var);
												aList.Add(sbv.ToString());
												}
											}
										return aList;
										}
									}
								}
							}
						}
					}
				}
			}
		npos = npos2;
		}

	/* It is a variable $X 
	*/
	else
		{
		int npos2 = ipos + 1;
		int j = 0;
		while(npos2 + j < phrase.Length && phrase[npos2 + j] != ' ' && 
			phrase[npos2 + j] != '#' && phrase[npos2 + j] != '=' && phrase[npos2 + j] != '!')
			j++;
		string variablename = phrase.Substring(npos2, j);
		npos2 = npos2 + j;
		string value = (string) hvariables[variablename];
		// An undefined plain variable contributes empty text rather than error text.
		if(value == null)
			{
			e = "";
			}
		else if(getLexemes)
			{
			e = value;
			}
		else
			{
			// Only symbols written as <...> add text: the lexeme when ParseDELAF accepts the inner
			// text, otherwise the symbol itself. A first symbol without brackets leaves e null,
			// which counts as empty when concatenated.
			string[] aV = Dictionary.ParseSequenceOfSymbols(value);
			if(aV[0] != null && aV[0] != "")
				{
				if(aV[0][0] == '<' && aV[0][aV[0].Length-1] == '>')
					{
					if(Dictionary.ParseDELAF(aV[0].Substring(1, aV[0].Length -2), out string lexeme0, out string lemma0, out string analysis0))
						e = lexeme0;
					else 
						e = aV[0];
					}
				}
			else 
				{
				e = "";
				}
			// Each later bracketed symbol is added after a space. An empty symbol resets e to
			// empty.
			for(int i0 = 1; i0 < aV.Length; i0++)
				{
				if(aV[i0] != null && aV[i0] != "")
					{
					if(aV[i0][0] == '<' && aV[i0][aV[i0].Length-1] == '>')
						{
						if(Dictionary.ParseDELAF(aV[i0].Substring(1, aV[i0].Length -2), out string lexeme11, out string lemma11, out string analysis11))
							e = e + " " + lexeme11;
						else 
							e = e + " " + aV[i0];
						}
					}
				else 
					{
					e = "";
					}
				}
			}
		npos = npos2;
		}

	// The rest is substituted first, and e is then put in front of each alternative.
	ArrayList als2 = ReplaceVariablesWithValuesInInput(phrase, npos, hvariables, getLexemes);
	if(als2 == null)
		return null;

	result = new ArrayList();
	foreach(string rest in als2)
		{
		StringBuilder sb = new StringBuilder(e);
		sb.Append(rest);
		result.Add(sb.ToString());
		}
return result;
}

/// <summary> Replaces the variables of a grammar output with their values</summary>
private ArrayList ReplaceVariablesWithValuesInOutput(string phrase, int ipos, Hashtable hvariables, bool getLexemes)
{
if(phrase == null || phrase == "")
	{
	return null;
	}
// Past the end, null is returned instead of a list holding one empty string.
if(ipos >= phrase.Length)
	{
	return null;
	}

ArrayList aList = null;
ArrayList result = null;
string e = null;
int npos = 0;
// support using \ to indicate characters that follow
if(phrase[ipos] == '\\')
	{
	// A backslash and the character after it are copied together.
	e = phrase.Substring(ipos, 2);
	npos = ipos + 2;
	}
else if(phrase[ipos] != '$')
	{
	e = phrase.Substring(ipos, 1);
	npos = ipos + 1;
	}

	/* It is a variable constraint $( ... ) 
	*/
	else if(phrase[ipos + 1] == '(')
		{
		// The constraint is read exactly as in the input variant, with nested constraint names
		// skipped.
		int npos2 = ipos + 2;
		int j = 0;
		while (npos2 + j < phrase.Length && phrase[npos2 + j] != ' ') j++;
		string variablename = phrase.Substring(npos2, j);
		npos2 = npos2 + j;
		/* Read the risky constraint */
		string rcs = ""; // risky constraint string
		int level = 1;
		while(npos2 < phrase.Length)
			{
			/* Skip inner constraints */
			for(j = 0; npos2 + j < phrase.Length && phrase[npos2 + j] != '<' && phrase[npos2 + j] != '$'; j++) ;
			if(npos2 + j >= phrase.Length)
				{
				rcs += phrase.Substring(npos2);
				npos2 = phrase.Length;
				break;
				}
			if(j > 0) 
				{
				rcs += phrase.Substring(npos2, j);
				npos2 = npos2 + j;
				}
			else if(phrase[npos2] == '<')
				{
				/* parcourir la contrainte */
				j = 1;
				while(npos2 + j < phrase.Length && phrase[npos2 + j] != '>')
					{
					if(phrase[npos2 + j] == '<') { j++; while(phrase[npos2 + j] != '>') j++; }
					else if(phrase[npos2 + j] == '"') { j++; while(phrase[npos2 + j] != '"') j++; }
					j++;
					}
				j++;
				rcs += phrase.Substring(npos2, j);
				npos2 = npos2 + j;
				}
			else if(phrase[npos2] == '$')
				{
				if (phrase[npos2 + 1] == ')') 
					{
					level--;
					npos2 = npos2 + 2;
					while(npos2 < phrase.Length && phrase[npos2] != ' ')
						npos2++;
					if(level == 0) break;
					}
				else if (phrase[npos2 + 1] == '(') 
					{
					level++;
					/* ignore this variable constraint */
					npos2 = npos2 + 2;
					while(npos2 < phrase.Length && phrase[npos2] != ' ')
						npos2++;
					}
				}
			}
		/* rcs contains the risky constraint */
		string[] constraints = Dictionary.ParseSequenceOfSymbols(rcs);
		if(constraints == null || constraints.Length == 0)
			{
			e = "*Invalid constraint " + rcs + "*";
			}
		else
			{
			string inputstring = (string) hvariables[variablename];
			// A variable with no value yields error text, even when its constraint is made of
			// lexemes.
			if(inputstring == null)
				{
				e = "*Variable $" + variablename + " is undefined*";
				}
			else
				{
				string[] inputs = Dictionary.ParseSequenceOfSymbols(inputstring);
				if(inputs == null || inputs.Length == 0)
					{
					e = "*Invalid lexeme " + inputstring + "*";
					}
				else
					{
					/* Do the two sequences match ? */
					if(inputs.Length != constraints.Length)
						{
						// Different symbol counts, or a failed word in a multi-word value, make
						// the call return null.
						return null;
						}

					if(inputs.Length > 1)
						{
						/* Do all pairs of words match? */
						for(int k = 0; k < inputs.Length; k++)
							{
							string input = inputs[k];
							if(input == null || input == "")
								{
								e = "*Invalid lexeme*";
								break;
								}
							string constr = constraints[k];
							if(constr == null || constr == "")
								{
								e = "*Invalid constraint*";
								break;
								}

							Dictionary.ParseSymbol(input, out string lexeme2, out string lemma2, out string analysis2, out string[] features2, out bool unused2);
							if(formGrammar.Grammar.MatchLexeme(lexeme2, lemma2, analysis2, features2, constr))
								{
								if(getLexemes) 
									{
									if(e == "") e = input;
									else e += input;
									}
								else
									{
									if(e == "") e = lexeme2;
									else e = e + " " + lexeme2;
									}
								}
							else
								{
								return null;
								}
							}
						}
					else
						{
						string input = inputs[0];
						if(input == null || input == "")
							{
							e = "*Invalid lexeme*";
							}
						else
							{
							string constr = constraints[0];
							if(constr == null || constr == "")
								{
								e = "*Invalid constraint*";
								}
							else
								{
								Dictionary.ParseSymbol(input, out string lexeme3, out string lemma3, out string analysis3, out string[] features3, out bool unused4);
								if(formGrammar.Grammar.MatchLexeme(lexeme3, lemma3, analysis3, features3, constr))
									{
									if(getLexemes) 
										{
										if(e == "") e = input;
										else e += input;
										}
									else
										{
										if(e == "") e = lexeme3;
										else e = e + " " + lexeme3;
										}
									}
								else
									{
									/* if no match, try with derivations */
									string[] equiv = engine.ComputeDerivations(input, constr.Substring(1, constr.Length-2));
									// A failed single-word match always goes to derivations,
									// whether or not the constraint is a lexeme.
									if(equiv == null || equiv.Length == 0)
										{
										e = "*Cannot derive lexeme " + input + "*";
										}
									else
										{
										npos = npos2;
										aList = new ArrayList();
										// The rest is worked out once. A null rest leaves each
										// derivation on its own, and otherwise each derivation is
										// joined with every alternative of the rest.
										ArrayList rest = ReplaceVariablesWithValuesInOutput(phrase, npos, hvariables, getLexemes);

										/* Loop for all possible matches */
										foreach(string derivation in equiv)
											{
											StringBuilder sb;
											if(getLexemes) 
												{
												sb = new StringBuilder(derivation);
												}
											else 
												{
												Dictionary.ParseSymbol(derivation, out string lexeme4, out string lemma4, out string analysis4, out string[] unused5, out bool unused6);
												sb = new StringBuilder(lexeme4);
												}
											/* Append the rest of the output */
											if(rest == null)
												{
												aList.Add(sb.ToString());
												}
											else 
												{
												foreach(string var in rest)
													{
													StringBuilder sbv = new StringBuilder(sb.ToString());
													sbv.Append(var);
													aList.Add(sbv.ToString());
													}
												}
											}
										return aList;
										}
									}
								}
							}
						}
					}
				}
			}
		npos = npos2;
		}

	/* It is a variable $X 
	*/
	else
		{
		int npos2 = ipos + 1;
		int j = 0;
		while(npos2 + j < phrase.Length && phrase[npos2 + j] != ' ' && 
			phrase[npos2 + j] != '#' && phrase[npos2 + j] != '=' && phrase[npos2 + j] != '!')
			j++;
		string variablename = phrase.Substring(npos2, j);
		npos2 = npos2 + j;
		// An undefined variable gives empty text; defined values are reduced as in the input
		// variant when lexemes are not wanted.
		string value = (string) hvariables[variablename];
		if(value == null)
			{
			e = "";
			}
		else if(getLexemes)
			{
			e = value;
			}
		else
			{
			string[] aV = Dictionary.ParseSequenceOfSymbols(value);
			if(aV[0] != null && aV[0] != "")
				{
				if(aV[0][0] == '<' && aV[0][aV[0].Length-1] == '>')
					{
					if(Dictionary.ParseDELAF(aV[0].Substring(1, aV[0].Length -2), out string lexeme0, out string lemma0, out string analysis0))
						e = lexeme0;
					else 
						e = aV[0];
					}
				}
			else 
				{
				e = "";
				}
			for(int i0 = 1; i0 < aV.Length; i0++)
				{
				if(aV[i0] != null && aV[i0] != "")
					{
					if(aV[i0][0] == '<' && aV[i0][aV[i0].Length-1] == '>')
						{
						if(Dictionary.ParseDELAF(aV[i0].Substring(1, aV[i0].Length -2), out string lexeme11, out string lemma11, out string analysis11))
							e = e + " " + lexeme11;
						else 
							e = e + " " + aV[i0];
						}
					}
				else 
					{
					e = "";
					}
				}
			}
		npos = npos2;
		}

	result = new ArrayList();
	// A null rest yields e alone. The recursion returns null at the end of the phrase and also
	// when a match fails further on.
	ArrayList rest2 = ReplaceVariablesWithValuesInOutput(phrase, npos, hvariables, getLexemes);
	/* No variable left in phrase */
	if(rest2 == null)
		result.Add(e);
	else
		{
		foreach(string s in rest2)
			{
			StringBuilder sb = new StringBuilder(e);
			sb.Append(s);
			result.Add(sb.ToString());
			}
		}
return result;
}

/// <summary>
/// Checks the output against the filter. A constraint starting with '+' must appear in the output,
/// and any other constraint, after its first character, must not. The test is an ordinal substring
/// search, so "Neg" is also found inside a longer feature name. Example: for ["+Passive","-Neg"],
/// an output containing "+Passive" and no "Neg" passes, while one containing "Neg" fails.
/// </summary>
private bool AreFeaturesCompatible(string grammaroutput, string[] constraints)
{
foreach(string s in constraints)
	{
	bool required = s[0] == '+';
	bool present = grammaroutput.IndexOf(s.Substring(1), 0, StringComparison.Ordinal) != -1;
	// The check passes when a required feature is present or when a forbidden feature is absent.
	if(!(present & required))
		{
		if (present || required) return false;
		}
	}
return true;
}

#region GraphMenu
/// <summary>
/// Runs the whole transformation for the phrase in tbText and opens the result as a dictionary
/// window. Only syntactic grammars produce entries; with any other type the method ends without
/// output.
/// </summary>
private void bParaphrases_Click(object sender, EventArgs e)
{
// With no time limit, stoptime stays at DateTime.MaxValue.
DateTime stoptime = DateTime.MaxValue;
if(cbStop.Checked)
	{
	try
		{
		// If the text is not an integer, nothing is produced, so that the limit is not
		// silently removed.
		int i = int.Parse(tbTime.Text);
		stoptime = DateTime.Now;
		stoptime = stoptime.AddSeconds(i);
		}
	catch{ MessageBox.Show("Invalid time limit: " + tbTime.Text, "NooJ"); return; }
	}

/* Use the grammar already loaded in the grammar window */
Grammar G = formGrammar.Grammar;
// The grammar must already be loaded in the grammar window.
if(G == null)
	{
	MessageBox.Show("Cannot load grammar");
	return;
	}
// constraints stays null under "Perform All Transformations", and then no feature filter is
// applied to the outputs.
string[] constraints = null;
if(rbConstructOne.Checked)
	{
	constraints = Dictionary.splitallfeatureswithplusorminus(tbFilter.Text);
	if(constraints == null || constraints.Length == 0)
		{
		MessageBox.Show("Invalid list of transformed phrases' constraints");
		return;
		}
	}

// Dictionaries and syntactic grammars are chosen per language, from the preferences keyed by the
// language's IsoName.
if(!engine.LoadResources((ArrayList)formMain.preferences.ldic[engine.Lan.IsoName], (ArrayList)formMain.preferences.lsyn[engine.Lan.IsoName], true, out string cerr))
	{
	MessageBox.Show(cerr, "NooJ cannot load linguistic resources");
	return;
	}

#region Optimized graph is faster: always use this optimized version
/*************************************************************************************************
* optimize the grammar and generate all transformed phrases with the optimized grammar
***************************************************************************************************/
string fstfile = Path.Combine(Path.GetDirectoryName(formGrammar.FullName), Path.GetFileNameWithoutExtension(formGrammar.FullName) + ".sft");
// The optimized .sft file sits next to the grammar. It is reused when its last write time is at
// least the grammar's; otherwise it is rebuilt and saved.
if(File.Exists(fstfile))
	{
	/* must load the FST if its timestamp is more recent than grammar itself */
	DateTime dti = File.GetLastWriteTimeUtc(fstfile);
	DateTime dtt = File.GetLastWriteTimeUtc(formGrammar.FullName);
	if(DateTime.Compare(dti, dtt) >= 0)
		{
		// From here on, G is the grammar loaded from the .sft file. formGrammar.Grammar is still
		// used for MatchLexeme and for the dictionary's language.
		G = Grammar.LoadFSTGrammar(fstfile, engine, G.GramType, false, G.ILanguage, out cerr);
		if(cerr != null)
			{
			MessageBox.Show("Cannot load optimized grammar " + fstfile + ": " + cerr);
			return;
			}
		}
	else
		{
		/* optimize the grammar in memory first, then save it on the disk */
		G.OptimizeGrammar();
		// The optimized grammar is saved so that later runs can load it.
		G.SaveFSTGrammar(fstfile, true, out cerr);
		if(cerr != null)
			{
			MessageBox.Show("Cannot save optimized grammar " + fstfile + ": " + cerr);
			return;
			}
		}
	}
else
	{
	/* optimize the grammar in memory first, then save it on the disk */
	G.OptimizeGrammar();
	G.SaveFSTGrammar(fstfile, true, out cerr);
	if(cerr != null)
		{
		MessageBox.Show("Cannot save optimized grammar " + fstfile + ": " + cerr);
		return;
		}
	}
#endregion Optimized graph is faster: always use this optimized version
// A phrase that is empty after trimming stops the run.
string phrase = tbText.Text;
phrase = phrase.Trim();
if(phrase.Length == 0)
	{
	MessageBox.Show("Cannot read phrase to parse");
	return;
	}
if(G.GramType == GramType.SYNTAX)
	{
	// The phrase is wrapped in an Ntext so that the engine can delimit, tokenize and annotate it
	// like a text.
	Ntext nt = new Ntext(engine.Lan.IsoName);
	nt.buffer = phrase;
	nt.mft = engine.Delimit(nt);
	Hashtable hTokenTexts = new Hashtable();
	nt.annotations = new ArrayList();
	// On a tokenizer error the partial annotation structures are cleared before returning.
	if(!engine.Tokenize(null, nt, nt.annotations, hTokenTexts, out cerr))
		{
		MessageBox.Show(cerr, "NooJ Tokenizer Error");
		nt.annotations = null;
		nt.hLexemes = null;
		nt.hUnknowns = null;
		return;
		}
	hTokenTexts = null;
	/* Now, apply syntactic dictionaries to default annotations */
	nt.hPhrases = new Hashtable();
	nt.aColors = new ArrayList();

	/* 1. We must first apply all syntactic grammars to annotations */
	bool bchanged;
	// Syntactic grammars run in mode 0, then CleanupTAS runs, then they run again in mode 1. A
	// failure with no error message returns silently after clearing hPhrases and aColors.
	if(engine.synGrms != null && engine.synGrms.Count > 0)
		{
		bool bok = engine.ApplyAllGrammars(null, null, nt, nt.annotations, 0, out cerr, out bchanged);
		if(!bok && cerr != null)
			{
			MessageBox.Show(cerr, "NooJ Syntactic Parsing Error");
			return;
			}
		else if(!bok)
			{
			nt.hPhrases = null;
			nt.aColors = null;
			return;
			}
		}

	/* 2. Disambiguation */
	nt.CleanupTAS(nt.annotations);

	/* 3. Apply syntactic grammars in mode 1 */
	if(engine.synGrms != null && engine.synGrms.Count > 0)
		{
		bool bok = engine.ApplyAllGrammars(null, null, nt, nt.annotations, 1, out cerr, out bchanged);
		if(!bok && cerr != null)
			{
			MessageBox.Show(cerr, "NooJ Syntactic Parsing Error");
			return;
			}
		else if(!bok)
			{
			nt.hPhrases = null;
			nt.aColors = null;
			return;
			}
		}

	/* OK syntactic parsing is ready */
	Gram gtLocated = (Gram)G.Grams["Main"];
	// The grammar must have a Main graph with at least two states, or nothing can be matched.
	if(gtLocated == null || gtLocated.States == null || gtLocated.States.Count< 2)
		{
		MessageBox.Show("Grammar " + G.FullName + " has no Main graph", "NooJ: no main graph in grammar");
		return;
		}
	ArrayList ends, positiontraces, outputtraces, variabletraces;

	// The delimiter position is reset before matching.
	nt.mft.lasttunb = 0;

	G.engine = engine; // important when loading FST grammars..
	// CheckSyntaxMatch returns the number of matches; zero means no match, and a positive count
	// means ends, positiontraces, outputtraces and variabletraces hold one entry per match at the same
	// index.
	int nmatches = G.CheckSyntaxMatch(phrase, nt.mft, nt.annotations, gtLocated, out ends, out positiontraces, out outputtraces, out variabletraces, true);
	if(nmatches == 0)
		{
		MessageBox.Show("Sequence does not match grammar (see Debug)");
		return;
		}
	if(nmatches > 0)
		{
		/* remove the matches that do not cover the whole phrase */
		for(int ix = 0; ix < ends.Count;)
			{
			// Each entry of ends is the end position of its match; a match that ends before
			// phrase.Length covers only a prefix of the phrase.
			int j = (int) ends[ix];
			// ix only advances when a match is kept, because RemoveAt shifts the next match into
			// the same index. The four trace lists are removed from together so they stay aligned.
			if(j < phrase.Length)
				{
				ends.RemoveAt(ix);
				positiontraces.RemoveAt(ix);
				outputtraces.RemoveAt(ix);
				variabletraces.RemoveAt(ix);
				}
			else
				{
				/* if there remain constraints */
				if(Dictionary.IsThereALexicalConstraint((ArrayList)outputtraces[ix]))
					{
					// Matches whose outputs carry lexical constraints are checked with
					// New_ProcessConstraints, starting from one empty variable table; matches that
					// fail are removed.
					int cpos = 0;
					/* ensure that constraints in variables are valid */
					ArrayList cal = null;
					ArrayList gv = new ArrayList();
					gv.Add(new Hashtable());
					if(!engine.New_ProcessConstraints(phrase, nt.mft, nt.annotations, 1, G, (ArrayList)positiontraces[ix], j,
						(ArrayList)variabletraces[ix], cpos, (ArrayList)outputtraces[ix], out cal, ref gv, 0, out cerr))
						{
						ends.RemoveAt(ix);
						positiontraces.RemoveAt(ix);
						variabletraces.RemoveAt(ix);
						outputtraces.RemoveAt(ix);
						continue;
						}
					}
				ix++;
				}
			}
		// After filtering, nmatches holds the number of surviving matches, so the check below also
		// catches the case where every match was removed.
		nmatches = ends.Count;
		}
	if(nmatches == 0)
		{
		MessageBox.Show("Sequence does not match grammar constraints\r(use debugger)");
		return;
		}

	// Unless "display constraint failures" is checked, phrases whose text contains '*' error
	// markers are left out.
	bool hidefailures = (!cbConstraint.Checked);
	// missingsome is cleared before generation so that the warning at the end reflects this run
	// only.
	gtLocated.missingsome = false;

	StreamWriter gsw = null;
	int ngenerated = 0;
	// The result is a flat list that alternates a generated output and its constraint string,
	// which is why the loop below reads two items and steps by 2.
	ArrayList gvOutputAndConstraints = gtLocated.GenerateParaphrases(formMain, /* true, iLevel */ 0, /* million*/ 1, G.Grams, stoptime, GramType.SYNTAX, engine.Lan, true, gsw, ref ngenerated);
	if(gvOutputAndConstraints == null)
		{
		/* already displayed the error in "Debug" */
		MessageBox.Show("Cannot generate the language");
		return;
		}

	engine.HashForms = null;
	/* loop on the matches of the original phrase while computing transformed phrases */
	ArrayList alpairs = new ArrayList();
	// Every surviving match is combined with every generated output, and alpairs collects the
	// results.
	foreach(ArrayList variabletrace in variabletraces)
		{
		/* Store variables in the hash */
		Hashtable hcst = null;

		int ifollow;
		// Only the table is used; the returned text is not needed.
		StoreVariablesInHash(variabletrace, 0, /* topmost */ true, out ifollow, out hcst);
		int i = 0;
		while(i < gvOutputAndConstraints.Count)
			{
			string szOutput = (string) gvOutputAndConstraints[i];
			string szConstraint = (string) gvOutputAndConstraints[i+1];
			ArrayList gvLocalCop = new ArrayList();
			// Each output gets a fresh clone of the match's table, because the substitution can
			// write fixed values into the table it receives. Without the clone, those values would
			// leak into the next output.
			Hashtable hlocalscopy = (Hashtable) hcst.Clone();
			gvLocalCop.Add(hlocalscopy);
			// gvLocalCop is replaced by the out parameter; its entries stay aligned with
			// localphrases, so index ss in both refers to the same phrase and variable table.
			ArrayList localphrases = ReplaceVariablesWithValuesInInput(szOutput, 0, hlocalscopy, out gvLocalCop, cbLexemes.Checked);
			if(localphrases != null)
				{
				ArrayList localres;
				for(int ss = 0; ss < localphrases.Count; ss++)
					{
					string more = (string) localphrases[ss];
					Hashtable hh = (Hashtable) gvLocalCop[ss];
					// The constraint string is checked with the table that produced this phrase.
					// On success it gives the annotations to substitute.
					if(engine.New_ProcessConstraintsInStringForTransformed(szConstraint, hh, 0, G, out localres, out cerr))
						{
						foreach(string outp in localres)
							{
							ArrayList ha = ReplaceVariablesWithValuesInOutput(outp, 0, hh, cbLexemes.Checked);
							// When the annotation yields nothing, the phrase is kept with an empty
							// annotation, which later becomes NOANALYSIS.
							if(ha == null || ha.Count == 0)
								{
								alpairs.Add(more);
								alpairs.Add("");
								}
							else
								{
								foreach(string outspeech in ha)
									{
									if(!hidefailures || more.IndexOf("*") == -1)
										{
										/* select on the features of each output */
										if(constraints == null || AreFeaturesCompatible(outspeech, constraints))
											{
			
											alpairs.Add(more);
											// The annotation goes through ONCERemove and loses a
											// leading '+' before it is stored.
											string zs = Dictionary.ONCERemove(outspeech);
											if(zs != "")
												{
												if(zs[0] == '+') alpairs.Add(zs.Substring(1));
												else alpairs.Add(zs);
												}
											else alpairs.Add("");
											}
										}
									}
								}
							}
						}
					else
						{
						// Failed constraints are shown only when the checkbox is set. They become
						// lines starting with '#', with the engine's message unless the phrase
						// already holds an error marker.
						if(cbConstraint.Checked)
							{
							if(more.IndexOf("*") != -1)
								{
								alpairs.Add("# " + more);
								alpairs.Add("");
								}
							else
								{
								alpairs.Add("# " + cerr + " in: " + more);
								alpairs.Add("");
								}
							}
						}
					}
				}
			i += 2;
			}
		}

	FormDictionary fd;
	// The dictionary window uses the language of the grammar window's grammar, and its layout is
	// suspended while the text is appended.
	fd = new FormDictionary(formMain, formGrammar.Grammar.ILanguage);
	fd.rtbText.SuspendLayout();
	fd.InitLoad();

	StringBuilder sb = new StringBuilder();
	// alpairs holds a phrase at each even index and its annotation at the next index.
	for(int i = 0; i < alpairs.Count; i+= 2)
		{
		string txtgram = (string) alpairs[i];
		txtgram = txtgram.Trim();
		if(txtgram != "")
			{
			// Creating the lexicon!: replace commas by protected commas
			for(int j = 0; j < txtgram.Length; j++)
				{
				// Commas and double quotes in the phrase are escaped with a backslash, so they are
				// not read as field separators of the entry.
				if(txtgram[j] == ',' || txtgram[j] == '"')
					sb.Append("\\");
				else if(Char.IsWhiteSpace(txtgram[j])) // multi-lexical unit => into a form
					{
					// Runs of whitespace become one space. The check reads the shared builder, so
					// after a newline the first space of the next phrase is still written.
					if(sb.Length > 0 && sb[sb.Length - 1] == ' ') continue; // we check if there is already a space at the end of the raw phrase
					sb.Append(" ");
					continue;
					}
				sb.Append(txtgram[j]);
				}
			// Lines starting with '#' are written without an annotation.
			if(txtgram[0] == '#')
				sb.Append("\n");
			else
				{
				string info = (string) alpairs[i+1];
				if(info == null || info == "")
					sb.Append(",NOANALYSIS\n");
				else 
					{
					sb.Append(",");
					// A single annotation keeps only its root information, without the outer
					// brackets. Example: the phrase "le chat, noir" with "<N+Hum>" becomes "le
					// chat\, noir,N+Hum".
					if(IsASingleAnnotation(info))
						{
						sb.Append(RemoveAllStructureButRoot(info));
						}
					else
						sb.Append(info);
					sb.Append("\n");
					}
				}
			}
		}

	fd.rtbText.AppendText("#\n");
	fd.rtbText.AppendText("# Dictionary generated automatically\n");
	fd.rtbText.AppendText("#\n");
	fd.rtbText.AppendText(sb.ToString());
	// The entry count shown is taken from the text after all lines are appended.
	fd.Label.Text = LabDico.Count(fd.rtbText).ToString() + " entries.";
	// The dictionary is named after the grammar and saved in the grammar's folder before the
	// window is shown.
	fd.FullName = Path.Combine(Path.GetDirectoryName(formGrammar.FullName), Path.GetFileNameWithoutExtension(formGrammar.FullName) + ".dic");
	fd.Save();
  	fd.Show();
	fd.rtbText.ResumeLayout();
	// Set during generation when not all outputs could be produced.
	if(gtLocated.missingsome)
		MessageBox.Show("Could not generate all the paraphrases (maybe an infinite loop?)", "NooJ");
	}
return;
}
#endregion GraphMenu
private void tbText_KeyPress(object sender, KeyPressEventArgs e)
{
// Pressing Enter in the phrase box runs the same generation as the button.
if(e.KeyChar == '\r')
	{
	bParaphrases_Click(sender, e);
	}	
}

private void rbConstructOne_CheckedChanged(object sender, EventArgs e)
{
// The filter box is editable only while a named transformation is selected, and it is focused with
// its text selected.
tbFilter.Enabled = rbConstructOne.Checked;
if(rbConstructOne.Checked)
	{
	tbFilter.SelectAll();
	tbFilter.Focus();
	}
}

private void FormTransformation_FormClosing(object sender, FormClosingEventArgs e)
{
// The window is really closed only when its grammar window is closing. Otherwise closing just
// hides it, so the window and its engine stay available.
if(formGrammar != null && formGrammar.BeingClosed)
	{
	e.Cancel = false;
	return;
	}
e.Cancel = true;
Hide();
}

private void cbStop_CheckedChanged(object sender, EventArgs e)
{
// The seconds box and its label are usable only while the time limit is checked.
lTime.Enabled = cbStop.Checked;
tbTime.Enabled = cbStop.Checked;
}
#region Windows Form Designer generated code

/// <summary>
/// Controls created by InitializeComponent; components owns notifyIcon1 and is disposed with the
/// form.
/// </summary>
private System.ComponentModel.IContainer components;
private System.Windows.Forms.Button bParaphrases;
private System.Windows.Forms.TextBox tbText;
private System.Windows.Forms.NotifyIcon notifyIcon1;
private System.Windows.Forms.CheckBox cbLexemes;
private System.Windows.Forms.Label label1;
private System.Windows.Forms.TextBox tbFilter;
private System.Windows.Forms.RadioButton rbConstructOne;
private System.Windows.Forms.RadioButton rbConstructAll;
private System.Windows.Forms.GroupBox groupBox1;
private System.Windows.Forms.CheckBox cbConstraint;
private System.Windows.Forms.CheckBox cbStop;
private System.Windows.Forms.TextBox tbTime;
private System.Windows.Forms.Label lTime;
private System.Windows.Forms.Label lFullname;

/// <summary>
/// Disposes the designer container before the base form.
/// </summary>
protected override void Dispose(bool disposing)
{
if(disposing && components != null)
	{
	components.Dispose();
	}
base.Dispose(disposing);
}

/// <summary>
/// Designer layout. At start "Perform All Transformations" is selected, the filter box is disabled
/// with "+Passive-Neg", and the time limit of 5 seconds is disabled.
/// </summary>
private void InitializeComponent()
{
this.components = new System.ComponentModel.Container();
this.cbLexemes = new System.Windows.Forms.CheckBox();
this.bParaphrases = new System.Windows.Forms.Button();
this.tbText = new System.Windows.Forms.TextBox();
this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
this.label1 = new System.Windows.Forms.Label();
this.tbFilter = new System.Windows.Forms.TextBox();
this.rbConstructOne = new System.Windows.Forms.RadioButton();
this.rbConstructAll = new System.Windows.Forms.RadioButton();
this.groupBox1 = new System.Windows.Forms.GroupBox();
this.cbConstraint = new System.Windows.Forms.CheckBox();
this.cbStop = new System.Windows.Forms.CheckBox();
this.tbTime = new System.Windows.Forms.TextBox();
this.lTime = new System.Windows.Forms.Label();
this.lFullname = new System.Windows.Forms.Label();
this.groupBox1.SuspendLayout();
this.SuspendLayout();
// 
// cbLexemes
// 
this.cbLexemes.AutoSize = true;
this.cbLexemes.Location = new System.Drawing.Point(18, 229);
this.cbLexemes.Name = "cbLexemes";
this.cbLexemes.Size = new System.Drawing.Size(99, 17);
this.cbLexemes.TabIndex = 2;
this.cbLexemes.Text = "display lexemes";
this.cbLexemes.UseVisualStyleBackColor = true;
// 
// bParaphrases
// 
this.bParaphrases.Location = new System.Drawing.Point(185, 229);
this.bParaphrases.Name = "bParaphrases";
this.bParaphrases.Size = new System.Drawing.Size(172, 49);
this.bParaphrases.TabIndex = 1;
this.bParaphrases.Text = "Produce Transformed Phrases";
this.bParaphrases.UseVisualStyleBackColor = true;
this.bParaphrases.Click += new System.EventHandler(this.bParaphrases_Click);
// 
// tbText
// 
this.tbText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
this.tbText.Location = new System.Drawing.Point(18, 53);
this.tbText.Name = "tbText";
this.tbText.Size = new System.Drawing.Size(339, 20);
this.tbText.TabIndex = 0;
this.tbText.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.tbText_KeyPress);
// 
// notifyIcon1
// 
this.notifyIcon1.Text = "notifyIcon1";
this.notifyIcon1.Visible = true;
// 
// label1
// 
this.label1.AutoSize = true;
this.label1.Location = new System.Drawing.Point(18, 33);
this.label1.Name = "label1";
this.label1.Size = new System.Drawing.Size(120, 13);
this.label1.TabIndex = 3;
this.label1.Text = "Enter a phrase to parse:";
// 
// tbFilter
// 
this.tbFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
this.tbFilter.Enabled = false;
this.tbFilter.Location = new System.Drawing.Point(36, 42);
this.tbFilter.Name = "tbFilter";
this.tbFilter.Size = new System.Drawing.Size(279, 20);
this.tbFilter.TabIndex = 4;
this.tbFilter.Text = "+Passive-Neg";
// 
// rbConstructOne
// 
this.rbConstructOne.AutoSize = true;
this.rbConstructOne.Location = new System.Drawing.Point(17, 22);
this.rbConstructOne.Name = "rbConstructOne";
this.rbConstructOne.Size = new System.Drawing.Size(131, 17);
this.rbConstructOne.TabIndex = 6;
this.rbConstructOne.Text = "Name a transformation";
this.rbConstructOne.UseVisualStyleBackColor = true;
this.rbConstructOne.CheckedChanged += new System.EventHandler(this.rbConstructOne_CheckedChanged);
// 
// rbConstructAll
// 
this.rbConstructAll.AutoSize = true;
this.rbConstructAll.Checked = true;
this.rbConstructAll.Location = new System.Drawing.Point(17, 72);
this.rbConstructAll.Name = "rbConstructAll";
this.rbConstructAll.Size = new System.Drawing.Size(153, 17);
this.rbConstructAll.TabIndex = 7;
this.rbConstructAll.TabStop = true;
this.rbConstructAll.Text = "Perform All Transformations";
this.rbConstructAll.UseVisualStyleBackColor = true;
// 
// groupBox1
// 
this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
this.groupBox1.Controls.Add(this.rbConstructAll);
this.groupBox1.Controls.Add(this.tbFilter);
this.groupBox1.Controls.Add(this.rbConstructOne);
this.groupBox1.Location = new System.Drawing.Point(18, 79);
this.groupBox1.Name = "groupBox1";
this.groupBox1.Size = new System.Drawing.Size(339, 101);
this.groupBox1.TabIndex = 8;
this.groupBox1.TabStop = false;
this.groupBox1.Text = "Transformations";
// 
// cbConstraint
// 
this.cbConstraint.AutoSize = true;
this.cbConstraint.Location = new System.Drawing.Point(18, 252);
this.cbConstraint.Name = "cbConstraint";
this.cbConstraint.Size = new System.Drawing.Size(143, 17);
this.cbConstraint.TabIndex = 9;
this.cbConstraint.Text = "display constraint failures";
this.cbConstraint.UseVisualStyleBackColor = true;
// 
// cbStop
// 
this.cbStop.AutoSize = true;
this.cbStop.Location = new System.Drawing.Point(173, 195);
this.cbStop.Name = "cbStop";
this.cbStop.Size = new System.Drawing.Size(75, 17);
this.cbStop.TabIndex = 13;
this.cbStop.Text = "Stop after:";
this.cbStop.UseVisualStyleBackColor = true;
this.cbStop.CheckedChanged += new System.EventHandler(this.cbStop_CheckedChanged);
// 
// tbTime
// 
this.tbTime.Enabled = false;
this.tbTime.Location = new System.Drawing.Point(263, 193);
this.tbTime.Name = "tbTime";
this.tbTime.Size = new System.Drawing.Size(41, 20);
this.tbTime.TabIndex = 11;
this.tbTime.Text = "5";
this.tbTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
// 
// lTime
// 
this.lTime.AutoSize = true;
this.lTime.Enabled = false;
this.lTime.Location = new System.Drawing.Point(310, 196);
this.lTime.Name = "lTime";
this.lTime.Size = new System.Drawing.Size(47, 13);
this.lTime.TabIndex = 12;
this.lTime.Text = "seconds";
// 
// lFullname
// 
this.lFullname.AutoSize = true;
this.lFullname.Location = new System.Drawing.Point(20, 10);
this.lFullname.Name = "lFullname";
this.lFullname.Size = new System.Drawing.Size(35, 13);
this.lFullname.TabIndex = 14;
this.lFullname.Text = "label2";
// 
// FormTransformation
// 
this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
this.ClientSize = new System.Drawing.Size(369, 286);
this.Controls.Add(this.lFullname);
this.Controls.Add(this.cbStop);
this.Controls.Add(this.cbConstraint);
this.Controls.Add(this.tbTime);
this.Controls.Add(this.groupBox1);
this.Controls.Add(this.lTime);
this.Controls.Add(this.label1);
this.Controls.Add(this.cbLexemes);
this.Controls.Add(this.tbText);
this.Controls.Add(this.bParaphrases);
this.MaximumSize = new System.Drawing.Size(585, 325);
this.MinimumSize = new System.Drawing.Size(385, 325);
this.Name = "FormTransformation";
this.Text = "Transformation";
this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormTransformation_FormClosing);
this.groupBox1.ResumeLayout(false);
this.groupBox1.PerformLayout();
this.ResumeLayout(false);
this.PerformLayout();
}
#endregion
}

}
