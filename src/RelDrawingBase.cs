using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections;
using System.IO;

namespace MathSpeakWrite
{
[Serializable()]
public abstract class RelDrawingBase
{
	public int ID;
	internal RelDrawingBase prev;
	internal RelDrawingBase next;
	internal int parents;
	public float width;
	public float height;

	/// <summary>
	/// IDs come from one static counter shared by every element and are only used to label nodes in
	/// debug text.
	/// </summary>
	[NonSerialized] static public int nextID = 0;
	[NonSerialized] static public int hbuf = 3;

	[NonSerialized] static public Font normal14;  
	[NonSerialized] static public Font normal12;  
	[NonSerialized] static public Font normal10;
	[NonSerialized] static public Font greek14;  
	[NonSerialized] static public Font greek12;  
	[NonSerialized] static public Font greek10;  

	[NonSerialized] static public SolidBrush b;
	[NonSerialized] static public SolidBrush b_red;
	[NonSerialized] static public Pen p;
	[NonSerialized] static public Pen p_red;

	[NonSerialized] static public string[] texHexArray;
	[NonSerialized] static public string[] texSymbolArray;
	[NonSerialized] static public string[] mathMLHexArray;
	[NonSerialized] static public string[] mathMLSymbolArray;

	public static void initPFC()
	{
		b = new SolidBrush(Color.Black);
		b_red = new SolidBrush(Color.MidnightBlue);
		p = new Pen(b);
		p_red = new Pen(b_red,2.0F);

		normal14 = new Font("Times New Roman",14);
		greek14 = new Font("Symbol",14);

		normal12 = new Font("Times New Roman",12);
		greek12 = new Font("Symbol",12);

		normal10 = new Font("Times New Roman",10);
		greek10 = new Font("Symbol",10);		
	}

	public static float max (float a, float b)
	{
		 return ( (a>b)? a : b);
	}

	public static float max (float a, float b, float c)
	{
		if (a >= b && a >= c)
			return a;
		if (b >= a && b >= c)
			return b;
		return c;
	}

	public static float min (float a, float b, float c, float d)
	{
		if (a <= b && a<= c && a <= d)
			return a;
		if (b <= a && b <= c && b <= d)
			return b;
		if (c <= a && c<= b && c <= d)
			return c;
		return d;
	}

	public static float max (float a, float b, float c, float d)
	{
		if (a >= b && a>= c && a >= d)
			return a;
		if (b >= a && b >= c && b >= d)
			return b;
		if (c >= a && c >= b && c >= d)
			return c;
		return d;
	}
	

	public RelDrawingBase(RelDrawingBase prev, int num_parents)
	{
		this.prev = prev;
		parents = num_parents;
		next = null;
		ID = nextID;
		nextID +=1;
	}

	#region Abstract_Functions
	public abstract void draw(float x, float y, Graphics g);
	#endregion
	#region Abstract_List_Functions
		public abstract void listDraw(float x, float y, Graphics g);
		public abstract float highestY(float presy);
		public abstract float lowestY (float presy);

		public abstract float listHeightBelowDrawY();
		public abstract float listHeightAboveDrawY();
		public abstract float listWidth();
		public abstract string listConvertToTex();
		public abstract string listConvertToMathML();
	    public abstract void replaceRefFor (RelDrawingBase initRef, 
		 RelDrawingBase repRef);

		public abstract RelDrawingBase listRDBAtCoords(float x, float y, 
                                                     float click_x, float click_y, 
                                                     Graphics g);
		
    #endregion

	#region MathSpeak

		/// <summary>
	/// marks the places around this rdb that it can put color boxes down.
	/// Will be used if/when we allow insert and delete
	/// </summary>
	public virtual void addNeighborCBs()
	{
	}

	/// <summary>
	/// removes all color boxes around this RDB
	/// </summary>
	public virtual void removeNeighborCBs()
	{
	}

