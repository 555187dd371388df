using System;
using System.Collections;
using System.Text;

namespace Nooj {
	// Extern applications are implemented as object of Engine.
	// Extern applications are like clients of NooJ, using the same core.
	public partial class Engine {

		// uses vm to parse Morphological Abbreviations $1 $2 ... $9
		// name1$name2#
		// get value for every abbreviation
		internal string ProcessVariableInMorphoLabel(string label, ArrayList inputs) {
			// $x$y# => value_x + value_y
			StringBuilder output = new StringBuilder();
			int i = 0;
			while (i < label.Length) {
				// A backslash copies itself and the next character unchanged.
				if (label[i] == '\\') {
					output.Append(label[i]); output.Append(label[i+1]);
					i = i + 2;
				}
				else if (label[i] != '$') {
					output.Append(label[i]);
					i = i + 1;
				} 
				else {
					if (i+1 < label.Length) {
						// "$(" and "$)" are copied as plain text.
						if (label[i+1] == '(' || label[i+1] == ')') {
							output.Append(label[i]);
							i = i + 1;
							continue;
						}
					}
					if (i+1 < label.Length) {
						// A '$' followed by a delimiter or another '$' is copied as plain text.
						if (label[i+1] == '>' || label[i+1] == '}' || label[i+1] == '$' || 
							label[i+1] == ',' || label[i+1] == '=' || label[i+1] == '#') {
							output.Append(label[i]);
							i = i + 1;
							continue;
						}
					}
					i = i + 1;
					int endvar = 0;
					// The name runs up to whitespace, '#', '=', ',' or '>'.
					while (i+endvar < label.Length && (!Char.IsWhiteSpace(label[i+endvar]) && 
						label[i+endvar] != '#' && label[i+endvar] != '=' && label[i+endvar] != ',' &&
						label[i+endvar] != '>' && label[i+endvar] != ' ')) {
						endvar++;
					}
					string varName = label.Substring(i, endvar);
					// A '#' right after the name ends it and is consumed, not copied.
					if (i+endvar < label.Length && label[i+endvar] == '#') {
						endvar++;
					}
					string varValue = GetMorphoValue(varName, inputs);
					// A missing or empty value writes the marker "*UNDEFINED*", so the label keeps
					// a visible slot.
					if (varValue == null || varValue.Length == 0) {
						output.Append("*UNDEFINED*");
					}
					else {
						output.Append(varValue); 
					}
					i = i + endvar;
				}
			}
			return output.ToString();
		}

		internal bool OldThereIsAVariableInLabel(string label) {
			int i = 0;
			while (i < label.Length) {
				if (label[i] == '\\') {
					i = i + 2;
				}
				else if (label[i] == '"') {
					i++;
					while (i < label.Length && label[i] != '"') {
						i++;
					}
					i++;
				}
				else if (label[i] != '$') {
					i++;
				}
				else {
					if (i+1 < label.Length) {
						if (label[i+1] == '(' || label[i+1] == ')') {
							i++;
							continue;
						}
					}
					if (i+1 < label.Length) {
						if (label[i+1] == '#' || label[i+1] == '=' || label[i+1] == ',' || 
						   label[i+1] == '>' || label[i+1] == ' ' || label[i+1] == '$') {
							i++;
							continue;
						}
					}
					// A '$' as the last character is not a variable.
					if (i+1 == label.Length) {
						return false;
					}
					return true;
				}
			}
			return false;
		}


		internal bool ThereIsAVariableInLabel(string label) {
			int i = 0;

			while (i < label.Length) {
				switch (label [i]) {
					case '"':
						i++;
						while (i < label.Length && label[i] != '"') {
							i++;
						}
						i++;
						break;
					case '$':
						if (i + 1 < label.Length) {
							// A "$(" or "$)" met before any variable makes the whole label answer
							// false, not just this position.
							if (label [i + 1] == '(' || label[i+1] == ')') {
								return false;
							}
						}

						// "$>" is skipped. Any other character after '$', including '#', '=' or
						// ',', counts as a variable.
						if (i + 1 < label.Length && label [i+1] == '>') {
							i += 1;
							break;
						}

						if (i+1 == label.Length) {
							return false;
						}

						return true;
					case '\\':
						i = i + 2;
						break;
					default:
						i = i + 1;
						break;
				}
			}

			return false;
		}


