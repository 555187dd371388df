using System;
using System.Text;
using System.Collections;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;

namespace Nooj
{
	public partial class Engine
	{
		/// <summary>
		/// If any output contains EXCLUDE, every solution is discarded and 0 is returned.
		/// minimlength then is true and longestlength holds the greatest length among the excluding
		/// solutions; otherwise they stay false and -1.
		/// </summary>
		private int FilterExclude(ArrayList sollengths, ArrayList solinputs, ArrayList solvariables, ArrayList soloutputs, out bool minimlength, out int longestlength)
		{
			minimlength=false;
			longestlength=-1;
			for (int i=0; i<soloutputs.Count; i++)
			{
				ArrayList output = (ArrayList)soloutputs[i];
				for (int j=0; j<output.Count; j++) 
				{
					string outputstring=(string)output[j];
					if (outputstring!=null && outputstring!="" && Dictionary.IndexOf("EXCLUDE", outputstring)!=-1) 
						if ((int)sollengths[i]>longestlength) {minimlength=true; longestlength=(int)sollengths[i];}
				}
			}

			if (minimlength)
			{
				sollengths.Clear();
				solinputs.Clear();
				solvariables.Clear();
				soloutputs.Clear();
				return 0;
			}

			return soloutputs.Count;
		}

		/*
		 The one contraint semantics is different from singleref
		 +One is defined on a sequence: +One implies that all the outputs of the sequence must be one:
		 For example, "+One$XXX+One$YYY" means that either $XXX succeeds, or $YYY succeeds.
		 */
		static ArrayList getAllOne(ArrayList soloutput)
		{
			// Stays null when no token is found, and FilterInconsistentOnes tests for null, not
			// for an empty list.
			ArrayList allConstraints = null;
			
			for (int j=0; j<soloutput.Count; j++) 
			{
				string outputstring=(string)soloutput[j];
				if (outputstring!=null && outputstring!="") 
				{
					int pos = 0;
					int epos;
					do
					{
						// Stops the scan once the previous token ended at the end of the string.
						if (pos >= outputstring.Length) 
						{ 
							epos = -1; 
							break;
						}
						epos = Dictionary.IndexOf("+ONE", outputstring, pos);
						if (epos != -1)
						{
							string constraint = outputstring.Substring(epos);
							int er;
							// A token runs from "+ONE" to the next space, '#' or '+', scanning
							// from index 5, so "+ONE$X+ONE$Y" yields "+ONE$X" and then "+ONE$Y".
							for(er = 5; er < constraint.Length && constraint[er] != ' ' && constraint[er] != '#' && constraint[er] != '+'; er++){}
							constraint = constraint.Substring(0, er);
							if (allConstraints == null) allConstraints = new ArrayList();
							allConstraints.Add(constraint);
							// Moving past the token keeps the same occurrence from being found
							// again.
							pos = epos + constraint.Length;
						}
					}    while (epos!=-1);
				}
			}
			return allConstraints;
		}

		static int countOne(ArrayList soloutput, string oneConstraint)
		{
			int count = 0;
			for (int j=0; j<soloutput.Count; j++) 
			{
				string outputstring=(string)soloutput[j];
				if (outputstring!=null && outputstring!="") 
				{
					int pos = 0;
					int epos;
					do
					{
						if (pos >= outputstring.Length) 
						{ 
							epos = -1; 
							break;
						}
						epos = Dictionary.IndexOf("+ONE", outputstring, pos);
						if (epos != -1)
						{
							string constraint = outputstring.Substring(epos);
							int er;
							// This must split tokens exactly as getAllOne does. Otherwise a token
							// returned there is never counted, and every solution holding it is
							// dropped.
							for(er = 5; er < constraint.Length && constraint[er] != ' ' && constraint[er] != '#' && constraint[er] != '+'; er++){}
							constraint = constraint.Substring(0, er);
							if (constraint == oneConstraint) count++;
							pos = epos + constraint.Length;
						}
					}    while (epos!=-1);
				}
			}
			return count;
		}

		ArrayList cleanUpOne(ArrayList soloutput)
		{
			// The result has one entry per input entry, with null or empty outputs becoming null.
			ArrayList r = new ArrayList();

			for (int j=0; j<soloutput.Count; j++) 
			{
				string outputstring=(string)soloutput[j];
				if (outputstring==null || outputstring=="") 
					r.Add(null);
				else 
				{
					int pos = 0;
					int epos;
					StringBuilder sb = new StringBuilder();
					do
					{
						if (pos >= outputstring.Length) 
						{ 
							epos = -1; 
							break;
						}
						epos = Dictionary.IndexOf("+ONE-", outputstring, pos);
						if (epos != -1)
						{
							sb.Append(outputstring.Substring(pos, epos-pos));

							string constraint = outputstring.Substring(epos);
							int er;
							// Unlike getAllOne and countOne, '#' does not end the token here, and
							// only tokens starting with "+ONE-" are removed: "A+ONE-x+B" becomes
							// "A+B".
							for(er = 5; er < constraint.Length && constraint[er] != ' ' && constraint[er] != '+'; er++){}
							constraint=constraint.Substring(0, er);
							pos = epos + er;
						}
					}    while (epos!=-1);
					sb.Append(outputstring.Substring(pos));
					r.Add(sb.ToString());
				}
			}

			return r;
		}


