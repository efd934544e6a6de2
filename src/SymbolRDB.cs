/*
 * Lays out, draws, hit-tests and exports one math symbol as a node with three child chains: next
 * continues along the baseline, exp sits above and sub sits below. The symbol's text can carry
 * @-codes for bold, italic, underline, and "@x" plus two hex digits for a character drawn in the
 * symbol font. listDraw draws the symbol, places sub and exp at x+width, and places next past the
 * wider script plus hbuf. listRDBAtCoords, listWidth, highestY and lowestY repeat these offsets,
 * so all of them must change together. setFonts must run before recalcDimensions, because the
 * measuring reads normalF and greekF.
 */
using System;
using System.Drawing;
namespace MathSpeakWrite
{
	[Serializable()]
	public class SymbolRDB:RelDrawingBase
	{
		internal string text;
		internal RelDrawingBase exp;
		internal RelDrawingBase sub;
		/// <summary>
		/// Set by setFonts from the nesting depth in parents. Both fonts feed every width, height
		/// and draw call.
		/// </summary>
		public Font normalF;
		public Font greekF;
		/// <summary>
		/// Children and text are assigned before measuring, because strWidthRec reads next, sub and
		/// exp to size the large-symbol codes.
		/// </summary>
		public SymbolRDB(RelDrawingBase prev, int num_parents, string daText,RelDrawingBase next,RelDrawingBase sub,RelDrawingBase exp,bool CBs,Graphics g):base(prev,num_parents)
		{
			this.next= next;
			this.exp = exp;
			this.sub = sub;
			this.text = daText;
			this.setFonts();
			this.recalcDimensions(g);
			toogleNeighborCBDraw(CBs);
		}
		/// <summary>
		/// The chained constructor measures with null children first. The placeholders are
		/// installed afterwards, and the scripts get parents+1 so setFonts gives them a smaller
		/// font.
		/// </summary>
		public SymbolRDB(RelDrawingBase prev, int num_parents, string daText,Graphics g):this(prev,num_parents,daText,null,null ,null ,false ,g)
		{

			this.next = new ColorBoxRDB(this,num_parents);
			this.exp =  new ColorBoxRDB(this,num_parents+1);
			this.sub =  new ColorBoxRDB(this,num_parents+1);
		}
		/// <summary>
		/// A box is inserted only in front of a chain whose head is not already a box, so repeated
		/// calls add no duplicates. insertRDBAfter makes the old head follow the new box.
		/// </summary>
		public override void addNeighborCBs()
		{
			if(this.next!=null && this.next.GetType()!=typeof(ColorBoxRDB))
			{
				ColorBoxRDB temp1 = new ColorBoxRDB(this,parents);
				this.insertRDBAfter(temp1,temp1);
			}
			if(this.exp!=null && this.exp.GetType()!=typeof(ColorBoxRDB))
			{
				ColorBoxRDB temp1 = new ColorBoxRDB(this,parents+1);
				this.insertRDBExp(temp1,temp1);
			}
			if(this.sub!=null && this.sub.GetType()!=typeof(ColorBoxRDB))
			{
				ColorBoxRDB temp1 = new ColorBoxRDB(this,parents+1);
				this.insertRDBSub(temp1,temp1);
			}
			toogleNeighborCBDraw(true);
		}
		/// <summary>
		/// A leading box is unlinked only when something follows it. A box that is alone in its
		/// chain stays as the placeholder, so this never leaves next, exp or sub null.
		/// </summary>
		public override void removeNeighborCBs()
		{
			if(this.next!=null && this.next.GetType()==typeof(ColorBoxRDB))
			{
				if(this.next.next!=null)
				{
					this.next = this.next.next;
					this.next.prev = this;
				}
			}
			if(this.exp!=null && this.exp.GetType()==typeof(ColorBoxRDB))
			{
				if(this.exp.next!=null)
				{
					this.exp = this.exp.next;
					this.exp.prev = this;
				}
			}
			if(this.sub!=null && this.sub.GetType()==typeof(ColorBoxRDB))
			{
				if(this.sub.next!=null)
				{
					this.sub = this.sub.next;
					this.sub.prev = this;
				}
			}
			toogleNeighborCBDraw(false);
		}
		/// <summary>
		/// There are three cases. With both neighbours, the base class unlinks this node. As a
		/// chain head, only the follower's prev is cleared. As a tail, the owner's slot gets a
		/// fresh ColorBoxRDB, so the slot is not left empty.
		/// </summary>
		public override void deleteSelf ()
		{
			if(this.next!=null && this.prev!=null)
			{
				base.deleteSelf();
			}
			else if(this.next!=null && this.prev==null)
			{
				this.next.prev=null;
			}
			else if(this.prev!=null && this.next==null)
			{
				this.prev.replaceRefFor(this,new ColorBoxRDB(this.prev,this.parents));
			}
		}
		/// <summary>
		/// Starts with Regular style, and each code in text adds to it. The end x that drawAString
		/// returns is ignored.
		/// </summary>
		public override void draw(float x,float y,Graphics g)
		{
			this.drawAString(g,this.text,FontStyle.Regular,this.normalF,this.greekF,x,y);
		}
		/// <summary>
		/// Returns the smallest y, which is the topmost point since y grows downward. The scripts
		/// are measured from their own baselines and next from the same presy. A null chain falls
		/// back to this symbol's top.
		/// </summary>
		public override float highestY(float presy)
		{
			
			float subY = (this.sub==null)?this.calcTopY(presy):this.sub.highestY(this.calcSubY(presy));
			float expY = (this.exp==null)?this.calcTopY(presy):this.exp.highestY(this.calcExpY(presy));
			float nextY = (this.next==null)?this.calcTopY(presy):this.next.highestY(presy);
			return RelDrawingBase.min(this.calcTopY(presy),subY,expY,nextY);

		}
		/// <summary>
		/// Mirrors highestY, using each bottom, top+height, and taking the maximum.
		/// </summary>
		public override float lowestY(float presy)
		{
			float subY = (this.sub==null)?(this.calcTopY(presy)+this.height):this.sub.lowestY(this.calcSubY(presy));
			float expY = (this.exp==null)?(this.calcTopY(presy)+this.height):this.exp.lowestY(this.calcExpY(presy));
			float nextY = (this.next==null)?(this.calcTopY(presy)+this.height):this.next.lowestY(presy);
			return RelDrawingBase.max(this.calcTopY(presy)+this.height,subY,expY,nextY);		
		}
		/// <summary>
		/// Re-measures first, because for the large-symbol codes the height depends on the
		/// children's current sizes. Example: width 10 with scripts of width 6 and 4 puts next at
		/// x+16+hbuf.
		/// </summary>
		public override void listDraw(float x, float y, Graphics g)
		{
			this.recalcDimensions(g);
			this.draw(x,this.calcTopY(y),g);
			if(this.sub!=null){
				this.sub.listDraw(x+this.width,this.calcSubY(y),g);

			}
			if(this.exp!=null){
				this.exp.listDraw(x+this.width,this.calcExpY(y),g);

			}
			if(this.next!=null)
			{
				this.next.listDraw(x+(this.width+this.calcExpSubWidth())+RelDrawingBase.hbuf,y,g);
			}
		}
		/// <summary>
		/// Height is zeroed because strHeight keeps the larger of the font heights and the current
		/// height. Without the reset, a smaller font would keep the old height. It expects all
		/// three chains to be non-null.
		/// </summary>
		public override void listChangeParents(int delta,Graphics g)
		{
			this.parents +=delta;
			this.setFonts();
			this.height = 0;
			this.recalcDimensions(g);
			this.next.listChangeParents(delta,g);
			this.exp.listChangeParents(delta,g);
			this.sub.listChangeParents(delta,g);
		}
		/// <summary>
		/// Tries this symbol first, then next, sub and exp, using listDraw's offsets, and the first
		/// hit wins. Null means nothing was hit.
		/// </summary>
		public override RelDrawingBase listRDBAtCoords(float x, float y, float click_x, float click_y, Graphics g)
		{
			if(this.wasClickedOn(x,y,click_x,click_y))
				return this;
			else
			{
				RelDrawingBase rdb;
				if(this.next!=null)
				{
					rdb = this.next.listRDBAtCoords(x+(this.width+this.calcExpSubWidth())+RelDrawingBase.hbuf,y,click_x,click_y,g);
					if(rdb!=null)
						return rdb;
				}
					if(this.sub!=null)
					{
						rdb = this.sub.listRDBAtCoords(x+this.width,this.calcSubY(y),click_x,click_y,g);
						if(rdb!=null)
							return rdb;
					}
					if(this.exp!=null)
					{
						rdb = this.exp.listRDBAtCoords(x+this.width,this.calcExpY(y),click_x,click_y,g);
						if(rdb!=null)
							return rdb;
					}
				return null;
			}

		}
		/// <summary>
		/// Measured from draw y 0. A negative top is content above the baseline and is returned as
		/// a positive distance, else 0.
		/// </summary>
		public override float listHeightAboveDrawY()
		{
			float topY = this.highestY(0);
			return (topY<0)?(-1*topY):0;
		}
		public override float listHeightBelowDrawY()
		{
			return this.lowestY(0);
		}
		/// <summary>
		/// Matches listDraw: next starts after width, the wider script and hbuf. It requires next
		/// to be non-null.
		/// </summary>
		public override float listWidth()
		{
			float nextW=0,expW=0,subW=0;

			nextW = this.next.listWidth();
			if(this.exp!=null)
			{
				expW = this.exp.listWidth();
			}
			if(this.sub!=null)
			{
				subW = this.sub.listWidth();
			}
		
			return this.width+RelDrawingBase.hbuf+nextW+RelDrawingBase.max(subW,expW);
		}
		public override string listDebugStr()
		{
			return this.ToString()+'\n'+exp.listDebugStr()+this.next.listDebugStr()+this.sub.listDebugStr();
		}
		/// <summary>
		/// An empty script or follower is left out. Example: text x with exp 2 and sub i gives
		/// "x^{2}_{i}", then a space and the next chain's TeX.
		/// </summary>
		public override string listConvertToTex ()
		{
			string myTeX = this.textToTex();
			if(this.exp.listConvertToTex()!="")
				myTeX+="^{"+this.exp.listConvertToTex()+"}";
			if(this.sub.listConvertToTex()!="")
				myTeX+="_{"+this.sub.listConvertToTex()+"}";
			if(this.next.listConvertToTex()!="")
				myTeX+=" "+this.next.listConvertToTex();
			return myTeX;
		}
		/// <summary>
		/// Picks msubsup when both scripts are non-empty, otherwise msub or msup, otherwise the
		/// bare text. The next chain's markup is appended with no separator.
		/// </summary>
		public override string listConvertToMathML ()
		{
			string myMML = "";
			string mySubMML = this.sub.listConvertToMathML();
			string myExpMML = this.exp.listConvertToMathML();
			if(mySubMML!="" && myExpMML!="")
			{
				myMML+="<m:msubsup>";
				myMML+=this.textToMathML();
				myMML+="<m:mrow>"+mySubMML+"</m:mrow>";
				myMML+="<m:mrow>"+myExpMML+"</m:mrow>";
				myMML+="</m:msubsup>";
			}
			else if(mySubMML!="")
			{
				myMML += "<m:msub>";
				myMML +=this.textToMathML();
				myMML += "<m:mrow>"+mySubMML+"</m:mrow>";
				myMML += "</m:msub>";
			}
			else if(myExpMML!="")
			{
				myMML += "<m:msup>";
				myMML +=this.textToMathML();
				myMML += "<m:mrow>"+myExpMML+"</m:mrow>";
				myMML += "</m:msup>";
			}
			else
			{
				myMML+=this.textToMathML();
			}
			myMML +=this.next.listConvertToMathML();
			return myMML;
		}
		/// <summary>
		/// Bold without italic is wrapped in \bf. Neither bold nor italic, with letters present, is
		/// wrapped in \rm. Italic alone gets no wrapper. Underline nests inside, and the braces
		/// close in reverse order so they stay balanced.
		/// </summary>
		public string textToTex()
		{
			string myTeX = "";
			bool boldOn = this.isBold();
			bool underlineOn = this.isUnderline();
			bool italicOn = this.isItalic();
			// A hex symbol never counts as letters, so it is never put in \rm.
			bool isHex = this.isHex();
			bool containsLetters;
			if(isHex)
				containsLetters = false;
			else
			 containsLetters = this.containsLetters();
			string foundPureText = "";
			if(isHex)
				foundPureText = this.getHex();
			else
				foundPureText = this.getText();
			if(boldOn && !(italicOn))
				myTeX+="\\bf{";
			if((!boldOn) && (!italicOn))
			{
				if(containsLetters)
				myTeX+="\\rm{";

			}
			if(underlineOn)
				myTeX+="\\underline{";
			// A found mapping replaces the text. Otherwise & is escaped, since it is special in
			// TeX.
			string TexSymbol = this.lookupTexSymbol(foundPureText);
			if(TexSymbol!=null)
				myTeX+=TexSymbol;
			else
				myTeX+=foundPureText.Replace("&","\\&");
			if(underlineOn)
				myTeX+="}";
			if((!boldOn) && (!italicOn))
			{
				if(containsLetters)
				myTeX+="}";

			}
			if(boldOn && !(italicOn))
				myTeX+="}";
			return myTeX;
		}
		/// <summary>
		/// An mstyle opens for bold alone or for bold with italic. The close at the end runs
		/// whenever bold is set, so each open has one close. Italic alone adds no mstyle.
		/// </summary>
		public string textToMathML()
		{
			string myMML = "";
			bool boldOn = this.isBold();
			bool underlineOn = this.isUnderline();
			bool italicOn = this.isItalic();
			bool isHex = this.isHex();
			string foundPureText = "";
			if(isHex)
				foundPureText = this.getHex();
			else
				foundPureText = this.getText();
			if(boldOn && !(italicOn))
				myMML+="<m:mstyle fontweight=\"bold\">";
			if(boldOn)
			{
				if(italicOn)
					myMML+="<m:mstyle fontweight=\"bold\" fontstyle=\"italic\">";
			}
			if(underlineOn)
				myMML += "<m:munder>";
			string MMLSymbol = this.lookupMathMLSymbol(foundPureText);
			if(MMLSymbol!=null)
				myMML+="<m:mi>"+ MMLSymbol+"</m:mi>";
			else
				myMML+="<m:mi>"+ foundPureText.Replace("&","&amp;").Replace("<","&lt;")+"</m:mi>";
			// Underline is an munder whose second child is the underscript operator.
			if(underlineOn)
				myMML += "<m:mo> &#x0332; </m:mo> </m:munder>";
			if(boldOn)
				myMML+="</m:mstyle>";
			return myMML;

		}
		/// <summary>
		/// texHexArray and texSymbolArray are parallel, so a match at index i returns entry i. No
		/// match returns null.
		/// </summary>
		public string lookupTexSymbol(string text)
		{
			for(int i =0;i<RelDrawingBase.texHexArray.Length;i++)
			{
				if(RelDrawingBase.texHexArray[i]==text)
					return RelDrawingBase.texSymbolArray[i];
			}
			return null;
		}
		public string lookupMathMLSymbol(string text)
		{
			for(int i =0;i<RelDrawingBase.mathMLHexArray.Length;i++)
			{
				if(RelDrawingBase.mathMLHexArray[i]==text)
					return RelDrawingBase.mathMLSymbolArray[i];
			}
			return null;
		}
		/// <summary>
		/// The code is matched anywhere in text, in either letter case. isUnderline and isItalic
		/// work the same way.
		/// </summary>
		public bool isBold()
		{
			int temp1 = this.text.IndexOf("@B");
			int temp2 = this.text.IndexOf("@b");
			if(temp1==-1 && temp2 ==-1)
				return false;
			else 
				return true;
		}
		public bool isUnderline()
		{
			int temp1 = this.text.IndexOf("@U");
			int temp2 = this.text.IndexOf("@u");
			if(temp1==-1 && temp2 ==-1)
				return false;
			else 
				return true;
		}
		public bool isItalic()
		{
			int temp1 = this.text.IndexOf("@I");
			int temp2 = this.text.IndexOf("@i");
			if(temp1==-1 && temp2 ==-1)
				return false;
			else 
				return true;
		}
		public bool isHex()
		{
			int temp1 = this.text.IndexOf("@x");
			if(temp1==-1)
				return false;
			else 
				return true;
		}
		/// <summary>
		/// returns whether or not the symbol's text, with its
		/// formatting codes stripped, has any letters in it.
		/// The TeX converter uses this to decide whether to
		/// wrap the symbol in \rm.
		/// </summary>
		/// <returns>whether or not the symbol has any letters in it</returns>
		public bool containsLetters()
		{
			string myStr = this.getText();
			if(myStr == null)
				return false;
			myStr.Trim();
			// Char.IsLetter accepts letters from any script, not only ASCII.
			for(int i =0;i<myStr.Length;i++)
			{
				if(Char.IsLetter(myStr,i))
				{
					return true;
				}
			}
			return false;
		}
		public string getHex()
		{
			int temp1 = this.text.IndexOf("@x");
			if(temp1 == -1)
				return null;
			return this.text.Substring(temp1+2,2);
		}
		public string getText()
		{
			string myStr =this.text;
			while(myStr!=null && myStr.StartsWith("@"))
			{
				if(myStr[(1)] == 'x')
					myStr = myStr.Remove(0,4);
				else
					myStr = myStr.Remove(0,2);
				if(myStr!=null)
				myStr =myStr.Trim();
			}
			return myStr;
		}
		/// <summary>
		/// Matches by reference in the order next, exp, sub, and sets the replacement's prev back
		/// to this. An unmatched reference changes nothing.
		/// </summary>
		public override void replaceRefFor (RelDrawingBase initRef, RelDrawingBase repRef)
		{
			if(initRef ==null)
				return;
			if(initRef == next)
			{
				this.next = repRef;
				repRef.prev = this;
			}
			else if(initRef == exp)
			{
				this.exp = repRef;
				repRef.prev = this;
			}
			else if(initRef == sub)
			{
				this.sub = repRef;
				repRef.prev = this;
			}

		}
		/// <summary>
		/// On top of the base call, flips drawSelf on sub and exp, but only when they are
		/// placeholder boxes.
		/// </summary>
		public override void toogleNeighborCBDraw(bool isOn)
		{
			base.toogleNeighborCBDraw (isOn);
			if(this.sub !=null && this.sub.GetType()==typeof(ColorBoxRDB))
			{
				ColorBoxRDB temp1 = (ColorBoxRDB)sub;
				temp1.drawSelf = isOn;
			}
			if(this.exp !=null && this.exp.GetType()==typeof(ColorBoxRDB))
			{
				ColorBoxRDB temp1 = (ColorBoxRDB)exp;
				temp1.drawSelf = isOn;
			}
		}
		/// <summary>
		/// Reads the ID of next, exp and sub, so all three must be set.
		/// </summary>
		public override string ToString()
		{
			if(prev!=null)
				return "Symbol: ID = ["+ID+"] text = ["+text+"] prev = ["+prev.ID+"] next = ["+next.ID+"] exp = ["+exp.ID+"] sub = ["+sub.ID+"]";
			else
				return "Symbol: ID = ["+ID+"] text = ["+text+"] next = ["+next.ID+"] exp = ["+exp.ID+"] sub = ["+sub.ID+"]";
		}
		/// <summary>
		/// A null script counts as 0 wide.
		/// </summary>
		public float calcExpSubWidth()
		{
			float expW=0,subW=0;
			if(this.exp!=null){
				expW = this.exp.listWidth();

			}
			if(this.sub!=null){
				subW = this.sub.listWidth();

			}
			return RelDrawingBase.max(subW,expW);

		}
		/// <summary>
		/// Returns the baseline for the exp chain. A visible placeholder sits wholly above the
		/// symbol's top, and a hidden one sits at the top. Real content has its bottom a third of
		/// the way down. Example: top 0, height 30 and content 12 below its baseline give
		/// 0+10-12=-2.
		/// </summary>
		public  float calcExpY(float presy)
		{
			if(this.exp.GetType()==typeof(ColorBoxRDB))
			{
				if(((ColorBoxRDB)this.exp).drawSelf)
				{
					return this.calcTopY(presy)-this.exp.listHeightBelowDrawY();
				}
				else
				{
				return this.calcTopY(presy);
				}
			}
			else
			{
			return this.calcTopY(presy)+this.height/3-this.exp.listHeightBelowDrawY();
			}
		}
		/// <summary>
		/// A visible placeholder starts at the symbol's bottom, and a hidden one starts there too.
		/// Real content's top sits two thirds down. Example: top 0, height 30 and content 5 above
		/// its baseline give 30-10+5=25, so the content's top is at 20.
		/// </summary>
		public float calcSubY(float presy)
		{
			if(this.sub.GetType()==typeof(ColorBoxRDB))
			{
				if(((ColorBoxRDB)this.sub).drawSelf)
				{
					return this.calcTopY(presy)+this.height+this.sub.listHeightAboveDrawY();
				}
				else
				{
					return this.calcTopY(presy)+this.height;
				}

			}
			else
			{
			return this.calcTopY(presy)+this.height-this.height/3+this.sub.listHeightAboveDrawY();
			}
		}
		/// <summary>
		/// For the three listed hex codes, the symbol is raised by half its height so it centres on
		/// presy. Any other text keeps its top at presy.
		/// </summary>
		public float calcTopY(float presy)
		{
			string hex = this.getHex();
			if ( hex == "F2" || hex == "E5" || hex == "D5" )
				return presy - height/2; 
			else 
				return presy; 
		}