		internal void ProcessVariablesInOneSingleOutput(string currentline, Mft textmft, 
			ArrayList annotations, int tunb, int ipos, 
			ArrayList position, int rightmargin, ArrayList variable, 
			int cpos, string singleoutput, out ArrayList allresults) {

			// This method starts from one empty alternative, so literal characters are appended to
			// every alternative alike.
			allresults = new ArrayList(); 
			if (singleoutput == null || singleoutput == "") {
				allresults.Add(null);
				return;
			}
			allresults.Add("");
			int i=0;
			while (i < singleoutput.Length) {
				if (singleoutput[i] != '$') {
					for (int el = 0; el < allresults.Count; el++) {
						allresults[el] = allresults[el] + singleoutput[i].ToString();
					}
					i = i+1;
				}
				else {
					int newpos;
					string fullVarName = Dictionary.getFullVariableName(singleoutput, i, out newpos);
					i = newpos;
					Language lan = null;
					// select what variable group $xxx is in 
					bool compoundvariable;
					// A variable with no values is left out, and the current alternatives are kept
					// unchanged.
					string[] varValues = GetValues(currentline, fullVarName, out compoundvariable, position, 
						rightmargin, variable, cpos, ipos, out lan, textmft, annotations, tunb);
					if (varValues != null) {
						// For every value, each earlier alternative is extended. Alternatives
						// {r1,r2} with values {v1,v2} give r1v1, r2v1, r1v2, r2v2.
						ArrayList finalresults = new ArrayList();
						foreach(string val in varValues) { 
							foreach(string result in allresults) { 
								finalresults.Add(result + val);
							}
						}				
						allresults = finalresults;
					}
				} // end else of not dollar
			} // end while i < singleoutput.Length
		} // end function ProcessVariablesInOneSingleOutput

		// compute all possible outpout: $1$2 crossprod all possible values of 1 and 2
		// 0 : MaryEng, John
		// 1 : PutEng, saw
		internal void ProcessVariables(string currentline, Mft textmft,
			ArrayList annotations, int tunb, ArrayList position, 
			int rightmargin, ArrayList variable, 
			int cpos, ArrayList output, out ArrayList finalresults) {

			// This method starts with one empty list, so the first output turns it into one list
			// per alternative.
			finalresults = new ArrayList();
			finalresults.Add(new ArrayList());

			for (int opos=0; opos < output.Count; opos++) {
				string singleoutput = (string)output[opos];
				ArrayList allresults;
				if (singleoutput == null || singleoutput == "") {
					// add null to every list
					foreach (ArrayList b in finalresults) {
						b.Add(null);
					}
				}
				else {
					// opos is passed as ipos.
					ProcessVariablesInOneSingleOutput(currentline, textmft,
						annotations, tunb, opos, position, 
						rightmargin, variable,
						cpos, singleoutput, out allresults);

					// Each alternative of this output extends a copy of every earlier list. Lists
					// [[a],[b]] with alternatives {c,d} give [a,c],[b,c],[a,d],[b,d].
					ArrayList newfinalresults = new ArrayList();
					foreach (string result in allresults) { // crossprod with previous (opos-1)
						foreach (ArrayList b in finalresults) {
							ArrayList newB = new ArrayList();
							newB.AddRange(b);
							newB.Add(result);
							newfinalresults.Add(newB);
						}
					}
					finalresults = newfinalresults;
				}
			}
		} // end function ProcessVariables



		private string GetLexFromVariable(ArrayList variable, int pos1) {
			int depth = 1;
			for (int i = pos1 + 1; i < variable.Count; i++) {
				string varval = (string)variable[i];
				if (varval == null) {
					continue;
				}
				if (varval == "") {
					continue;
				}
				// nested variables open with $( and close with $)
				if (varval.Length > 2 && varval[0] == '$' && varval[1] == '(') {
					depth++;
				}
				else if (varval.Length >= 2 && varval[0] == '$' && varval[1] == ')') {
					depth--;
					if (depth == 0) {
						return null;
					}
				}
				// extract lexeme and DELAF
				string entry;
				string lemma;
				string info;
				if (Dictionary.ParseDELAF(varval, out entry, out lemma, out info)) {
					return varval;
				}
			}
			return null;
		}
		
		private string GetLexFromVariable(ArrayList variables, int position, string varname) {
			int pos1 = GetPositionIndex(varname, variables, position);
			if (pos1 == -1) {
				return null;
			}
			return GetLexFromVariable(variables, pos1);
		}

		private bool CompatibleValues(Hashtable h1, Hashtable h2) {
			// Only keys present in both tables are compared, so tables with no shared key are
			// compatible.
			foreach(string key in h1.Keys) {
				if (h2.ContainsKey(key)) {
					string val = (string)h1[key];
					string val2 = (string) h2[key];
					if (val != val2) {
						return false;
					}
				}
			}
			return true;
		}

		private Hashtable MergeValues(Hashtable h1, Hashtable h2) {
			Hashtable result = new Hashtable();
			// h1 is read first, so its value wins on a shared key.
			foreach(string key in h1.Keys) {
				if (!result.ContainsKey(key)) {
					result.Add(key, h1[key]);
				}
			}
			foreach(string key in h2.Keys) {
				if (!result.ContainsKey(key)) {
					result.Add(key, h2[key]);
				}
			}
			return result;
		}