		internal int FilterInconsistentOnes(ArrayList sollengths, ArrayList solinputs, ArrayList solvariables, ArrayList soloutputs)
		{
			int i=0;
			while (i<soloutputs.Count)
			{
				bool delete=false;
				ArrayList output = (ArrayList)soloutputs[i];
				
				ArrayList allConstraints = getAllOne(output);
				if (allConstraints == null) i++; //no one constraint, skip this derivation
				else
				{
					// check the constraints 
					foreach (string oneConstraint in allConstraints)
					{
						// Each token must occur exactly twice across the whole output, so a token
						// seen once or three times drops the solution. A token listed twice in
						// allConstraints only repeats the same check.
						if (countOne(output, oneConstraint) != 2)
						{
							delete = true;
							break;
						}
					}


					if (delete) //something has not been counted twice
					{	
						// The four lists are parallel by index, so all four lose the same entry. i
						// is not advanced because the next solution shifts into slot i.
						sollengths.RemoveAt(i);
						solinputs.RemoveAt(i);
						solvariables.RemoveAt(i);
						soloutputs.RemoveAt(i);
					}
					else 
					{
						// delete the special tags of +One
						soloutputs[i] = cleanUpOne(output);
						i++;
					}
				}
			}
			return soloutputs.Count;
		}

		/// <summary>
		/// Keeps only solutions whose length is at least fullLength, so a length equal to
		/// fullLength survives.
		/// </summary>
		internal int FilterLinesTooSmall(int fullLength, ArrayList sollengths, ArrayList solinputs, ArrayList solvariables, ArrayList soloutputs)
		{

			int i=0;
			while (i<soloutputs.Count)
			{
				int length = (int)sollengths[i];
				if (fullLength > length)
				{	
					sollengths.RemoveAt(i);
					solinputs.RemoveAt(i);
					solvariables.RemoveAt(i);
					soloutputs.RemoveAt(i);
				}
				else i++;
			}
			return soloutputs.Count;
		}


		/// <summary>
		/// Needs at least one solution, since index 0 is read unconditionally. All solutions tied
		/// at the maximum length are kept.
		/// </summary>
		private int KeepLongest(ArrayList sollengths, ArrayList solinputs, ArrayList solvariables, ArrayList soloutputs)
		{
			int longestlength=(int)sollengths[0];
			int i;
			for (i=1; i<sollengths.Count; i++)
			{
				if ((int)sollengths[i]>longestlength) longestlength=(int)sollengths[i];
			}
			i=0;
			while (i<sollengths.Count)
			{
				if ((int)sollengths[i]<longestlength)
				{	
					sollengths.RemoveAt(i);
					solinputs.RemoveAt(i);
					solvariables.RemoveAt(i);
					soloutputs.RemoveAt(i);
				}
				else i++;
			}
			return sollengths.Count;
		}

		/// <summary>
		/// Needs at least one solution, since index 0 is read unconditionally. All solutions tied
		/// at the minimum length are kept.
		/// </summary>
		private int KeepShortest(ArrayList sollengths, ArrayList solinputs, ArrayList solvariables, ArrayList soloutputs)
		{
			int shortestlength=(int)sollengths[0];
			int i;
			for (i=1; i<sollengths.Count; i++)
			{
				if ((int)sollengths[i]<shortestlength) shortestlength=(int)sollengths[i];
			}
			i=0;
			while (i<soloutputs.Count)
			{
				if ((int)sollengths[i]>shortestlength)
				{	
					sollengths.RemoveAt(i);
					solinputs.RemoveAt(i);
					solvariables.RemoveAt(i);
					soloutputs.RemoveAt(i);
				}
				else i++;
			}
			return sollengths.Count;
		}

		private void DeleteONCE(ArrayList output)
		{
			// Entries beginning with "+ONCE" become null rather than being removed, so the list
			// keeps its length.
			for (int j=0; j<output.Count; j++) 
			{
				string str=(string)output[j];
				if (str!=null && Dictionary.IndexOf("+ONCE", str)==0)
					output[j]=null;
			}
		}

		/*
		 * Check if every XREF tag "x.y" occurs as many times as its number y.
		 */
		private int FilterXrefs(ArrayList sollengths, ArrayList solinputs, ArrayList solvariables, ArrayList soloutputs)
		{
			// A label "XREF=3.2" keeps the solution only if exactly two labels in it carry the tag
			// "3.2". The count is compared with the part after the first dot, and a tag without a
			// dot is parsed whole.
			int ifinal=0;
			while (ifinal<solvariables.Count)
			{
				bool delete=false;
				ArrayList variables = (ArrayList)solvariables[ifinal];
				for (int j=0; j<variables.Count; j++) 
				{
					string label=(string)variables[j];
 					if (label!=null && label!="")
					{
						int pos=Dictionary.IndexOf("XREF=", label);
						if (pos!=-1)
						{
							string xrefThisTag;
							//read the reference x.y
							StringBuilder strb = new StringBuilder();
							// The tag is the run of digits and dots right after "XREF=", so
							// "XREF=3.2+N" gives "3.2".
							for (int k=pos+"XREF=".Length; k< label.Length && (char.IsDigit(label[k]) || label[k]=='.'); k++)
							{
								strb.Append(label[k]);
							}
							xrefThisTag = strb.ToString();
							int number=0;
							for (int l=0; l<variables.Count; l++)
							{
								string strl=(string)variables[l];
								if (strl!=null && strl!="")
								{
									int pos2= Dictionary.IndexOf("XREF=", strl);
									if (pos2!=-1)
									{
										StringBuilder s2 = new StringBuilder();
										string xrefThatTag;
										for (int k=pos2+"XREF=".Length; k< strl.Length && (char.IsDigit(strl[k]) || strl[k]=='.'); k++)
											s2.Append(strl[k]);
										xrefThatTag = s2.ToString();
										if (xrefThisTag==xrefThatTag)
											number++;
									}
								}
							}
							if (int.Parse(xrefThisTag.Substring(xrefThisTag.IndexOf('.')+1))!=number)
							{
								delete=true;
								break;
							}
						}
					}
				}

				if (delete)
				{
					sollengths.RemoveAt(ifinal);
					solinputs.RemoveAt(ifinal);
					solvariables.RemoveAt(ifinal);
					soloutputs.RemoveAt(ifinal);
				}
				else ifinal++;
			}
			return solvariables.Count;
		}

