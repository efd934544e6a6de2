/*
 * Acts as a placeholder box in the linked list of equation elements. It is drawn, measured and
 * clickable only while drawSelf is set; otherwise it passes drawing, layout and hit testing on to
 * the next element at the same position. It adds nothing to TeX or MathML output.
 */
using System;
using System.Drawing;

namespace MathSpeakWrite
{
	[Serializable()]
	public class ColorBoxRDB : RelDrawingBase
	{
		public bool drawSelf;

		public bool drawFilled = true;
		public ColorBoxRDB(RelDrawingBase prev, int num_parents)
			: this(prev, num_parents, null)
		{
		}

		public ColorBoxRDB(RelDrawingBase prev, int num_parents, 
			RelDrawingBase next)
			: base (prev, num_parents)
		{
			width = height = calcSide(num_parents);
			this.next = next;
			drawSelf = false;
		}

		/// <summary>
		/// The side shrinks with nesting depth: 0 parents gives 24, 1 gives 22, and 2 or more give
		/// 20.
		/// </summary>
		private static float calcSide(float parents)
		{
			if (parents < 2)		
				return (24 - parents * 2);
			else	
				return 20;
		}

		#region Abstract_Functions_Implementation
		public override void draw (float x, float y, Graphics g)
		{
			if (drawSelf)
			{
				if(drawFilled)
					g.FillRectangle(b_red, x,y,width,height);
				else
					g.DrawRectangle(p_red,x,y,width,height);
			}
		}

		public override float highestY(float presy)
		{
			// A last element reports its own edge. A hidden last box returns its bottom,
			// presy+height, so it does not raise the list. With a following element, only that
			// element's value is compared with presy.
			if (next == null && drawSelf)
				return presy;
			else if (next == null && !drawSelf)
				return presy+height;
			return Math.Min(presy, next.highestY(presy));
		}
		public override float lowestY(float presy)
		{
			if (next == null && drawSelf)
				return presy+height;
			else if (next == null && !drawSelf)
				return presy;
			return Math.Max(presy, next.lowestY(presy));
		}

		public override void listDraw(float x, float y, Graphics g)
		{
			draw(x, y, g);
			if (next != null && drawSelf)
				next.listDraw(x+width + hbuf, y, g);
			else if (next != null)
				next.listDraw(x,y,g);
		}
		#endregion

		#region Abstract_List_Functions_Implementation
		/// <summary>
		/// The box is drawn downward from the draw y, so it adds no height above it.
		/// </summary>
		public override float listHeightAboveDrawY()
		{
			if (next != null)
				return Math.Max(0,next.listHeightAboveDrawY());
			return 0; 
		}

		public override float listHeightBelowDrawY()
		{
			if (next != null)
				return Math.Max(drawSelf ? height : 0,next.listHeightBelowDrawY());
			else if(drawSelf)
				return height;
			else
				return 0;
		}
		/// <summary>
		/// A hidden box takes up no width, which matches listDraw starting the next element at the
		/// same x.
		/// </summary>
		public override float listWidth()
		{
			float nWidth = 0, selfWidth = 0;
			if (next != null)
				nWidth = next.listWidth();
			if(drawSelf)
				selfWidth = width;
			return selfWidth + nWidth;	
		}
        public override string listConvertToTex()
		{
			string ret  ="";
			if (next != null)
				ret = next.listConvertToTex();
			return ret;
		}
        public override string listConvertToMathML()
		{
			string ret = "";
			if (next != null)
				ret += next.listConvertToMathML();
			return ret;
		}
		/// <summary>
		/// Only the next link can be swapped; a null initRef is ignored, and other references are
		/// left alone.
		/// </summary>
		public override void replaceRefFor (RelDrawingBase initRef, 
            RelDrawingBase repRef)
		{
			if (initRef == null)
				return;
			if (initRef == next)
			{
				next = repRef;
				repRef.prev = this;
			}
		}
		public override RelDrawingBase listRDBAtCoords(float x, float y, 
                                                     float click_x, float click_y, 
                                                     Graphics g)
		{
			if (wasClickedOn(x, y, click_x, click_y))
				return this;
			// The next element is looked for where listDraw puts it.
			else if (next != null && drawSelf)
				return next.listRDBAtCoords(x + width+hbuf, y, 
                        click_x, click_y, g);
			else if (next != null)
				return next.listRDBAtCoords(x, y, click_x, click_y, g);
			else
				return null;
		}
		#endregion

		#region Linked_List_Functions_Implementation
		public override string ToString()
		{	
			string prevStr, nextStr;
			prevStr = (prev == null ? "null" : prev.ID.ToString());
			nextStr = (next == null ? "null" : next.ID.ToString());

			return "Colorbox: ID = [" + ID + "] drawStatus = [" + drawSelf +
				"] prev = [" + prevStr + "] next = [" + nextStr + "]";
		}
		#endregion

		/// <summary>
		/// A hidden box never counts as clicked, so listRDBAtCoords moves on to the following
		/// element.
		/// </summary>
		public override bool wasClickedOn(float x, float y, float click_x, float click_y)
		{
			if (drawSelf)
				return base.wasClickedOn(x,y,click_x,click_y);
			return false;
		}
	}
}