		// provides the current variable values if they have already been computed
		// soutput contains variables only, but one-variable, EXCEPT THE LAST ONE
		// soutput should be T3 version with all variable names strings processed (no ...)
		// solffset: current pos in string
		// iposition: current pos in transduction - IF NOT EQUAL TO 0 SOLFSET!!
		internal bool New_ProcessVariablesInString(string currentline, int cpos, int ipos, Mft textmft,
			int rightmargin, ArrayList annotations, int tunb,
			ArrayList positiontrace, ArrayList variabletrace, 
			string soutput, Grammar grammar, out ArrayList resoutputs, 
			ref ArrayList resvariables, int recindex) {

			// if reached end of string, return empty string + empty hashtable
			// later, result will be added after or before
			if (recindex >= soutput.Length) {
				// This method recurses from recindex to build every string the output can yield.
				// At the end of the string it yields a single "", so each caller prepends its own
				// text to it.
				resoutputs = new ArrayList();
				resoutputs.Add("");
				return true;
			}
			// A literal run goes up to the next '$'. '#' is dropped, and text between double
			// quotes is copied without the quotes. The loop's own increment steps over the closing
			// quote.
			if (soutput[recindex] != '$') {
				StringBuilder sb = new StringBuilder();
				int i;
				for(i = recindex; i < soutput.Length && soutput[i] != '$'; i++) {
					if (soutput[i] != '#') {
						if (soutput[i] == '"') {
							i++;
							while (i < soutput.Length && soutput[i] != '"') {
								sb.Append(soutput[i]);
								i++;
							}
						}
						else {
							sb.Append(soutput[i]);
						}
					}
				}
				string fixedstring = sb.ToString();

				if (!New_ProcessVariablesInString(currentline, cpos, ipos, textmft, 
					rightmargin, annotations, tunb, positiontrace, variabletrace, soutput, grammar, 
					out resoutputs, ref resvariables, i)) {
					resoutputs = null;
					return false;
				}
				if (resoutputs == null) {
					resoutputs = null;
					return true;
				}
				for(int j = 0; j < resoutputs.Count; j++) {
					string suffix = (string) resoutputs[j];
					resoutputs[j] = fixedstring + suffix;
				}
				return true;
			}
			int firstpos;
			string fullVarName = Dictionary.getFullVariableName(soutput, recindex, out firstpos);
			// SPECIAL CASE
			if (fullVarName[0] >= '0' && fullVarName[0] <= '9') {
				// previously, it was $1#12, which is a specific attribute-value 
				// of morphological abbreviations
				// now, it is simply $1 (first attribute of morpho abbreviations)
				string saveVarName = "$" + fullVarName;	
				// now go to the rest of string recursively
				if (!New_ProcessVariablesInString(currentline, cpos, ipos, textmft, 
					rightmargin, annotations, tunb, positiontrace, variabletrace, soutput, grammar, 
					out resoutputs, ref resvariables, firstpos)) {
					resoutputs = null;
					return false;
				}
				// postfix defines if variable morphological is defined
				if (resoutputs == null) {
					resoutputs = null;
					return true;
				}
				for(int k = 0; k < resoutputs.Count; k++) {
					string suffix = (string) resoutputs[k];
					resoutputs[k] = saveVarName + suffix;
				}
				return true;
			}
			ArrayList newresoutputs = new ArrayList();
			ArrayList newresvariables = new ArrayList();

			if (resvariables != null) {
				for(int rvNum = 0; rvNum < resvariables.Count; rvNum++) {
					Hashtable h = (Hashtable)resvariables[rvNum];
					// SPECIAL CASE $this: any var val is allowed, do not check in hashtable
					if (fullVarName != "THIS" && h.Contains(fullVarName)) {
						newresvariables.Add(h);
						newresoutputs.Add(h[fullVarName]);
					}
					else {
						if (variabletrace != null) {
							Language lan = null;
							bool compoundvariable;
							ArrayList fitvars;
							string errmessage;
							string[] varValues = New_GetValues(currentline, fullVarName, out compoundvariable,
								positiontrace, 
								rightmargin, variabletrace, ipos, out lan, textmft, annotations, tunb, out fitvars, out errmessage);
							if (varValues != null && fitvars != null) {
								for(int k = 0; k < fitvars.Count; k++) {
									// varValues[k] is taken as the value that goes with the
									// bindings in fitvars[k]. Both lists are read by the same
									// index.
									string res = varValues[k];
									newresoutputs.Add(res);
									// Each new value gets its own shallow copy of the table, so
									// sibling alternatives never share bindings. Keys already
									// present are kept, never overwritten.
									Hashtable hcopy = (Hashtable)h.Clone();
									// merge variable set and affected index $1 $2 ...
									Hashtable newmatchingvar = (Hashtable)fitvars[k];

									// add variable only if not exists?
									if (!hcopy.Contains(fullVarName)) {
										hcopy.Add(fullVarName, newmatchingvar[fullVarName]);
									}
									// add LU_variable only if exists and not listed already
									if(newmatchingvar.Contains("LU_"+fullVarName) && ! hcopy.Contains("LU_"+fullVarName)) {
										hcopy.Add("LU_"+fullVarName, newmatchingvar["LU_"+fullVarName]);
									}

									newresvariables.Add(hcopy);
								}
							}
						}
					}
				}
			}
			// A table for which the variable has no value is dropped. When none remain, the whole
			// output fails, and that includes a null or empty resvariables.
			if (newresvariables.Count == 0) {
				resoutputs = null;
				return false;
			}
			// The widened binding list replaces resvariables before the rest of the string is
			// read. A later use of the same variable then reuses the value chosen here instead of
			// fetching it again.
			resvariables = newresvariables;
			ArrayList suffixes;
			if (!New_ProcessVariablesInString(currentline, cpos, ipos, textmft, 
				rightmargin, annotations, tunb, positiontrace, variabletrace, soutput, grammar, 
				out suffixes, ref resvariables, firstpos)) {
				resoutputs = null;
				return false;
			}
			if (suffixes == null) {
				resoutputs = null;
				return true;
			}
			resoutputs = new ArrayList();
			// This is the cross product, value first: values {a,b} with suffixes {x,y} give ax,
			// ay, bx, by.
			for(int newnum = 0; newnum < newresoutputs.Count; newnum++) {
				string newres = (string) newresoutputs[newnum];
				for(int k = 0; k < suffixes.Count; k++) {
					string suffix = (string) suffixes[k];
					resoutputs.Add(newres + suffix);
				}
			}
			// group newresoutputs crossproducted with resvariables...
			return true;
		}
		