		//check if the lex entry matches the features in the morphoperator
		//input: lexcategory=INF, features=[A,INV], morphoperator=+INF+np, output: true
		//input: lexcategory=INF, features=[A,INV], morphoperator=+V,  output: false
		//input, lexcategory=V, features=[A,INV], morphoperator=+INF, output: false
		private bool LexInfoMatchOperator(string lexcategory, string[] lexfeatures, string morphoperator)
		{

			// Every operator feature other than the category must appear in lexfeatures, either as
			// a bare feature or as the name or value of a name=value feature. A null lexfeatures
			// accepts every feature.
			foreach (String w in Dictionary.getallfeatureswithoutplus(morphoperator))
			{
				if (w!=lexcategory)
				{
					// A and INV in input
					// A and INV in output
					if (lexfeatures!=null)
					{
						bool found=false;
						foreach (String l in lexfeatures)
						{
							if (w==l) {found=true; break;}
							if (l.IndexOf('=')!=-1)	
							{
								string pn, pv;
								Dictionary.GetPropertyNameValue(l, out pn, out pv);
								if (w==pn || w==pv) {found=true; break;}
							}
						}
						if (!found) return false;
					}
				}
			}
			return true;
		}

		private string[] GetValues(
			string text, /* Complete text to be matched */
			string varcompletename, /* Complete variable name to be parsed (like $1) ??? */
			out bool compoundvariable, /* Output variable! Boolean variable to indicate that the variable if composed of a number like $1.1 (boolean variable) ??? */
			ArrayList positions, /* The set of positions without the nulls */ 
			int rightmargin, /* The position of the right margin of the macro */
			ArrayList variables, /* The set of labels */
			int cpos, /* The current position that matches this variable */
			int ipos, /* The place where the variable was found in the set of labels */
			out Language lan1, /* Output variable! Language lan1 */
			Mft textmft,
			ArrayList annotations, /* The bag of annotations (Bug if we have morphological operators) ??? */
			int tunb)
		{
			// A leading '$' makes the variable global, and then all of its occurrences are
			// concatenated into one string. Otherwise only the nearest occurrence is used.
			lan1=null;
			compoundvariable=false;
			bool global=varcompletename[0]=='$';
			if (global) 
				varcompletename= varcompletename.Substring(1);
			string varname;
			// The name ends at the first '_' or at a '$' after index 0, whichever comes first.
			// "1_V" gives "1" and marks the variable compound.
			int compound1 = varcompletename.IndexOf('_');
			int compound2 = varcompletename.IndexOf('$', 1);
			int compound=compound1;
			if (compound==-1)
				compound=compound2;
			else if (compound2==-1)
				compound=compound1;
			else if (compound2<compound)
				compound=compound2;
			if (compound==-1)
			{
				compound= varcompletename.IndexOf('$');
				if (compound==-1) varname=varcompletename;
				else varname= varcompletename.Substring(0, compound);
			}

			else varname=varcompletename.Substring(0, compound);
			if (varname != varcompletename) compoundvariable=true;
			if (!global)
			{
				int localvarpos=-1;
				// The search includes ipos itself, and a preceding occurrence wins over a
				// following one.
				for (int i=ipos; i>=0; i--) //look backwards from the current point
				{
					string w=(string) variables[i];
					if (w != null && w.Length != 0)
						if (w == "$(" + varname) //w is a variable reference, so we found
						{
							localvarpos=i; break;
						}
				}
				if (localvarpos==-1) //if no local reference to a variable has been found, look forward
				{
					for (int i=ipos; i<variables.Count; i++)
					{
						string w=(string) variables[i];
						if (w != null && w.Length != 0)
							if (w == "$(" + varname)
							{
								localvarpos=i; break;
							}
					}
				}
				
				if (localvarpos == -1) return null;
				int cpos0=((int)positions[localvarpos]);
				string str=null;
				int end;

				// Depth counts nested "$(" labels so that the matching "$)" is found, not merely
				// the first one.
				int depth=0;
				int endindex=localvarpos+1;
				for (; endindex<variables.Count; endindex++)
				{
					str=(string)variables[endindex];
					if (str!=null && str.Length!=0)
						if (str[0]=='$' && str.Length>2 && str[1]=='(') depth++;
						else if (str[0]=='$' && str.Length>=2 && str[1]==')')
						{
							if (depth==0) break;
							depth--;
						}
				}
				if (endindex<positions.Count) end=((int) positions[endindex]);
				else return new string[] { "*NoClosingParenthesisForVariable " + varname + "*"};
				// Text after "$)" in the closing label is returned as the value instead of the
				// matched text.
				if (str!=null && str.Length>2)
				{
					return new string[] { str.Substring(2) };
				}
				if (varcompletename.Length==varname.Length)	
				{
					// after converting the string, text.Substring on UNICODE determines the positive of cpos and cpos0, not the number of bytes that are needed to represent that substring
					string derivedoutput = text.Substring(cpos0, end - cpos0).Trim();
					return new string[] { derivedoutput };
				}
				else 
				{						
					string varname2=GetLexFromVariable(variables, localvarpos, varname);
					ArrayList arglist = new ArrayList();
					arglist.Add(varname2);

					return ComputeDerivations(varcompletename.Substring(varname.Length), arglist, text, positions, out lan1, localvarpos+1, endindex);
				}
			}
			bool someInput=false;
			string[] results = new string[1];
			results[0]="";
			for (int i=0; i<variables.Count; i++)
			{
				string str=(string) variables[i];
				if (str!=null && str.Length!=0 && str==("$("+varname))
				{
					someInput=true;
					int cpos0=((int) positions[i]);
					int end;
					int endindex;
					str=null;
					int depth=0;
					for (endindex=i+1; endindex<variables.Count; endindex++)
					{
						str=(string)variables[endindex];
						if (str!=null && str.Length!=0)
							if (str[0]=='$' && str.Length>2 && str[1]=='(') depth++;
							else if (str[0]=='$' && str.Length>=2 && str[1]==')')
							{
								if (depth==0) break;
								depth--;
							}
					}
					if (endindex<positions.Count) end=((int) positions[endindex]);
					else 
					{results[0]+="*NoClosingParenthesisForVariable " + varname + "*";i=endindex; continue;}

					if (str!=null && str.Length>2)
					{
						results[0]+= str.Substring(2);
						i=endindex;
						continue;
					}

					// A zero-length span appends "*EmptyString*" rather than nothing.
					if (cpos0==end) 
					{
						results[0]+="*EmptyString*"; i=endindex; continue;
					}
					if (varcompletename.Length==varname.Length)
					{
						string derivedoutput = text.Substring(cpos0, end - cpos0).Trim();
						results[0]+=derivedoutput;
						// i jumps to the closing label so that labels nested inside are not
						// revisited.
						i=endindex;
					}
					else 
					{
						string varname2=GetLexFromVariable(variables, i, varname);
						ArrayList arglist=new ArrayList();
						arglist.Add(varname2);
						string[] allresult = ComputeDerivations(varcompletename.Substring(varname.Length), arglist, text, positions, out lan1, i+1, endindex);
						if (allresult==null) return null;
						results[0]+=allresult[0];
						i=endindex;
					}
				}
			}

			if (!someInput) 
			{	
				// With no "$(" occurrence, labels whose DELAF lex part equals the name are used
				// instead.
				for (int i=0; i<variables.Count; i++)
				{
					string str=(string) variables[i];
					string fvalue;
					string fsemantics;
					string flex;
					string fcaseconstr;
					if (str!=null && str.Length!=0 && Dictionary.ParseDELAF(str, out fvalue, out fsemantics, out flex, out fcaseconstr))
					{
						

						if (flex!=null && flex!="" && varname==flex)
						{
							someInput=true;
							int cpos0=((int) positions[i]);
							int end=i;
							if (varcompletename.Length==varname.Length)
							{
								int endi=((int) positions[ipos]);
								string derivedoutput = text.Substring(cpos0, endi - cpos0).Trim();
								results[0]+=derivedoutput;
								i=end;
							}
							else 
							{
								string varname2= (string)variables[i];
								ArrayList arglist=new ArrayList();
								arglist.Add(varname2);
								string[] allresult = ComputeDerivations(varcompletename.Substring(varname.Length), arglist, text, positions, out lan1, i, end);
								if (allresult==null) return null;
								results[0]+=allresult[0];
								i=end;
							}
						}
					}

				}
			}
			

			return results;
		}




		