		/// <summary>
		/// Puts the chain first..last in front of the current exp chain and relinks both ends. The
		/// caller must already have linked first through last. insertRDBSub does the same for sub.
		/// </summary>
		public void insertRDBExp(RelDrawingBase first, RelDrawingBase last)
		{
			if(this.exp!=null)
			{
				last.next = this.exp;
				this.exp.prev = last;
			}
			this.exp = first;
			first.prev = this;
		}
		public void insertRDBSub(RelDrawingBase first, RelDrawingBase last)
		{
			if(this.sub!=null)
			{
				last.next = this.sub;
				this.sub.prev = last;
			}
			this.sub = first;
			first.prev = this;
		}
		public void makeBold(Graphics g, bool turnOn)
		{
			if(turnOn)
			{
				this.setString("@B "+this.text,g);
			}
			else
			{
				int temp1 = this.text.IndexOf("@B");
				int temp2 = this.text.IndexOf("@b");
				if(temp1!=-1)
				{
					this.setString(this.text.Remove(temp1,3),g);
				}
				else if(temp2!=-1)
				{
					this.setString(this.text.Remove(temp2,3),g);
				}
			}
			if(this.isBold() && !turnOn)
			{
				makeBold(g,turnOn);
			}
		}
		public void makeItalic(Graphics g, bool turnOn)
		{
			if(turnOn)
			{
				this.setString("@I "+this.text,g);
			}
			else
			{
				int temp1 = this.text.IndexOf("@I");
				int temp2 = this.text.IndexOf("@i");
				if(temp1!=-1)
				{
					this.setString(this.text.Remove(temp1,3),g);
				}
				else if(temp2!=-1)
				{
					this.setString(this.text.Remove(temp2,3),g);
				}
			}
			if(this.isItalic() && !turnOn)
			{
				makeItalic(g,turnOn);
			}
		}
		public void makeUnderline(Graphics g, bool turnOn)
		{
			if(turnOn)
			{
				this.setString("@U "+this.text,g);
			}
			else
			{
				int temp1 = this.text.IndexOf("@U");
				int temp2 = this.text.IndexOf("@u");
				if(temp1!=-1)
				{
					this.setString(this.text.Remove(temp1,3),g);
				}
				else if(temp2!=-1)
				{
					this.setString(this.text.Remove(temp2,3),g);
				}
			}
			if(this.isUnderline() && !turnOn)
			{
				makeUnderline(g,turnOn);
			}
		}
		public void recalcDimensions(Graphics g)
		{
			this.width = strWidth(g,this.text,normalF,greekF);
			this.height = strHeight(g,this.text,normalF,greekF);
		}
		/// <summary>
		/// Like recalcDimensions, but it stores the new text first.
		/// </summary>
		public void setString(string s,Graphics g)
		{
			this.text = s;
			this.width = strWidth(g,this.text,normalF,greekF);
			this.height = strHeight(g,this.text,normalF,greekF);
		}
		/// <summary>
		/// sets the font of this object based on the number
		/// of parents
		/// </summary>
		public void setFonts()
		{
			// The cases are parents 0, parents 1, and anything else, which includes negative
			// values.
			if(this.parents==0)
			{
				normalF = RelDrawingBase.normal14;
				greekF = RelDrawingBase.greek14;
			}
			else if(this.parents==1)
			{
				normalF = RelDrawingBase.normal12;
				greekF = RelDrawingBase.greek12;
			}
			else
			{
				normalF = RelDrawingBase.normal10;
				greekF = RelDrawingBase.greek10;
			}
		}
		/// <summary>
		/// Returns {first, last} so the caller can splice the run into a chain. Each symbol's
		/// placeholder next is overwritten by the following symbol, so only the last keeps its box.
		/// An empty array returns null.
		/// </summary>
		public static SymbolRDB[] stringsToSymbols(string[] s,int num_parents,Graphics g)
		{
			if(s.Length==0)
				return null;
			SymbolRDB first =  new SymbolRDB(null,num_parents,s[0],g);
			SymbolRDB current = first;
			for(int i=1;i<s.Length;i++)
			{
				current.next = new SymbolRDB(current,num_parents,s[i],g);
				current = (SymbolRDB)current.next;
			}
			SymbolRDB[] retval = new SymbolRDB[2];
			retval[0] =first;
			retval[1]=current;
			return retval;
		}
		/// <summary>
		/// returns the largest of the heights of the normal font,
		/// the symbol font and the current height of this symbol.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="s"></param>
		/// <param name="normalF"></param>
		/// <param name="greekF"></param>
		/// <returns>Font height</returns>
		public float strHeight(Graphics g, string s,Font normalF,Font greekF)
		{
			// The current height is one of the values compared, so a height set by growth never
			// shrinks back here; listChangeParents clears it when the font changes.
			return RelDrawingBase.max(normalF.Height,greekF.Height,this.height);
		}
		/// <summary>
		/// Starts the recursion with Regular style and an x of 0.
		/// </summary>
		public float strWidth(Graphics g, string s,Font normalF,Font greekF)
		{
			return strWidthRec(g,s,FontStyle.Regular, normalF,greekF,0);
		}
		/// <summary>
		/// this is a recursive function that calculates the width of
		/// the rendered string which may consist of italic, or bold text, with
		/// embedded symbols
		/// </summary>
		/// <param name="g">The graphics object used for measuring.</param>
		/// <param name="s">The current string we are checking</param>
		/// <param name="normalF">the normal font to use</param>
		/// <param name="greekF">The font for writing special symbols</param>
		/// <param name="presx">The width measured so far, carried along through the recursion.</param>
		/// <returns>The width of the string.</returns>
		public float strWidthRec(Graphics g, string s,FontStyle useStyle, Font normalF,Font greekF,float presx)
		{
			// Each call consumes one character or one code and carries the style and running width
			// forward. With the three large-symbol codes and all three children present, the
			// height becomes the larger of next's height and sub+exp+20, capped at 150. Example:
			// 40, 30 and 25 give 75 pixels.
			if(s.Length==0)
				return presx;
			string hex =this.getHex();
			float newHeight = -1;
			if(hex ==null)
			{}
			else if ( hex == "F2" || hex == "E5" || hex == "D5" )
			{
				if(this.next!=null && this.sub!=null && this.exp!=null)
				{
					newHeight = RelDrawingBase.max(this.next.listHeight(),this.sub.listHeight()+this.exp.listHeight()+20);
					
					newHeight=RelDrawingBase.min(newHeight,150f,150f,150f);
					this.height = newHeight;
				}
			}
			if(s[0]== '@')
			{

				//this.text has '@' character -> thus we have code

				if(s[1]=='x')//the code is hex
				{
					// A truncated hex code makes the whole width 0.
					if(s.Length<4)// in this case the hex code is incomplete
						return 0;
					uint thefirstbyte  = Convert.ToUInt32(s[2].ToString(),16);
					uint thesecondbyte = Convert.ToUInt32(s[3].ToString(),16);
					// The two hex digits combine into one character code. Example: digits 4 and 1
					// give 4*16+1=65.
					uint num = thefirstbyte*16+thesecondbyte;
					char myChar=(char)num;
					Font greekFUse;
					if(newHeight!=-1)
						greekFUse = new Font(greekF.Name , newHeight,useStyle,GraphicsUnit.Pixel);
					else
						greekFUse = new Font(greekF.Name , greekF.SizeInPoints,useStyle);
					presx+=SymbolRDB.charWidth(myChar,g,greekFUse);//we can pass the char itself, instead
					//of a string
					greekFUse.Dispose();
					return this.strWidthRec(g,s.Substring(4),useStyle, normalF,greekF,presx);

				}
				else if(s[1]== 'b' || s[1]== 'B')
				{
					// Styles add up with |= until a space resets them.
					useStyle |= FontStyle.Bold;
				}
				else if(s[1]== 'u' || s[1]== 'U')
				{
					useStyle |= FontStyle.Underline;
				}
				else if(s[1]== 'i' || s[1]== 'I')
				{
					useStyle |= FontStyle.Italic;
				}
				// A style code with nothing after it yields 0, not the running width.
				if(s.Length>3)
					return this.strWidthRec(g,s.Substring(3),useStyle,normalF,greekF,presx);
				else
					return 0;
			}
			else
			{
				Font normalFUse;
				if(newHeight!=-1)
					normalFUse = new Font(normalF.Name , newHeight,useStyle,GraphicsUnit.Pixel);
				else
					normalFUse = new Font(normalF.Name , normalF.SizeInPoints,useStyle);
				presx+=SymbolRDB.charWidth(s[0],g,normalFUse);
				normalFUse.Dispose();
				// After a space, later characters go back to Regular, so a code affects only the
				// run up to the next space.
				if(s[0] == ' ')
				{
					useStyle=FontStyle.Regular;
				}
				return this.strWidthRec(g,s.Substring(1),useStyle,normalF,greekF,presx);
			}
		}
		/// <summary>
		/// Each non-space character is measured 5 pixels narrower. Spaces keep their full
		/// MeasureString width.
		/// </summary>
		public static float charWidth(char aChar,Graphics g,Font f)
		{
			if(aChar != ' ')
				return g.MeasureString(aChar.ToString(),f).Width -5;
			else
				return g.MeasureString(aChar.ToString(),f).Width;
		}
		/// <summary>
		/// this is a recursive function that draws the rendered SymbolRDB object
		/// which may include embedded symbols.
		/// </summary>
		/// <param name="g"></param>
		/// <param name="s"></param>
		/// <param name="normalF"></param>
		/// <param name="greekF"></param>
		/// <param name="presx"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public float drawAString(Graphics g, string s,FontStyle useStyle, Font normalF,Font greekF,float presx, float y)
		{

			// Mirrors strWidthRec step for step, drawing each glyph at presx. Keeping the two
			// identical keeps the measured width equal to the drawn width. It assumes two hex
			// digits follow every "@x".
			if(s.Length==0)
				return presx;
			string hex = this.getHex();
			float newHeight = -1;
			if(hex ==null)
			{}
			else if ( hex == "F2" || hex == "E5" || hex == "D5" )
			{
				if(this.next!=null && this.sub!=null && this.exp!=null)
				{
					newHeight = RelDrawingBase.max(this.next.listHeight(),this.sub.listHeight()+this.exp.listHeight()+20);
					
					newHeight =RelDrawingBase.min(newHeight,150f,150f,150f);
					this.height = newHeight;
				}
			}
			if(s[0]== '@')
			{

				//this.text has '@' character -> thus we have code

				if(s[1]=='x')//the code is hex
				{
					uint thefirstbyte  = Convert.ToUInt32(s[2].ToString(),16);
					uint thesecondbyte = Convert.ToUInt32(s[3].ToString(),16);
					uint num = thefirstbyte*16+thesecondbyte;
					char myChar=(char)num;
					Font greekFUse;
					if(newHeight!=-1)
						greekFUse = new Font(greekF.Name , newHeight,useStyle,GraphicsUnit.Pixel);
					else
						greekFUse = new Font(greekF.Name , greekF.SizeInPoints,useStyle);
					g.DrawString(myChar.ToString(),greekFUse,RelDrawingBase.b,presx,y);
					presx+=SymbolRDB.charWidth(myChar,g,greekFUse);
					greekFUse.Dispose();
					return this.drawAString(g,s.Substring(4),useStyle,normalF,greekF,presx,y);

				}
				else if(s[1]== 'b' || s[1]== 'B')
				{
					useStyle |= FontStyle.Bold;
				}
				else if(s[1]== 'u' || s[1]== 'U')
				{
					useStyle |= FontStyle.Underline;
				}
				else if(s[1]== 'i' || s[1]== 'I')
				{
					useStyle |= FontStyle.Italic;
				}
				if(s.Length>3)
					return this.drawAString(g,s.Substring(3),useStyle,normalF,greekF,presx,y);
				else
					return 0;
			}
			else
			{

				Font normalFUse;
				if(newHeight!=-1)
					normalFUse = new Font(normalF.Name , newHeight,useStyle,GraphicsUnit.Pixel);
				else
					normalFUse = new Font(normalF.Name , normalF.SizeInPoints,useStyle);
				g.DrawString(s[0].ToString(),normalFUse,RelDrawingBase.b,presx,y);
				presx+=SymbolRDB.charWidth(s[0],g,normalFUse);
				normalFUse.Dispose();
				if(s[0] == ' ')
				{
					useStyle=FontStyle.Regular;
				}
				return this.drawAString(g,s.Substring(1),useStyle,normalF,greekF,presx,y);
			}
		}
		/// <summary>
		/// Passes the raised top from calcTopY, so the hit box matches where draw placed the
		/// symbol.
		/// </summary>
		public override bool wasClickedOn(float x, float y, float click_x, float click_y)
		{
			return base.wasClickedOn (x, this.calcTopY(y), click_x, click_y);
		}

	}
}