		/// <summary>
		/// This does the same expansion from one fixed set of bindings. Nothing is fetched from the
		/// text, and quotes in literal runs are kept as they stand.
		/// </summary>
		internal bool New_ProcessVariablesInString(string soutput, Hashtable hvariables, int recindex, 
			out ArrayList resoutputs) {

			// if reached end of string, return empty string + empty hashtable
			// later, result will be added after or before
			if (recindex >= soutput.Length) {
				resoutputs = new ArrayList();
				resoutputs.Add("");
				return true;
			}
			if (soutput[recindex] != '$') {
				StringBuilder sb = new StringBuilder();
				int i;
				// ignore #
				for(i = recindex; i < soutput.Length && soutput[i] != '$'; i++) {
					if (soutput[i] != '#') {
						sb.Append(soutput[i]);
					}
				}
				string fixedstring = sb.ToString();

				if (!New_ProcessVariablesInString(soutput, hvariables, i, out resoutputs)) {
					resoutputs = null;
					return false;
				}
				if (resoutputs == null) {
					resoutputs = null;
					return true;
				}
				for(int j = 0; j < resoutputs.Count; j++) {
					string suffix = (string) resoutputs[j];
					resoutputs[j] = fixedstring + suffix;
				}
				return true;
			}
			int firstpos;
			string fullVarName = Dictionary.getFullVariableName(soutput, recindex, out firstpos);
			// SPECIAL CASE
			if (fullVarName[0] >= '0' && fullVarName[0] <= '9') {
				// previously, it was $1#12, which is a specific attribute-value 
				// of morphological abbreviations
				// now, it is simply $1 (first attribute of morpho abbreviations)
				string saveVarName = "$" + fullVarName;	
				// now go to the rest of string recursively
				if (!New_ProcessVariablesInString(soutput, hvariables, firstpos, out resoutputs)) {
					resoutputs = null;
					return false;
				}
				// postfix defines if variable morphological is defined
				if (resoutputs == null) {
					resoutputs = null;
					return true;
				}
				for(int k = 0; k < resoutputs.Count; k++) {
					string suffix = (string) resoutputs[k];
					resoutputs[k] = saveVarName + suffix;
				}
				return true;
			}
			ArrayList newresoutputs = new ArrayList();
			if (hvariables.Contains(fullVarName)) {
				newresoutputs.Add(hvariables[fullVarName]);
			}
			else {
				// An unbound name with a '$' inside is read as base$operations, for example
				// "N$Nlz" has base "N". The base value is normalized to lexemes, and the
				// operations are applied to each one. All results are kept, and no result at all
				// fails the output.
				int indexOfPoint = fullVarName.IndexOf('$');
				if (indexOfPoint != -1) { // derivational/transformational
					string baseVarName = fullVarName.Substring(0, indexOfPoint);
					string baseVarValue = (string) hvariables[baseVarName];
					// undefined?
					if (baseVarValue == null) {
						resoutputs = null;
						return false;
					}
					// variable exists, try applying all morphosyntactic variables/operations
					// for every reading
					ArrayList lexemes = null;
					Dictionary.NormalizeLexemeSymbol(baseVarValue, this, ref lexemes);
					if (lexemes == null) {
						resoutputs = null;
						return false;
					}
					newresoutputs = new ArrayList();
					Language lan;
					string errmessage;
					foreach(string lexeme in lexemes) {
						ArrayList result = ComputeDerivations(fullVarName.Substring(baseVarName.Length), 
							lexeme, out lan, out errmessage);
						if (result != null) {
							newresoutputs.AddRange(result) ;
						}
					}
					if (newresoutputs.Count == 0) {
						resoutputs = null;
						return false;
					}
				}
				else {
					// An unbound name without a '$' cannot be resolved here, so the output fails.
					resoutputs = null;
					return false;
				}
			}

			ArrayList suffixes;
			if (!New_ProcessVariablesInString(soutput, hvariables, firstpos, out suffixes)) {
				resoutputs = null;
				return false;
			}
			if (suffixes == null) {
				resoutputs = null;
				return true;
			}
			resoutputs = new ArrayList();
			for(int newnum = 0; newnum < newresoutputs.Count; newnum++) {
				string newres = (string) newresoutputs[newnum];
				for(int k = 0; k < suffixes.Count; k++) {
					string suffix = (string) suffixes[k];
					resoutputs.Add(newres + suffix);
				}
			}
			// group newresoutputs crossproducted with resvariables...
			return true;
		}