		/* Note that in this place we don't return complete derivations. 
		 * E.g. listofresults[0] could be "A B" while listofresults[1] is "T B". In this case, this function returns
		 * "A B"
		 * "T B"
		 * such that at the end we could return
		 * "A B C D"
		 * "T B C D"
		 */
		private System.Collections.ArrayList RecDevelop(ArrayList listofresults, int index)
		{
			// The result count is the product of the array lengths, and any empty array empties
			// the whole result. The null base value lets the last element be added without a
			// trailing space.
			ArrayList temp = new ArrayList();
			if (index>=listofresults.Count)
			{
				temp.Add(null);
				return temp;
			}
			ArrayList c = RecDevelop(listofresults, index+1);
			string[] strl=(string[])listofresults[index];

			foreach (string a in strl)
			{
				foreach (string b in c)
				{
					if (b!=null)
						temp.Add(a+" "+b);
					else temp.Add(a);
				}
			}
			return temp;
		}

		int getDepth(int ipos, ArrayList variables)
		// ipos is where the variable was found. In this function, we return the graphlevel of the variable
		{
			// A label starting with ':' and longer than one character opens a level, and a bare
			// ":" closes it. Each scan stops once it leaves the level containing ipos, and the
			// deepest level seen in either direction is returned.
			int maxdepth=0;
			int depth=0;
			for (int i=ipos; i>=0; i--) //look backwards from the current point
			{
				string var=(string) variables[i];
				if (var != null && var.Length != 0)
				{
					if (var == ":") {depth++; if (depth>maxdepth) maxdepth=depth;}
					else if (var.Length>1 && var[0]==':') depth--;
					if (depth<0) break;
				}
			}
			
			depth=0;
			for (int i=ipos; i<variables.Count; i++)
			{
				string var=(string) variables[i];
				if (var != null && var.Length != 0)
				{
					if (var == ":") depth--;
					else if (var.Length>1 && var[0]==':') {depth++; if (depth>maxdepth) maxdepth=depth;}
					if (depth<0) break;
				}
			}
			return maxdepth;
		}