	/// <summary>
	/// This function finds all the substrings in a passed in string
	/// that are represntations of numbers.  For example: 
	/// one trillion five hundred ninety one
	/// will be converted to 
	/// 1000000000000 500 90 1
	/// This function is used for handling dictation input.
	/// </summary>
	/// <param name="textToParse"> The sentence to be parsed </param>
	/// <returns> the translated sentence as a string </returns>
	public static string convertTextToNumbers(string textToParse)
	{
		// Input is a spoken sentence already turned into number words as digits, for example
		// "1000000000000 5 100 90 1".
		string[] strings = textToParse.Split(' ');
		string res = "";
		bool wasNum = false;
		bool writenVal = false;
		bool lastWasSmallNum = false;
		long numBuf = 0;
		long exp = 0;

		for (int i=0; i<strings.Length; i++)
		{
			// -1 marks a word that is not a number, so a literal "-1" token is treated as text.
			long numVal = -1;
			try
			{
				 numVal = Convert.ToInt64(strings[i]);
			}
			catch{}

			if (numVal == -1)
			{
				if (wasNum && !writenVal)
				{
					// Any pending hundreds and units are added to the scaled total before the text
					// word is written, e.g. "5 100 90 1 x" gives 591.
					numBuf += exp;
					res = res + " " + numBuf + " ";
					numBuf = 0;
					exp = 0;
				}
				wasNum = false;
				writenVal = false;
				lastWasSmallNum = false;
				res = res + " " + strings[i] + " ";
			}
			else
			{
				if (numVal < 10)
				{
					// Two single digits in a row are read digit by digit, as in "4 2", and are
					// written out separately instead of summed.
					if (lastWasSmallNum)
					{
						if (!writenVal)
							res = res + " " + 
								Convert.ToInt32(strings[i-1]);
						writenVal = true;
					}
				}
				// A scale word multiplies what was gathered so far and adds it to the total: "5
				// 100 2 1000" gives 502000.
				if (numVal == 1000000000000 ||
					numVal == 1000000000 ||
					numVal == 1000000 ||
					numVal == 1000)
				{
					if (exp == 0)
						exp = 1;
					numBuf += exp * numVal;
					exp = 0;
				}
				else if(numVal == 100)
				{
					// Hundreds multiply the pending value, so "3 100" leaves exp at 300 until a
					// scale word or the end.
					if (exp == 0)
						exp = 1;
					exp *= 100;
				}
				else if (writenVal)
				{
					res = res + numVal;
					wasNum = false;
					numBuf = exp = 0;

				}
				else
				{
					exp += numVal;
				}
				if (numVal < 10)
				{
					lastWasSmallNum = true;
				}
				else
				{
					lastWasSmallNum = false;
				}
				wasNum = true;
			}
		}

		// Flushes a number still open at the end of the sentence.
		if(wasNum && !writenVal)
		{
			numBuf += exp;
			res += numBuf;
		}
		return res.Trim();
	}

		/// <summary>
		/// gives the height in pixels of an entire Linked List which contains 
		/// this rdb regardless of what region is currently in view.
		/// </summary>
		/// <returns> A float representing the height in pixels of the list </returns>
		public virtual float listHeight()
		{
			// Both extremes are measured from zero, so the difference is the total height; a
			// negative result is clamped to zero.
			float val = lowestY(0) - highestY(0);
			return val < 0 ? 0 : val;
		}
		#endregion
		#region Linked_List_Functions
		/// <summary>
		/// Tries to get this RDB's corresponding symbol to the given level.  
		/// This hasn't been heavily tested yet.
		/// </summary>
		/// <param name="targetNumParents"> the depth into the symbol we wish to access </param>
		/// <returns> A pointer to the RDB at the depth for the (sub,sup)script. May retrun null </returns>
		public virtual RelDrawingBase listGetParentAtLevel
		(int targetNumParents)
		{
			// Walks back through prev until an element at or above the target depth is found; if
			// prev becomes null first this throws.
			if (parents <= targetNumParents)
				return this;
			return prev.listGetParentAtLevel(targetNumParents);
		}