		private bool PureVariable(string left) {
			if (left.Length == 0) {
				return false;
			}
			if (left[0] != '$') {
				return false;
			}
			int i = 1;
			// This is true only for a '$' followed by name characters up to the end. "$N" is true
			// and "$N#" is false, and a lone "$" is true.
			while (i < left.Length && (!Char.IsWhiteSpace(left[i]) && 
				left[i] != '#' && left[i] != '=' && left[i] != ',' && 
				left[i] != '>' && left[i] != ' '
				)) {
				i++;
			}
			if (i < left.Length) {
				return false;
			}
			return true;
		}

		// left and right are computed morphological variables
		// resvariables: variables currently administered
		// curoutputs: variable that can be produced for <VAR OP =VAR> and <VAR =: LEMMA>

		// NEW : variables can be derivationally/transformationally parsed
		// $@left.Nlz.V1B#12 = <$right.Adj.V1C#5$> 
		// left: attribute "depend" of variable $left
		private bool New_SolveConstraint(string originalleft, 
			ArrayList leftstrings, ArrayList rightstrings, 
			string nop, bool negation, Grammar grammar, out ArrayList curoutputs, 
			ArrayList resvariables, out string errmessage) {

			errmessage = null;

			// <V ?>
			// _left is COUNT
			// no operation: always true, possibly negated
			if (nop == "?") {
				// Only the number of left values counts; rightstrings is not read.
				bool existsOne = false;
				if (leftstrings.Count > 0) {
					existsOne = true;
				}
			
				// no negation, returns true if exists at least one; not negated: returns false if ...
				if ((existsOne && !negation)
					|| (!existsOne && negation)) {
					curoutputs = new ArrayList();
					// A single "" lets the caller's cross product keep this alternative without
					// adding text.
					curoutputs.Add("");		// add empty string when accepting this alternative
					return true;
				}
				curoutputs = null;	// check null after access
				return false;
			}

			// WAS: SolveGenericBoolean($1, $2, "=", false, out dummy1, out dummy2);
			// strings equality: VAR= <VAR OP =VAR> where VAR1, VAR2 can be: "String" or VAR
			if (nop == "=") {
				bool existEqualValues = false;
				// One matching pair out of all left/right pairs is enough for "=".
				foreach(string leftstring in leftstrings) {
					foreach(string rightstring in rightstrings) {
						if (Dictionary.IsALexeme(leftstring) && !Dictionary.IsALexeme(rightstring)) {
							string entry, lemma, info;
							Dictionary.ParseLexemeSymbol(leftstring, out entry, out lemma, out info);
							if (Lan.DoWordFormsMatch(entry, rightstring)) {
								// CHK VARIABLE FOR COMPATIBILITY WITH <V OP =V> !!!
								existEqualValues = true;
								break;
							}
						}
						else if (!Dictionary.IsALexeme(leftstring) && Dictionary.IsALexeme(rightstring)) {
							string entry, lemma, info;
							Dictionary.ParseLexemeSymbol(rightstring, out entry, out lemma, out info);
							if (Lan.DoWordFormsMatch(leftstring, entry)) {
								// CHK VARIABLE FOR COMPATIBILITY WITH <V OP =V> !!!
								existEqualValues = true;
								break;
							}
						}
						else if (Lan.DoWordFormsMatch(leftstring, rightstring)) {
							// CHK VARIABLE FOR COMPATIBILITY WITH <V OP =V> !!!
							existEqualValues = true;
							break;
						}
					}
				}
				// not negated: both should be equal / negated, both should be different
				if ((existEqualValues && !negation)
					|| (!existEqualValues && negation)) {
					curoutputs = new ArrayList();
					curoutputs.Add("");		// add empty string when accepting this alternative
					return true;
				}
				curoutputs = null;	// check null after access
				return false;
			}

			// WAS: SolveGenericBoolean($1, $2, "!=", false, out dummy1, out dummy2);
			// strings non equality: VAR= <VAR OP !=VAR > where VAR1, VAR2 can be: "String" or VAR
			if (nop == "!=") {
				// The flag is set when some left/right pair matches. So a non-negated "!="
				// succeeds only when no pair matches.
				bool differentvalues = false;
				foreach(string leftstring in leftstrings) {
					foreach(string rightstring in rightstrings) {
						if (Dictionary.IsALexeme(leftstring) && !Dictionary.IsALexeme(rightstring)) {
							string entry, lemma, info;
							Dictionary.ParseLexemeSymbol(leftstring, out entry, out lemma, out info);
							if (Lan.DoWordFormsMatch(entry, rightstring)) {
								// CHK VARIABLE FOR COMPATIBILITY WITH <V OP =V> !!!
								differentvalues = true;
								break;
							}
						}
						else if (!Dictionary.IsALexeme(leftstring) && Dictionary.IsALexeme(rightstring)) {
							string entry, lemma, info;
							Dictionary.ParseLexemeSymbol(rightstring, out entry, out lemma, out info);
							if (Lan.DoWordFormsMatch(leftstring, entry)) {
								// CHK VARIABLE FOR COMPATIBILITY WITH <V OP =V> !!!
								differentvalues = true;
								break;
							}
						}
						else if (Lan.DoWordFormsMatch(leftstring, rightstring)) {
							// CHK VARIABLE FOR COMPATIBILITY WITH <V OP =V> !!!
							differentvalues = true;
							break;
						}
					}
				}
				// not negated: both should be different / negated, both should be equal
				if ((!differentvalues && !negation)
					|| (differentvalues && negation)) {
					curoutputs = new ArrayList();
					curoutputs.Add("");		// add empty string when accepting this alternative
					return true;
				}
				curoutputs = null;	// check null after access
				return false;
			}

			// WAS: SolveGenericBoolean($1, $2, "=", false, out dummy1, out dummy2) ANALYZED
			if (nop == "=:") {
				if (PureVariable(originalleft)) {
					ArrayList varoutputs = new ArrayList();
					for(int i = 0; i < resvariables.Count; i++) {
						Hashtable h = (Hashtable) resvariables[i];
						// list of values for $left variable, which is LU...
						// left = "$left": get value for $left
						if (originalleft.Length > 1 && originalleft[0] == '$' && 
							h.ContainsKey("LU_"+originalleft.Substring(1))) {
							string val = (string)h["LU_"+originalleft.Substring(1)];
							varoutputs.Add(val);		// list of ":MaryPut"
						}
					}
					// With no LU binding, the result depends only on negation.
					if (varoutputs.Count == 0) {
						curoutputs = null;
						return negation;
					}
					// compare with all $right variables
					// some variables may not be DELAF...: $Nlz
					bool varanyanalyzed = false;
					// The right sides are tried in order. The first one that leaves at least one
					// reading wins, and its filtered readings become the solutions.
					foreach(string right in rightstrings) {
						ArrayList varoutputsfiltered = (ArrayList)varoutputs.Clone();
						ArrayList erase = null;
						string rightcat;
						string rightlemma;
						string[] rightfeatures;
						bool flatfeatures;
						Dictionary.ParseLexicalConstraintRightSide(right, out rightcat, out rightlemma, out rightfeatures, out flatfeatures);
						// The last argument is true when exactly one of negation and flatfeatures
						// is set.
						grammar.FilterLexemes(ref varoutputsfiltered, ref erase, rightcat, rightlemma, rightfeatures, (negation && !flatfeatures) || (!negation && flatfeatures));

						if (varoutputsfiltered != null && varoutputsfiltered.Count > 0) {
							varoutputs = varoutputsfiltered;
							varanyanalyzed = true;
							break;
						}
					}
					if (varanyanalyzed == false) {
						curoutputs = null;
						return negation;
					}
					// return solutions
					curoutputs = new ArrayList();
					foreach(string res in varoutputs) {
						// Each surviving reading is returned as a "<LU=...>" annotation.
						curoutputs.Add("<LU="+res+">");
					}
					return !negation;
				} // end if left pure variable
				else {	// word-to-fit: <LEMMA =: OP> or <CAT:a:b:c =: OP>
					// w = run => {run,run:V:K1a:P1c:P1s:Y2s, run:N1d:P1}
					curoutputs = new ArrayList();
					ArrayList originalleftstrings = new ArrayList();
					foreach (string left in leftstrings) {
						ArrayList readings = LookupAndAnalyzeSimpleOrCompound(left, out errmessage);
						// A lookup error aborts the whole constraint with errmessage set.
						if (errmessage != null) {
							return false;
						}
						if (readings == null || readings.Count == 0) {
							continue; // no errmessage: not a word, go to next
						}
						bool existEqualValues = false;
						foreach(string right in rightstrings) {
							ArrayList varoutputsfiltered = (ArrayList)readings.Clone();
							ArrayList erase = null;
							string rightcat;
							string rightlemma;
							string[] rightfeatures;
							bool flatfeatures;
							Dictionary.ParseLexicalConstraintRightSide(right, out rightcat, out rightlemma, out rightfeatures, out flatfeatures);
							grammar.FilterLexemes(ref varoutputsfiltered, ref erase, rightcat, rightlemma, rightfeatures, (negation && !flatfeatures) || (!negation && flatfeatures));

							if (varoutputsfiltered != null && varoutputsfiltered.Count > 0) {
								readings = varoutputsfiltered;
								existEqualValues = true;
								break;
							}
						}
						if (existEqualValues) {
							originalleftstrings.AddRange(readings);
						}
					}
					// return solutions
					foreach(string res in originalleftstrings) {
						curoutputs.Add("<LU="+res+">");
					}
					return !negation;
				}
			}

			// An operator other than "?", "=", "!=" and "=:" is rejected with no outputs.
			curoutputs = null; // check null after access
			return false;
		}