		int getThisLocalVariable(int ipos, string varname, ArrayList variables, int graphlevel)
		// input: find the variable varname at this position, with this graphlevel
		// output: the position of that variable, or else -1
		{
			// Only a "$(" label exactly graphlevel levels inside the level of ipos matches.
			// Scanning stops on leaving that level.
			int varpos=-1;
			int depth=0;
			int i;
			for (i=ipos; i>=0; i--) //look backwards from the current point
			{
				string var=(string) variables[i];
				if (var != null && var.Length != 0)
				{
					if (var == ":") depth++;
					else if (var.Length>1 && var[0]==':') depth--;
					if (depth<0) break;
					if (depth==graphlevel)
					{
						if (var == "$(" + varname) //w is a variable reference, so we found
						{
							varpos=i; break;
						}
					}
				}
			}
			if (varpos==-1) //if no local reference to a variable has been found, look forward
			{
				depth=0;
				for (i=ipos; i<variables.Count; i++)
				{
					string var=(string) variables[i];
					if (var != null && var.Length != 0)
					{
						if (var == ":") depth--;
						else if (var.Length>1 && var[0]==':') depth++;
						if (depth<0) break;
						if (depth==graphlevel)
						{
							if (var == "$(" + varname)
							{
								varpos=i; break;
							}
						}
					}
				}
			}
			return varpos;
		}

		int getThisLocalVariableAnywhere(int ipos, string varname, ArrayList variables)
			// input: find the variable varname from this position
			// output: the position of that variable, or else -1
		{
			int varpos=-1;
			for (int i=ipos; i>=0; i--) //look backwards from the current point
			{
				string var=(string) variables[i];
				if (var != null && var.Length != 0)
				{
					if (var == "$(" + varname) //w is a variable reference, so we found
					{
						varpos=i; break;
					}
				}
			}
			if (varpos==-1) //if no local reference to a variable has been found, look forward
			{
				for (int i=ipos; i<variables.Count; i++)
				{
					string var=(string) variables[i];
					if (var != null && var.Length != 0)
					{
						if (var == "$(" + varname)
						{
							varpos=i; break;
						}
					}
				}
			}
			return varpos;
		}

		int getThisGlobalVariable(int ipos, string varname, ArrayList variables)
			// input: find the variable varname from this position
			// output: the position of that variable, or else -1
		{
			// Same search as getThisLocalVariableAnywhere, ignoring graph levels: the nearest
			// preceding label first, then the following ones.
			int varpos=-1;
			for (int i=ipos; i>=0; i--) //look backwards from the current point
			{
				string var=(string) variables[i];
				if (var != null && var.Length != 0)
				{
					if (var == "$(" + varname) //w is a variable reference, so we found
					{
						varpos=i; break;
					}
				}
			}
			if (varpos==-1) //if no local reference to a variable has been found, look forward
			{
				for (int i=ipos; i<variables.Count; i++)
				{
					string var=(string) variables[i];
					if (var != null && var.Length != 0)
					{
						if (var == "$(" + varname)
						{
							varpos=i; break;
						}
					}
				}
			}
			return varpos;
		}