		/// <summary>
		/// Changes the parents value of this element and every element after it
		/// when adding and deleting elements in an equation
		/// </summary>
		/// <param name="delta"> whether or not we are adding or subtracting from the parents
		/// value for this instance of the RDB. This value should only be -1 or 1 </param>
		/// <param name="g"> graphics context handed on down the list </param>
		public virtual void listChangeParents(int delta, Graphics g)
		{
			// The change is applied to this element and every later one, so a whole run moves into
			// or out of a nested level together.
			parents += delta;
			if (next != null)
				next.listChangeParents(delta,g);
		}

		/// <summary>
		/// This method gets the string values of the symbols at all the objects
		/// until we reach null as the next pointer.
		/// </summary>
		/// <returns> A human-readable textual object of the LinkedList </returns>
		public virtual string listDebugStr()
		{
			return ToString() + '\n' + (next != null ? next.listDebugStr() : "");
		}

		public void readTexArrays()
		{
			texHexArray = new string[200];
			texSymbolArray = new string[200];

			StreamReader sr = new StreamReader("texHexArray.txt");
			string str = "a";
			int i=0;
			while (str != null)
			{
				// The null that ends the file is also stored, and a file longer than 199 lines
				// would overrun the array.
				texHexArray[i] = str = sr.ReadLine();
				i++;
				}
				sr.Close();

			sr = new StreamReader("texSymbolArray.txt");
			str = "a";
			int j = 0;
			while (str != null)
			{
				texSymbolArray[j] = str = sr.ReadLine();
				j++;
			}
			sr.Close();
		}

		public void readMathMLArrays()
		{
			mathMLHexArray = new string[200];
			mathMLSymbolArray = new string[200];

			StreamReader sr = new StreamReader("mathMLHexArray.txt");
			string str = "a";
			int i=0;
			while (str != null)
			{
				mathMLHexArray[i] = str = sr.ReadLine();
				i++;
			}
			sr.Close();

			sr = new StreamReader("mathMLSymbolArray.txt");
			str = "a";
			int j = 0;
			while (str != null)
			{
				mathMLSymbolArray[j] = str = sr.ReadLine();
				j++;
			}
			sr.Close();
		}

		public virtual RelDrawingBase listGetRoot()
		{
			RelDrawingBase retRDB = this;
			while (retRDB.prev != null)
				retRDB = retRDB.prev;
			return retRDB;
		}

		public virtual void insertRDBAfter(RelDrawingBase startSym,
			RelDrawingBase endSym)
		{
			if (next != null)
			{
				// startSym to endSym must already be linked together; the old next is moved to
				// follow endSym.
				endSym.next = next;
				next.prev = endSym;
			}
			next = startSym;
			startSym.prev = this;
		}

		public virtual void replaceSelfWith(RelDrawingBase first,
			RelDrawingBase last)
		{
			// The previous element, which may hold this one as a child slot rather than as next,
			// is told to point at first instead.
			if (prev != null)
				prev.replaceRefFor(this, first);
			first.prev = prev;

			if (next != null)
				next.prev = last;
			last.next = next;
		}

		public virtual void toogleNeighborCBDraw(bool isOn)
		{
			if (next != null && next.GetType() == typeof(ColorBoxRDB))
				((ColorBoxRDB) next).drawSelf = isOn;
		}

		public virtual bool wasClickedOn(float x, float y, float click_x,
			float click_y)
		{
			if ( (click_x > x && click_x < x+width) && (click_y > y &&
				click_y < y+height))
				return true;
			return false;
		}