		// transformed values: only compare values $left = $right
		// assume no "LU" rule applied on $right: $right is not a LEXEME REFERENCE ONLY ATTRIBUTE/STRING
		// only "var = var", "var =: lexeme", "var != var", "var != lexeme"
		private bool New_SolveConstraintForTransformed(string originalleft, 
			ArrayList leftstrings, ArrayList rightstrings, 
			string nop, bool negation, Grammar grammar, ref ArrayList resvariables, out string errmessage) {

			// Values here are compared as exact strings, not through word-form matching.
			errmessage = null;
			if (nop == "=") {
				bool existEqualValues = false;
				foreach(string leftstring in leftstrings) {
					foreach(string rightstring in rightstrings) {
						if (leftstring == rightstring) {
							existEqualValues = true;
							break;
						}
					}
				}
				if (existEqualValues) {
					return !negation;
				}
				return negation;
			}

			if (nop == "!=") {
				bool differentvalues = false;
				foreach(string leftstring in leftstrings) {
					foreach(string rightstring in rightstrings) {
						if (leftstring == rightstring) {
							differentvalues = true;
							break;
						}
					}
				}
				// The flag means some pair is equal, so a non-negated "!=" holds when no pair is
				// equal.
				if (!differentvalues) { // values differ: not negated=true
					return !negation;
				}
				return negation;
			}

			if (nop == "=:") {
				if (PureVariable(originalleft)) {
					ArrayList varoutputs = new ArrayList();
					for(int i = 0; i < resvariables.Count; i++) {
						Hashtable h = (Hashtable) resvariables[i];
						// list of values for $left variable, which is LU...
						// left = "$left": get value for $left
						if (originalleft.Length > 1 && originalleft[0] == '$' && 
							h.ContainsKey(originalleft.Substring(1))) {
							string val = (string)h[originalleft.Substring(1)];
							varoutputs.Add(val.Substring(1, val.Length-2));		// list of ":MaryPut"
						}
					}
					if (varoutputs.Count == 0) {
						return negation;
					}
					// compare with all $right variables
					// some variables may not be DELAF...: $Nlz
					bool varanyanalyzed = false;
					foreach(string right in rightstrings) {
						ArrayList varoutputsfiltered = (ArrayList)varoutputs.Clone();
						ArrayList erase = null;
						string rightcat;
						string rightlemma;
						string[] rightfeatures;
						bool flatfeatures;
						Dictionary.ParseLexicalConstraintRightSide(right, out rightcat, out rightlemma, out rightfeatures, out flatfeatures);

						grammar.FilterLexemes(ref varoutputsfiltered, ref erase, rightcat, rightlemma, rightfeatures, (negation && !flatfeatures) || (!negation && flatfeatures));
						if (varoutputsfiltered != null && varoutputsfiltered.Count > 0) {
							varoutputs = varoutputsfiltered;
							varanyanalyzed = true;
							break;
						}
					}
					if (varanyanalyzed == false) {
						return negation;
					}
					return !negation;
				} // end if left pure variable
				else {	// word-to-fit:  <LEMMA =: OP> or <CAT:a:b:c =: OP>
					// w = run => {run,run:V:K1a:P1c:P1s:Y2s, run:N1d:P1}
					ArrayList originalleftstrings = new ArrayList();
					foreach (string left in leftstrings) {
						ArrayList readings = LookupAndAnalyzeSimpleOrCompound(left, out errmessage);
						if (errmessage != null) {
							return false;
						}
						if (readings == null || readings.Count == 0) {
							continue;
						}
						bool existEqualValues = false;
						foreach(string right in rightstrings) {
							ArrayList varoutputsfiltered = (ArrayList)readings.Clone();
							ArrayList erase = null;
							string rightcat;
							string rightlemma;
							string[] rightfeatures;
							bool flatfeatures;
							Dictionary.ParseLexicalConstraintRightSide(right, out rightcat, out rightlemma, out rightfeatures, out flatfeatures);
							
							grammar.FilterLexemes(ref varoutputsfiltered, ref erase, rightcat, rightlemma, rightfeatures, (negation && !flatfeatures) || (!negation && flatfeatures));
							if (varoutputsfiltered != null && varoutputsfiltered.Count > 0) {
								readings = varoutputsfiltered;
								existEqualValues = true;
								break;
							}
						}
						if (existEqualValues) {
							originalleftstrings.AddRange(readings);
						}
					}
					// With no word that fits, the result depends only on negation.
					if (originalleftstrings.Count == 0) {
						return negation;
					}
					return !negation;
				}
			}
			return false; // shouldn't happen
		}