		/* Relevant new parameters:
		 * varvalue is the set of variables visible in the current point. 
		 * Each hashtable has as many elements as instances of the variable in the graph at that moment.
		 * In example 5_02_Bernard, string text would be like:
		 * "le jardinier Bernard prend le petit escalier de fer pour monter sur sa montagne de tuiles bleues"
		 * varname2= lemmatization de fer
		 * varname3= lemmatization $(1)+$(2)
		 * varname4= $4.1+$4.2+$3.1
		 * 
		 * Then tables are:
		 * Pos 0: $1=="le", 
		 * Pos 1: $1=="jardinier" LU_1=="JARDINIER"
		 * Pos. 2: LU_1=="JARDINIER", $2=="jardinier"
		 * Pos 3: LU_1=="JARDINIER", $2=="jardinier", LU_2=="Bernard"
		 * Pos 4: LU_1 == "JARDINIER", $2= "jardinier", LU_2="Bernard", $3 == "Bernard"
		 * Pos 5: LU_1 == "JARDINIER", $2= "jardinier", LU_2="Bernard", $3 == "Bernard", $4="le"
		 * Pos 6: LU_1 == "JARDINIER", $2= "jardinier", LU_2="Bernard", $3 == "Bernard", $4="le", LU_4="PETIT_ESCALIER_DE_FER"
		 * 
		 * Then. What we get for each expression of GetValues:
		 * Variable name = $4, we return an array like this:
		 * results[0]="BERNARD"
		 * results[1]="LE"
		 * Variable name = LU_4, we return an array like this:
		 * results[0]="PETIT_ESCALIER_DE_FER"
		 * Variable name = $4.1+$4.2+$3.1, we return an array like this:
		 * results[0]="LE+BERNARD+BERNARD"
		 * results[1]="BERNARD+BERNARD+BERNARD"
		 * ("1" must be the value of the last instance of $3 while "2" must be the value of the 
		 * second instance of $4)
		 * Variable name = LU_4+LU_4, we return an array like this:
		 * results[0]="PETIT_ESCALIER_DE_FER+PETIT_ESCALIER_DE_FER"
		 * Variable name = LU_$4.1+LU_$4.2+LU_$3.1, we return an array like this:
		 * results[0]="LE+BERNARD+BERNARD"
		 * results[1]="BERNARD+BERNARD+BERNARD"
		 * 
		 */
		private string[] New_GetValues(
			string text, /* Complete text to be matched */
			string varcompletename, /* Complete variable name to be parsed (like $_montest$var) */
			out bool compoundvariable, /* Output variable! Boolean variable to indicate that the variable if composed of a number like $1.1 (boolean variable) ??? */
			ArrayList positions, /* The set of positions without the nulls */ 
			int rightmargin, /* The position of the right margin of the macro */
			ArrayList variables, /* The set of labels */
			int ipos, /* The place where the variable was found in the set of labels */
			out Language lan1, /* Output variable! Language lan1 */
			Mft textmft,
			ArrayList annotations, /* The bag of annotations (Bug if we have morphological operators) ??? */
			int tunb,
			out ArrayList varvalues, // the variables visible at this moment (from 1, $, $_xxx, etc. to the variables themselves, like "Bernard"), and LU_ variables from $1
			out string errmessage)
		{
			lan1=null;
			compoundvariable=false;
			varvalues=null;
			errmessage=null;
			string varname; // e.g. $_xxx, $VAR, $VAR_PARIS+$2, $VAR_PARIS+$TOWN, $_xxx+$_PARIS_$_LYON+$123
			int compound1 = varcompletename.IndexOf('_');
			int compound2 = varcompletename.IndexOf('$', 1);
			int compound=compound1;
			if (compound==-1)
				compound=compound2;
			else if (compound2==-1)
				compound=compound1;
			else if (compound2<compound)
				compound=compound2;
			if (compound==-1)
			{
				compound= varcompletename.IndexOf('$');
				if (compound==-1) varname=varcompletename;
				else varname= varcompletename.Substring(0, compound);
			}
			else varname=varcompletename.Substring(0, compound);
			if (varname != varcompletename) compoundvariable=true;

			int thisvaluemaxpos; // 5 // The position (index) of the most recent place that contains the label with a lemma variable
			// For example;
			// 0. $(1
			// 1. +DET 2. $)
			// 3. $(2
			// 4. +N:ms 
			// That would be position 4 (so it refers to the position where the label $(1 is located)
			// If we wetted $LU_1, we get position 2
			int thisvaluepos;
			int localnextvarpos, graphnextvarpos;
			// graphnextvarpos is the index of the closing parenthesis that matches the variable,
			// localnextvarpos is its position in the text
			string[] results;

			// THIS uses the label at ipos itself as the opening point.
			if (varname=="THIS")
			{
				thisvaluemaxpos=ipos;
				thisvaluepos=(int) positions[thisvaluemaxpos]; // left position (byte offset) of this value
				graphnextvarpos = thisvaluemaxpos+1;
				while (graphnextvarpos < positions.Count && variables[graphnextvarpos]==null) graphnextvarpos++;
				if (graphnextvarpos >= positions.Count)
				{
					graphnextvarpos = thisvaluemaxpos;
					localnextvarpos = (int)positions[graphnextvarpos]; // right position (byte offset) of this value
				}
				else 
				{
					graphnextvarpos++;
					if (graphnextvarpos >= positions.Count) 
						localnextvarpos = rightmargin;
					else 
						localnextvarpos=((int) positions[graphnextvarpos]);
				}
			}
			else 
			{
				// A leading '@' marks a global variable and skips the graph-level search.
				if (varname[0]=='@') //global
					thisvaluemaxpos=getThisGlobalVariable(ipos, varname, variables);
				else
				{
					int maxdepth = getDepth(ipos, variables); 
					thisvaluemaxpos=-1;
					// Levels are tried nearest first, so a variable in the current graph hides one
					// in a nested graph.
					for (int graphlevel=0; graphlevel<=maxdepth; graphlevel++)
					{
						thisvaluemaxpos=getThisLocalVariable(ipos, varname, variables, graphlevel); 
						if (thisvaluemaxpos!=-1) break;
					}
				}
				if (thisvaluemaxpos==-1) thisvaluemaxpos=getThisLocalVariableAnywhere(ipos, varname, variables); // If there is no local variable in the current graph, we search it in any graphlevel (parent, son, whatever)
	
				// An unresolved name yields "*UNDEFINED*", which is also recorded in varvalues.
				if (thisvaluemaxpos==-1) 
				{
					results=new string[1];
					results[0]="*UNDEFINED*";
					varvalues = new ArrayList();
					Hashtable h=new Hashtable();
					h.Add(varname, results[0]);
					varvalues.Add(h);
					return results;
				}
				
				thisvaluepos=(int) positions[thisvaluemaxpos]; // left position of that variable
				string str=null;
				int endi=0;
				graphnextvarpos=thisvaluemaxpos+1;
				
				for (; graphnextvarpos<variables.Count; graphnextvarpos++)
				{
					str=(string)variables[graphnextvarpos];
					if (str!=null && str.Length!=0)
						if (str[0]=='$' && str.Length>2 && str[1]=='(') endi++;
						else if (str[0]=='$' && str.Length>=2 && str[1]==')')
						{
							if (endi==0) break;
							endi--;
						}
				}

				if (graphnextvarpos<positions.Count) localnextvarpos=(int) positions[graphnextvarpos];
				else 
				{
					errmessage= "No closing Parenthesis for variable " + varname;
					ConsoleLog.WriteLog(errmessage);
					return null;
				}
				// Text after "$)" that does not start with '$' is a literal value. "$)$1" instead
				// refers to variable 1, which is resolved recursively.
				if (str!=null && str.Length>2)
				{
					if (str[2]!='$') 
					{
						results = new string[1];
						results[0] = str.Substring(2);

						varvalues = new ArrayList();
						Hashtable h=new Hashtable();
						h.Add(varname, results[0]);
						varvalues.Add(h);

						return results;
					}

					// Wow! Nested lemmatization!
					// $(1
					// $:ms
					// $)
					// $(2
					// $*$1
					// $)

					bool nestedcompound;
					Language nestedlan;
					// The nested call uses graphnextvarpos as its right margin and fills
					// varvalues.
					string[] x=New_GetValues(text, str.Substring(3), out nestedcompound, positions, graphnextvarpos, variables, ipos, out nestedlan, textmft, annotations, tunb, out varvalues, out errmessage);
				
					if (varcompletename.Length==varname.Length)
						return x;

					ArrayList arglist2 = new ArrayList();

					string continu = varcompletename.Substring(varname.Length);

					// in this point, varvalues[0] must be the last value of $(2), this means ":sg" (e.g. the lemma of what we are processing)

					if (varvalues==null) return x;


					// The first entry from the nested call supplies the lexical label used for the
					// derivation.
					string lu1 = (string)(((Hashtable)varvalues[0])["LU_" + str.Substring(3)]);

					string entry, lemma, info; // Not in use
					if (lu1!=null && Dictionary.ParseDELAF(lu1, out entry, out lemma, out info))
					{
						ArrayList lexargs = new ArrayList();
						lexargs.Add(lu1);
						string[] y;
						if (continu == "$LENGTH")
						{
							y = new String[1];
							// $LENGTH counts the labels strictly between the opening and closing
							// labels: an opening at 3 and a closing at 6 give 2.
							y[0] = ( graphnextvarpos - thisvaluemaxpos - 1 ).ToString();
						}
						else
						{
							y=ComputeDerivations(continu, lexargs, text, positions, out lan1, thisvaluemaxpos+1, graphnextvarpos);
						}
						if (y!=null) arglist2.Add(y);
					}
					if (arglist2.Count==0) return null;
					ArrayList listofresults2 = RecDevelop(arglist2, 0);
					string[] rs=new string[listofresults2.Count];
					varvalues = new ArrayList();
					int er=0;
					foreach (string s in listofresults2)
					{
						rs[er++]=s;
						Hashtable h2= new Hashtable();
						h2.Add("LU_" + varname, lu1);
						h2.Add(varcompletename, s);
						varvalues.Add(h2);

					}
					return rs;
				}
			}

			if (varcompletename.Length==varname.Length)
			{
				string derivedoutput;
				results=new string[1];
				// Equal start and end positions give an empty value here, whereas GetValues
				// appends "*EmptyString*" for the same case.
				if (localnextvarpos==-1) 
					derivedoutput=Dictionary.CleanupText(text.Substring(thisvaluepos/100, (rightmargin-thisvaluepos)/100), false);
				else if (thisvaluepos==localnextvarpos) // $2 ::= +ms (e.g. nothing)
					derivedoutput="";
				else
				{
					// Positions are divided by 100 before they index text, so 1200 and 1750 select
					// Substring(12, 5). GetValues indexes text with positions undivided.
					int beglocal=thisvaluepos/100; // Issues with the utf-8 encoding
					int endlocal=localnextvarpos/100; // Issues with the utf-8 encoding
					derivedoutput=Dictionary.CleanupText(text.Substring(beglocal, endlocal - beglocal), false); 
				}
				results[0]=derivedoutput;
				// Don't trim the text
				// after converting the string, text.Substring on UNICODE determines the positive of thisvaluepos and localnextvarpos, not the number of bytes that are needed to represent that substring
				varvalues = new ArrayList();
				Hashtable h=new Hashtable();
				h.Add(varname, derivedoutput);
				string lutag=null;
				// The first DELAF-parsable label inside the span becomes the LU_ value.
				for (int i=thisvaluemaxpos+1; i<graphnextvarpos; i++)
				{
					string strl = (string)variables[i];
					string w1, w2, w3;
					if (strl!=null && Dictionary.ParseDELAF(strl, out w1, out w2, out w3))
					{lutag=strl; break;}
				}
				if (lutag!=null) 
					h.Add("LU_"+varname, lutag);
				varvalues.Add(h);
				return results;
			}
			else 
			{				
				ArrayList listofresults=new ArrayList();
				string continu = varcompletename.Substring(varname.Length);

				string[] arglist;

				// Loop that checks the values of LU_1, LU_2, LU_3, etc. JARDINIER; PARIS, LUXEMBOURG; BERNARD, etc.
				string lutag=null;
				// Each DELAF label in the span contributes one list of derivations, which
				// RecDevelop then combines. lutag ends up as the last such label.
				for (int j=thisvaluemaxpos+1; j<graphnextvarpos; j++)
				{
					string str = (string)variables[j];
					string w1, w2, w3;
					if (str!=null && Dictionary.ParseDELAF(str, out w1, out w2, out w3))
					{
						lutag=str;
						ArrayList arglist2=new ArrayList();
						arglist2.Add(str);

						if (continu == "$LENGTH")
						{
							arglist = new String[1];
							arglist[0] = ( graphnextvarpos - thisvaluemaxpos - 1 ).ToString();
							listofresults.Add(arglist);
							// $LENGTH stops at the first lexical label, so only one result list is
							// produced.
							break;
						}

						// '$' references after the first character are resolved one '+' element at
						// a time and joined back with '+' before deriving.
						if (continu.Substring(1).IndexOf("$") != -1) // continue=($4.1+$4.2+$3.1)
						{
							string [] elements = continu.Split(new Char [] {'+'});
							for (int i=0; i < elements.Length; i++)
							{
								if (elements[i][0] == '$')
								{
									bool c1=false;
									Language lan2;
									string [] var_value = New_GetValues(text, elements[i].Substring(1), out c1, positions, 0, variables, ipos, out lan2, null,
										null, 0,  out varvalues, out errmessage);
									if (var_value == null) return null;
									elements[i] = var_value[0];
								}
							}
							string continue2 = elements[0];
							for (int i=1; i<elements.Length; i++) continue2 += "+" + elements[i];
							continu=continue2;
						}

						arglist=ComputeDerivations(continu, arglist2, text, positions, out lan1, thisvaluemaxpos+1, graphnextvarpos);
						if (arglist!=null)
						{
							listofresults.Add(arglist);
						}
					}
				}
				if (listofresults.Count==0) return null;
				ArrayList listofresults2=RecDevelop(listofresults, 0); // Get the matched rules

				string[] valuestorun=new string[listofresults2.Count];
				varvalues = new ArrayList();
				int count=0;
				
				foreach (string s in listofresults2)
				{
					valuestorun[count++]=s;
					Hashtable h=new Hashtable();
					h.Add(varcompletename, s);
					h.Add("LU_"+varname, lutag);
					varvalues.Add(h);
				}
				return valuestorun;
			}
		}