		public virtual void deleteSelf()
		{
			removeNeighborCBs();
			if (prev != null && next != null)
			{
				// The element after this one takes its place in the list or in the parent slot.
				prev.replaceRefFor(this,next);
				next.prev = prev;
			}
			else if (prev != null && next == null)
				prev.replaceRefFor(this,null);
			else if (next != null && prev == null)
				next.prev = prev;
		}
		#endregion
		#region Recognition
		/// <summary>
		/// Goes through the incoming list of translated strings and parses them.
		/// For each special token encountered a new RelDrawingBase is made and tied into
		/// the equation with the correct colorboxes and such.  Any other string becomes
		/// a new SymbolRDB.
		/// </summary>
		/// <param name="strs"> The list of strings </param>
		/// <param name="sel"></param>
		/// <param name="lastCB"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		public static RelDrawingBase RecAddStr(ArrayList strs, RelDrawingBase sel,
			ColorBoxRDB lastCB, Graphics g)
		{
			RelDrawingBase ret = sel;
			ColorBoxRDB pasPnt = null;

			// Each call handles one token, then removes it and recurses, so strs is emptied as the
			// equation is built.
			if (strs.Count == 0)
				return sel;
			int lvl;
			if (lastCB != null)
				lvl = lastCB.parents;
			else
				lvl = sel.parents;
			string item = (string) strs[0];
			// Division, nth root and square root become new elements; for the roots the radicand
			// box is passed on so the next token goes inside.
			if (item == "@D" || item == "@d")
				ret = new DivisionRDB(sel, lvl);
			else if (item == "@N" || item == "@n")
			{
				ret = new NRootRDB(sel, lvl);
				pasPnt = (ColorBoxRDB) ((NRootRDB) ret).rad;
			}
			else if (item == "@S" || item == "@s")
			{
				ret = new SqrtRDB(sel, lvl);
				pasPnt = (ColorBoxRDB) ((SqrtRDB) ret).rad;
			}
			else if (item == "@2")
			{
				// "@2" and "@3" set a squared or cubed exponent on a plain symbol and leave the
				// selection unchanged.
				if (sel!=null && sel.GetType() == typeof(SymbolRDB))
				{
					((SymbolRDB) sel).exp = new SymbolRDB( 
						sel, sel.parents+1, "2", g);
				}

			}
			else if (item == "@3")
			{
				if (sel!=null && sel.GetType() == typeof(SymbolRDB))
				{
					((SymbolRDB) sel).exp = new SymbolRDB( 
						sel, sel.parents+1, "3", g);
				}
			}
			else if (item == "@L" || item == "@l")
			{
				if (sel != null && sel.GetType() == typeof(SymbolRDB))
				{
					pasPnt = new ColorBoxRDB(sel, 1 + 
						sel.parents);
					((SymbolRDB) sel).sub = pasPnt;
				}
			}
			else if (item == "@P" || item == "@p")
			{
				if (sel != null && sel.GetType() == typeof(SymbolRDB))
				{
					pasPnt = new ColorBoxRDB(sel, 1 +
						sel.parents);
					((SymbolRDB) sel).exp = pasPnt;
				}
			}
			/* newOver */
			else if (item == "@O" || item == "@o")
			{
				if (sel == null)
				{
					DivisionRDB temp;
					ret = temp = new DivisionRDB(null,0);
					pasPnt = (ColorBoxRDB) temp.bot;
				}
				else
				{
					// The selected symbol becomes the top of a new fraction: the fraction takes
					// its place, the symbol moves one level deeper, what followed the symbol
					// follows the fraction, and writing continues in the bottom box.
					DivisionRDB newOver = new DivisionRDB(sel.prev, sel.parents);
					if (sel.prev != null)
					{
						sel.prev.replaceRefFor(sel,newOver);
					}
					sel.prev = newOver;
					newOver.setTop(sel);
					if (sel.next != null)
						newOver.replaceRefFor(newOver.next, sel.next);
					sel.next = new ColorBoxRDB(sel, sel.parents);
					sel.listChangeParents(1,g);
					pasPnt = (ColorBoxRDB) newOver.bot;
					sel = ret = newOver;
				}
			}
			/* end newOver */
			else 
				ret = new SymbolRDB(sel, lvl, item, g);

			// Without a target box the new element is put in after the selection, ahead of what
			// followed it; with one it replaces that box in its parent.
			if (lastCB == null)
			{
				if (sel != ret)
				{
					sel.insertRDBAfter(ret, ret);
				}
			}
			if(lastCB != null)
			{
				if (lastCB.prev != null)
				{
					if (ret != sel)
						lastCB.prev.replaceRefFor(lastCB, ret);
				}
			}
			strs.RemoveAt(0);
			return RecAddStr(strs,ret,pasPnt,g);
		}