		// add variable values into resoutputs: after this, better to have single value and add <LU=val>
		// RECURSIVE: index is moved
		private bool New_ProcessSingleVariableInString(string currentline, int cpos, int ipos, Mft textmft,
			int rightmargin, ArrayList annotations, int tunb,
			ArrayList positiontrace, ArrayList variabletrace, 
			string soutput, Grammar grammar, out ArrayList resoutputs, 
			ref ArrayList resvariables, int recindex, out int nextindex) {

			// This method expands only the variable that starts at recindex. nextindex is set to the
			// index just past its name, even when the call fails.
			resoutputs = new ArrayList();
			string fullVarName = Dictionary.getFullVariableName(soutput, recindex, out nextindex);
			ArrayList newresvariables = new ArrayList();
			// SPECIAL CASE
			if (fullVarName[0] >= '0' && fullVarName[0] <= '9') {
				// previously, it was $1#12, which is a specific attribute-value 
				// of morphological abbreviations
				// now, it is simply $1 (first attribute of morpho abbreviations)
				string saveVarName = "$" + fullVarName;	
				resoutputs.Add(saveVarName);
				return true;
			}
			if (resvariables != null) {
				for(int rvNum = 0; rvNum < resvariables.Count; rvNum++) {
					Hashtable h = (Hashtable)resvariables[rvNum];
					if (h.Contains(fullVarName)) {
						newresvariables.Add(h);
						resoutputs.Add(h[fullVarName]); 
					}
					else {
						Language lan = null;
						bool compoundvariable;
						ArrayList fitvarsThis;
						string errmessage;
						string[] newvarValues = 
							New_GetValues(currentline, fullVarName, 
								out compoundvariable, positiontrace, rightmargin, variabletrace, ipos, 
								out lan, textmft, annotations, tunb, 
								out fitvarsThis, out errmessage);
						// A missing value list becomes "*UNDEFINED*". It is only read when
						// fitvarsThis is not null.
						if (newvarValues == null) {
							newvarValues = new string[] {"*UNDEFINED*"};
						}
						if (fitvarsThis != null) {
							for(int k = 0; k < fitvarsThis.Count; k++) {
								string res = newvarValues[k];
								resoutputs.Add(res);
								Hashtable hcopy = (Hashtable)h.Clone();
								// merge variable set and affected index $1 $2 ...
								Hashtable newmatchingvar = (Hashtable)fitvarsThis[k];
								// Only names starting with '@' are recorded in the copied table.
								// Other variables add a value but no binding.
								if (fullVarName[0] == '@') {
									hcopy.Add(fullVarName, newmatchingvar[fullVarName]);
									if(newmatchingvar.Contains("LU_"+fullVarName)) {
										hcopy.Add("LU_"+fullVarName, newmatchingvar["LU_"+fullVarName]);
									}
								}
								newresvariables.Add(hcopy);
							}
						}
					}
				}
			}
			// Tables with no value for the variable are dropped. The result is false when none
			// remain.
			resvariables = newresvariables;
			return (resvariables.Count > 0);
		}

		// add variable values into resoutputs: after this, better to have single value and add <LU=val>
		// RECURSIVE: index is moved
		// hvariables: contains original lexeme name for $A1 and LU_$A1 annotated variables for tests
		private bool New_ProcessSingleVariableInString(string soutput, Hashtable hvariables, int recindex, 
			out int nextindex, out ArrayList resoutputs, out string errmessage) {
			errmessage = null;
			resoutputs = new ArrayList();
			string fullVarName = Dictionary.getFullVariableName(soutput, recindex, out nextindex);
			// SPECIAL CASE
			if (fullVarName[0] >= '0' && fullVarName[0] <= '9') {
				// previously, it was $1#12, which is a specific attribute-value 
				// of morphological abbreviations
				// now, it is simply $1 (first attribute of morpho abbreviations)
				string saveVarName = "$" + fullVarName;
				resoutputs.Add(saveVarName);
				return true;
			}
			// Only bindings already in hvariables are used. An unbound name fails with "<name>
			// undefined".
			if (hvariables.Contains(fullVarName)) {
				resoutputs.Add(hvariables[fullVarName]);
				return true;
			}
			else {
				errmessage = fullVarName + " undefined";
				return false;
			}
		}
	} // end class Engine
} // end namespace