		private int GetPositionIndex(string varcompletename, ArrayList variables, int ipos /* where the variable was found in the label */)
		{
			// Unlike GetValues, a '$' at index 0 also ends the name, so a name starting with '$'
			// yields an empty name.
			string varname;
			int compound = varcompletename.IndexOf('_');
			int compound2 = varcompletename.IndexOf('$');
			int compound3 = compound;
			if (compound3==-1)
				compound3=compound2;
			else if (compound2==-1)
				compound3=compound;
			else if (compound2<compound3)
				compound3=compound2;

			if (compound3==-1) varname=varcompletename;
			else varname= varcompletename.Substring(0, compound3);
			for (int i=ipos; i>=0; i--) //look backwards from the current point
			{
				string w=(string) variables[i];
				if (w != null && w.Length != 0)
					if (w == "$(" + varname) //w is a variable reference, so we found
						return i;
			}

			for (int i=ipos; i<variables.Count; i++)
			{
				string w=(string) variables[i];
				if (w != null && w.Length != 0)
					if (w == "$(" + varname)
						return i;
			}

			return -1;
		}


		internal string[] ProcessVariableInLabel(string currentline, Mft textmft, ArrayList annotations, int tunb, string label, ArrayList position, int rightmargin, ArrayList variable, int cpos, int ipos)
		// currentline is the line or lines that match a rule
		{
			// Holds every output variant, and a variable with several values multiplies the
			// variants.
			ArrayList values=new ArrayList();
			values.Add(new StringBuilder());
			for (int i=0; i<label.Length; ) 
			{	
				// Both the backslash and the following character are copied, so the escape
				// survives into the output.
				if (label[i]=='\\')//escaped non-special character
				{

					foreach (StringBuilder aux in values)
					{
						aux.Append(label[i]);
						aux.Append(label[i+1]);
					}
					i+=2;
				}
				else if (label[i]=='"') 
				{
					// Quoted text and its quotes are skipped and never copied.
					i++;
					while (i<label.Length && label[i]!='"') i++;
					i++;
				}
				else if (label[i]!='$') 
				{
					// Add label[i] to each element in the values array (because values[i] might be more than one
					/*
					    $(LOUISETTE_VISIONARY2_PRENOM
						:ms+SPECLEX=Louisette+SPECLEX=Visionary+SPECLEX=Paris
						:ms
						+NPr
						$)
					  The variable can be listed more than once (2x) in a transducer because of the visualization.
					*/
					foreach (StringBuilder aux in values)
					{
						aux.Append(label[i]);
					}

					i++;
				}
				else 
				{
					if (i+1<label.Length)
					{
						if (label[i+1]=='(' || label[i+1]==')')
						{
							foreach (StringBuilder aux in values)
							{
								aux.Append(label[i]);
							}

							// Only the '$' is copied here. The '(' or ')' is copied on the next
							// pass by the plain-character branch.
							i++;
							continue;
						}
					}

					if (i+1<label.Length && label[i+1]=='>') 
					{
						foreach (StringBuilder aux in values)
						{
							aux.Append(label[i]);
						}

						i++;
					}
					else if (i+1 == label.Length) 
					{
						foreach (StringBuilder aux in values)
						{
							aux.Append(label[i]);
						}

						i++;
					}
					else 
					{
						int newi;
						string varcompletename=Dictionary.getFullVariableName(label, i, out newi);
						i=newi;

						Language lan=null;
						if (variable.Count==0) 
						{	
							foreach (StringBuilder aux in values)
							{
								aux.Append("*UNDEFINED*");
							}
							return null;
						}
						bool compoundvariable;

						// The search starts from the last label, so the nearest preceding
						// occurrence is used.
						string[] aa= GetValues(currentline, varcompletename, out compoundvariable, position, rightmargin, variable, cpos, variable.Count-1, out lan, textmft, annotations, tunb);
						if (aa==null) 
						{
							foreach (StringBuilder aux in values)
							{
								aux.Append("*UNDEFINED*");
							}
							return null;
						}

						ArrayList newvalues=new ArrayList();

						// The order is value-major: variants [a, b] with values [x, y] give ax,
						// bx, ay, by.
						for (int k=0; k<aa.Length; k++)
						{
							for (int j=0; j<values.Count; j++)
							{
								StringBuilder newsb = new StringBuilder(values[j].ToString());
								newsb.Append(aa[k]);
								newvalues.Add(newsb);
							}
						}
						values=newvalues;
					}
				}
			}
			for (int i=0; i<values.Count; i++)
			{
				StringBuilder aux = (StringBuilder)values[i];
				values[i]=aux.ToString();
			}
			string[] ret = new string[values.Count];
			values.CopyTo(ret);
			return ret;
		}

	}
}