		/// <summary>
		/// Takes the incoming translated text, splits it into tokens and inserts them
		/// into the equation at the selected position
		/// </summary>
		/// <param name="text"></param>
		/// <param name="sel"></param>
		/// <param name="lastCB"></param>
		/// <param name="g"></param>
		/// <returns></returns>
		public static RelDrawingBase addWithStr(String text, RelDrawingBase sel, 
			ColorBoxRDB lastCB, Graphics g)
		{
			string[] tmpArr = tokStrings(text);
			if (tmpArr.Length == 0)
				return sel;
			ArrayList strs = new ArrayList();
			foreach (string str in tmpArr)
				strs.Add(str);
			RelDrawingBase ret = RecAddStr(strs, sel, lastCB , g);

			if (ret != null)
			{
				if (lastCB != null)
				{
					// The result may be inside a nested slot; it is walked back to the level of
					// the starting box or selection so the caller keeps its place.
					if (lastCB.parents != ret.parents)
						ret = ret.listGetParentAtLevel(lastCB.parents);
				}
				else
				{
					if (sel != null && ret.parents != sel.parents)
						ret = ret.listGetParentAtLevel(sel.parents);
				}
			}
			if (lastCB != null && lastCB.next != null)
			{
				// Whatever followed the filled box is hung after the result so the rest of the
				// equation is kept.
				ret.next = lastCB.next;
			}
			return ret;
		}
		#endregion
		#region Utility Methods
		/// <summary>
		/// This function takes in a string of space delimited command values and token
		/// characters and splits it into it's smallest relevant parts.  Special tokens
		/// are kept as items of their own, the @B, @U and @I prefixes are joined to the
		/// following string, and other tokens starting with @ (except @x) are dropped.
		/// </summary>
		/// <param name="text">The Text to be broken into smaller tokens </param>
		/// <returns> An array of strings containing the tokens from splitting the original text </returns>
		private static string[] tokStrings(string text)
		{
			int i;
			string[] strs;
			string buf = "";
			char[] delims = new char[]{' '};
			ArrayList arr = new ArrayList();


			strs = text.Split(delims);
			for (i=0; i<strs.Length; i++)
			{
				if(strs[i].Length != 0)
				{
				// Style prefixes are buffered and joined to the following word, as in "@B x"
				// becoming one token.
				if (strs[i] == "@B" || strs[i] == "@b" ||
					strs[i] == "@u" || strs[i] == "@U" ||
					strs[i] == "@I" || strs[i] == "@i")
					buf += strs[i] + " ";
				else if (strs[i] == "@D" || strs[i] == "@d" ||
					strs[i] == "@n" || strs[i] == "@N" ||
					strs[i] == "@S" || strs[i] == "@s" ||
					strs[i] == "@2" || strs[i] == "@3" ||
					strs[i] == "@O" || strs[i] == "@o" ||
					strs[i] == "@e" || strs[i] == "@E" ||
					strs[i] == "@L" || strs[i] == "@l" ||
					strs[i] == "@P" || strs[i] == "@p")
					arr.Add(strs[i]);
				else if (!(strs[i][0] == '@' && 
					strs[i][1] != 'x'))
				{
					if (strs[i].Length > 0)
					{
						buf += strs[i];
						arr.Add(buf);
						buf = "";
					}
				}
				}
			}
			strs = (string[]) arr.ToArray(typeof(string));
			return strs;
		}

		#endregion

	}
}
