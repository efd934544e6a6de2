/*
 * Lays out, draws, hit-tests and exports three two-dimensional math structures (fractions, nth
 * roots and square roots) as nodes of a linked expression. It also loads tab-separated symbol
 * tables and shows them in a dialog for choosing a symbol to train. Each structure node owns child
 * chains (top and bot, or rad and deg) plus a next chain. Every recursive operation passes a pen
 * position down: the node derives each child's origin from its own x and y with its calc methods,
 * then recurses into that child. Y grows downward. Empty slots hold ColorBoxRDB placeholders,
 * inserted and unwrapped by addNeighborCBs and removeNeighborCBs.
 */
namespace MathSpeakWrite
{
	using System;
	using System.Drawing;
	using System.IO;
	using Microsoft.Ink;
		
	/// <summary>
	/// This class should do a lot of casting to and from RelDrawingBase subclasses, since tops and 
	/// bots can only be of that class
	/// </summary>
	
	[Serializable()]
	public class DivisionRDB : RelDrawingBase {
    /// <summary>
    /// Head of the numerator chain; after addNeighborCBs it may be a ColorBoxRDB placeholder whose
    /// next is the real content.
    /// </summary>
    internal RelDrawingBase top;
    internal RelDrawingBase bot;

    /// <summary>
    /// Takes the children as given and does not set their prev links, unlike setTop and setBot.
    /// listDraw, listChangeParents and the export methods dereference top, bot and next without
    /// null checks.
    /// </summary>
    public DivisionRDB(RelDrawingBase prev, int num_parents, RelDrawingBase topRDB, RelDrawingBase botRDB,
	 		RelDrawingBase next) : base(prev, num_parents) {
      top = topRDB;
      bot = botRDB;
	  	this.next = next;
    }
		public DivisionRDB(RelDrawingBase prev, int num_parents): 
			this(prev, num_parents, null, null, null) {
			// Adding and then removing the neighbor boxes leaves three fresh placeholders. With
			// null children every slot gets a ColorBoxRDB whose next is null, and
			// removeNeighborCBs only unwraps a box with a successor, so the boxes stay, left in
			// the not-highlighted draw state.
			addNeighborCBs();
			removeNeighborCBs();
		}

    /// <summary>
    /// Vertical gap between the bar and each of top and bot, equal to the shared horizontal buffer.
    /// </summary>
    public static float vbuf = hbuf; 
				// divbar is at line y
				// after that, we go down vbuf to start the rest of the items
				// abstractly, only keeping track of height below draw y
		
	  public float calcTopY(float presy) {
	  	// Places top so its lowest point sits vbuf above the bar: the bar's y, minus the part of
	  	// top hanging below its own draw y, minus the gap.
	  	return calcLineY(presy) - top.listHeightBelowDrawY() - vbuf;
	  }
	  public float calcLineY(float presy) {
	  	// The bar sits a fixed 8 units below the fraction's draw y.
	  	return presy + 8f;
	  }
	  public float calcNextY(float presy) {
	  	// The next chain continues on the fraction's own baseline.
	  	return presy;
	  }
	  public float calcBotY(float presy) {
	  	// Mirror of calcTopY: bot's highest point lands vbuf below the bar.
	  	return calcLineY(presy) + bot.listHeightAboveDrawY() + vbuf;
	  }
		
	  public float calcTopX(float presx) {
	  	float topW = top.listWidth();
			float botW = bot.listWidth();
			
	  	// The narrower part is centered over the wider one. Example: topW 20, botW 40, presx 100
	  	// gives top at 110 + hbuf, while calcBotX returns 100 + hbuf.
	  	if (topW < botW) {
				return (botW-topW)/2 + hbuf + presx;
			}
			else {
				return presx + hbuf;
			}
	  }
	  public float calcBotX(float presx) {
	  	float topW = top.listWidth();
			float botW = bot.listWidth();
			
			if (botW < topW) {
				//still left align + hbuf (div bar at x)
				return (topW-botW)/2 + hbuf + presx;
			}
			else {
				return presx + hbuf;
			}
	  }
	  public float calcNextX(float presx) {
	  	return presx + width + hbuf;
	  }
	
    public void recalcDimensions() {
                // Width is the wider part plus three buffers; height sums both parts and both bar
                // gaps. Called at the start of draw, highestY, lowestY and listWidth so sizes
                // follow any edit of the children.
                width = (3 * hbuf) + max(top.listWidth(), bot.listWidth());
                height = 2 * vbuf +  top.listHeight() + bot.listHeight(); 
    }

		public void setBot(RelDrawingBase newBot) {
			bot = newBot;
      // Keeps the back link consistent so the new child points at this fraction.
      newBot.prev = this;
			recalcDimensions();
		}
		
		public void setTop(RelDrawingBase newTop) {
			top = newTop;
			newTop.prev = this;
			recalcDimensions();
		}
		
		/// <summary>
		/// Puts a placeholder box in front of each slot unless one is already there, so a second
		/// call adds nothing. Top and bot boxes get parents+1 as nested content; next keeps the
		/// fraction's level. Existing content becomes the box's next, making the box the chain
		/// head.
		/// </summary>
		public override void addNeighborCBs() {
			if ((top == null) || (top.GetType() != typeof(ColorBoxRDB))) {
				ColorBoxRDB topCB = new ColorBoxRDB(this, parents+1);
				if (top != null) {
					topCB.next = top;
					top.prev = topCB;
				}
				top = topCB;
			}
			if ((bot == null) || (bot.GetType() != typeof(ColorBoxRDB))) {
				ColorBoxRDB botCB = new ColorBoxRDB(this, parents+1);
        if (bot != null) {
           botCB.next = bot;
           bot.prev = botCB;
        }
        bot = botCB;
			}
			if ((next == null) || (next.GetType() != typeof(ColorBoxRDB))) {
				ColorBoxRDB nextCB = new ColorBoxRDB(this, parents);
				if (next != null) {
					nextCB.next = next;
					next.prev = nextCB;
				}
				next = nextCB;
			}
			toogleNeighborCBDraw(true);
		}
		/// <summary>
		/// Unwraps a placeholder only if content follows it; a box with nothing after it stays as
		/// the slot's only item, so the slot does not become null.
		/// </summary>
		public override void removeNeighborCBs() {
			if ((top != null) && (top.GetType() == typeof(ColorBoxRDB))) {
			    if (top.next != null)  {
					  top = top.next;
					  top.prev = this;
				  }
			}
			if ((bot != null) && (bot.GetType() == typeof(ColorBoxRDB))) {
			    if (bot.next != null) {
					bot = bot.next;
					bot.prev = this;
				}
			}
			if ((next != null) && (next.GetType() == typeof(ColorBoxRDB))) {
			    if (next.next != null) {
					next = next.next;
					next.prev = this;
				}
			}
			toogleNeighborCBDraw(false);
		}
		
		/// <summary>
		/// Draws only the bar, spanning the full width at calcLineY; the children are drawn by
		/// listDraw.
		/// </summary>
		public override void draw(float x, float y, Graphics g) {
		  recalcDimensions();
			//a line, from A to B:
			//left end A at x,lineY
			//B = A + width, because line above; draw from A to B
			float lineY = calcLineY(y);
			
			g.DrawLine(p, x, lineY, x+width, lineY);
		}
		public override float highestY(float presy) {
			recalcDimensions();
			// Each child is measured at its own origin and a null slot falls back to presy; min
			// picks the highest point because y grows downward.
			float topY = (top == null) ? presy : top.highestY(calcTopY(presy));
			float botY = (bot == null) ? presy : bot.highestY(calcBotY(presy));
			float nextY = (next == null) ? presy : next.highestY(calcNextY(presy));
			
			return min(presy, topY, botY, nextY);
		}

		public override float lowestY(float presy) {
			recalcDimensions();
			float topY = (top == null) ? presy : top.lowestY(calcTopY(presy));
			float botY = (bot == null) ? presy : bot.lowestY(calcBotY(presy));
			float nextY = (next == null) ? presy : next.lowestY(calcNextY(presy));
			
			// Unlike highestY, presy itself is not a candidate.
			return max(topY, botY, nextY);
		}
				
		/// <summary>
		/// Propagates a nesting-level change down all three chains, then resizes.
		/// </summary>
		public override void listChangeParents(int delta, Graphics g) {
			parents += delta;
			top.listChangeParents(delta, g);
			bot.listChangeParents(delta, g);
			next.listChangeParents(delta, g);
			recalcDimensions();
		}

    public override String listDebugStr() {
        return ToString() + "\n" + top.listDebugStr() + bot.listDebugStr() + next.listDebugStr();
    }
    public override String listConvertToTex() {
        String ret="\\frac{" + top.listConvertToTex() + "}{" + bot.listConvertToTex() + "}";
        // Appends next only when it renders non-empty, so an empty trailing box adds no stray
        // space. Example: top a, bot b, empty next gives \frac{a}{b}.
        if (next.listConvertToTex() != "")
        	ret += " " + next.listConvertToTex();
        return ret;
    }
	public override string listConvertToMathML() {	
		String ret = "<m:mfrac>";
		// Each part is wrapped in an mrow so a multi-token chain forms one argument of mfrac.
		ret += "<m:mrow>" + top.listConvertToMathML() + "</m:mrow>";
		ret += "<m:mrow>" + bot.listConvertToMathML() + "</m:mrow>";
		ret += "</m:mfrac>";
		ret += next.listConvertToMathML();
		return ret;
		}

		/// <summary>
		/// Draws the bar, then each chain at the origin computed from the fraction's own x and y.
		/// </summary>
		public override void listDraw(float x, float y, Graphics g) {
		  this.draw(x, y, g);
			top.listDraw(calcTopX(x), calcTopY(y), g);
			bot.listDraw(calcBotX(x), calcBotY(y), g);
			next.listDraw(calcNextX(x), calcNextY(y), g);
		}
		
		public override float listHeightAboveDrawY() {
			// highestY from a baseline of 0 returns the top edge as a negative offset; negating it
			// gives the height above the baseline.
			return -1 * highestY(0);
		}
		
		public override float listHeightBelowDrawY() {
			// Whatever part of listHeight is not above the baseline lies below it.
			return listHeight() - listHeightAboveDrawY();
		}
		
    public override float listWidth() {
		  recalcDimensions();
      // Includes the next chain, so the value is the width of the rest of the line from here, not
      // just the fraction.
      return width + hbuf + next.listWidth();
    }

    /// <summary>
    /// Searches next first, then top, then bot, and only then the fraction itself, so a hit inside
    /// a child wins over the bar. Returns null when nothing is hit.
    /// </summary>
    public override RelDrawingBase listRDBAtCoords(float x, float y, float click_x, float click_y, Graphics g) {
	  RelDrawingBase retVal;
      if (next != null) {
        retVal = next.listRDBAtCoords(calcNextX(x), calcNextY(y), click_x, click_y, g);
        if (retVal != null) {
          return retVal;
        }
      }
			
      if (top != null) {
        retVal = top.listRDBAtCoords(calcTopX(x), calcTopY(y), click_x, click_y, g);
        if (retVal != null) {
          return retVal;
        }
      }
			
      if (bot != null) {
        retVal = bot.listRDBAtCoords(calcBotX(x), calcBotY(y), click_x, click_y, g);
        if (retVal != null) {
          return retVal;
        }
      }
			
      if (wasClickedOn(x, y, click_x, click_y)) {
        return this;
      }
      return null;
    }
    /// <summary>
    /// Checks next, top and bot in that order and replaces only the first slot that matches,
    /// setting the replacement's prev to this; a null initRef or no match changes nothing.
    /// </summary>
    public override void replaceRefFor(RelDrawingBase initRef, RelDrawingBase repRef) {
      if (initRef == null) {
        return;
      }
      if (initRef == next) {
        next = repRef;
        repRef.prev = this;
        return;
      }
			if (initRef == top) {
				top = repRef;
				repRef.prev = this;
				return;
			}
      if (initRef == bot) {
        bot = repRef;
        repRef.prev = this;
        return;
      }
    }
    public override string ToString() {
      String prev_id = (prev == null) ? "null" : prev.ID.ToString();
	  String top_id = (top == null) ? "null" : top.ID.ToString();
	  String bot_id = (bot == null) ? "null" : bot.ID.ToString();
      String next_id = (next == null) ? "null" : next.ID.ToString();
      return "Division Bar, ID = [" + ID + "] prev = [" + prev_id + "] top = [" +
            top_id + "] bot = [" + 
			bot_id + "] next = [" + next_id + "]";
    }
		
		/// <summary>
		/// The next placeholder's visibility follows isOn. Top and bot boxes are always drawn and
		/// only their fill follows isOn, so an empty numerator or denominator stays visible as an
		/// outline.
		/// </summary>
		public override void toogleNeighborCBDraw(bool isOn) {
			if ((next != null) && (next.GetType() == typeof(ColorBoxRDB))) {
						((ColorBoxRDB)next).drawSelf = isOn;
			}
			if ((bot != null) && (bot.GetType() == typeof(ColorBoxRDB))) {
						((ColorBoxRDB)bot).drawSelf = true; // make sure to draw it;
						((ColorBoxRDB)bot).drawFilled = isOn;
			}
			if ((top != null) && (top.GetType() == typeof(ColorBoxRDB))) {
						((ColorBoxRDB)top).drawSelf = true; // make sure to draw it;
						((ColorBoxRDB)top).drawFilled = isOn;
			}
		}
		
		/// <summary>
		/// Uses the fraction's highest point, taken from top, as the baseline for the hit test.
		/// </summary>
		public override bool wasClickedOn(float x, float y, float click_x, float click_y) {
			// the only RDB whose first drawing step is not at the normal baseline y
			float newYofBaseLine = top.highestY(calcTopY(y));
			return base.wasClickedOn(x, newYofBaseLine, click_x, click_y);
		}
  }

		[Serializable()]
		public class NRootRDB : RelDrawingBase {
			internal RelDrawingBase rad; // abbreviation for Radicand;
			internal RelDrawingBase deg; // abbreviation for Degree of the root
			/// <summary>
			/// Vertical gap between the radicand's top and the overbar.
			/// </summary>
			public static float vbuf = hbuf;
			
    /// <summary>
    /// Takes the three chains as given without setting their prev links; all three must be non-null
    /// because toogleNeighborCBDraw dereferences each.
    /// </summary>
    public NRootRDB(RelDrawingBase prev, int num_parents, RelDrawingBase next, RelDrawingBase radicand,
	 		RelDrawingBase degree) : base(prev, num_parents)  {
			rad = radicand;
			deg = degree;
			this.next = next;
			toogleNeighborCBDraw(false);
    }
		
		public NRootRDB(RelDrawingBase prev, int num_parents) : base(prev, num_parents) {
			// now we need 3 neighbor color boxes
			rad = new ColorBoxRDB(this, num_parents + 1);
			// The degree box gets parents+4 while the radicand gets parents+1, so the index sits
			// at a deeper nesting level.
			deg = new ColorBoxRDB(this, num_parents + 4);
			next = new ColorBoxRDB(this, num_parents);
			toogleNeighborCBDraw(false);
		}
		
		public float calcSeg1X(float presx) {
			// Shifts the check mark right when the degree is at least height/4 wide. Example:
			// height 40 and degree width 20 give 5 <= 15, so the mark starts at presx + 15; with
			// degree width 6, 5 <= 1 fails and it starts at presx.
			if (height/8 <= (deg.listWidth() - (height / 8))) {
				return presx + deg.listWidth() - height/8;
			}
			else {
				return presx;
			}
		}
		/// <summary>
		/// Overbar y: vbuf above the radicand's highest point.
		/// </summary>
		public float calcSeg3Y(float presy) {
			
			// round to top of radicand's bounding height
			return presy - (rad.listHeightAboveDrawY() + vbuf);
		}
		
		public float calcInsideWidth() {
			// Area under the overbar: the radicand plus a buffer on each side.
			return rad.listWidth() + (2 * hbuf);
		}
		
		public float calcLeadWidth() {
			// Space left of the radicand: the wider of the degree and the check mark's two slanted
			// strokes, each height/8 wide.
			return max(height/4, deg.listWidth());
		}
		
		public float calcRadX(float presx) {
			// The radicand starts after the lead space plus one buffer, on the root's baseline.
			return calcLeadWidth() + hbuf + presx;
		}
		public float calcRadY(float presy) {
			return presy;
		}
		
		public float calcDegX(float presx) {
			return presx;
		}
		public float calcDegY(float presy) {
			// Places the degree so its lowest point sits halfway down the radical, measured from
			// the overbar.
			return calcSeg3Y(presy) + (height/2) - deg.listHeightBelowDrawY();
		}
		
		public float calcNextX(float presx) {
			return presx + width + hbuf;
		} 
		public float calcNextY(float presy) {
			return presy;
		}
		
		public void recalcDimensions() {
			// With this height, calcSeg3Y(y) + height reaches y + rad.listHeight() -
			// rad.listHeightAboveDrawY(), the bottom of the stroke.
			height = vbuf + rad.listHeight();
			width = calcInsideWidth() + calcLeadWidth();
		}
		
		/// <summary>
		/// Same wrapping as the fraction's: only slots without a placeholder get one, existing
		/// content moves behind it, and deg keeps its parents+4 level.
		/// </summary>
		public override void addNeighborCBs() {
			if ((deg == null) || (deg.GetType() != typeof(ColorBoxRDB))) { 
				ColorBoxRDB degCB = new ColorBoxRDB(this, parents + 4);
				if (deg != null) {
					degCB.next = deg;
					deg.prev = degCB;
				} // else we will fill in deg next.
				deg = degCB;
			}
			if ((rad == null) || (rad.GetType() != typeof(ColorBoxRDB))) {
				ColorBoxRDB radCB = new ColorBoxRDB(this, parents + 1);
				if (rad != null) {
					radCB.next = rad;
					rad.prev = radCB;
				} // else we will fill in rad next.
				rad = radCB;
			}
			if ((next == null) || (next.GetType() != typeof(ColorBoxRDB))) {
				ColorBoxRDB nextCB = new ColorBoxRDB(this, parents);
				if (next != null) {
					nextCB.next = next;
					next.prev = nextCB;
				} // else we will fill in next next.
				next = nextCB;
			}
			toogleNeighborCBDraw(true);
		}
		/// <summary>
		/// Unwraps a placeholder only when content follows it, so empty slots keep their box.
		/// </summary>
		public override void removeNeighborCBs() {
			if ((deg != null) && (deg.GetType() == typeof(ColorBoxRDB))) {
			    if (deg.next != null)  {
					deg = deg.next;
					deg.prev = this;
				}
			}
			if ((rad != null) && (rad.GetType() == typeof(ColorBoxRDB))) {
			    if (rad.next != null) {
					rad = rad.next;
					rad.prev = this;
				}
			}
			if ((next != null) && (next.GetType() == typeof(ColorBoxRDB))) {
			    if (next.next != null) {
					next = next.next;
					next.prev = this;
				}
			}
			toogleNeighborCBDraw(false);
		}
		
		public override void draw(float x, float y, Graphics g) {
		  recalcDimensions(); // get the size of the child
			float seg3y = calcSeg3Y(y);
			float seg1x = calcSeg1X(x);
			
			// segment 1 with x2 = other.x1 + other.width, etc
			float seg1_y1 = seg3y + ((2*height)/3);
			float seg1_x1 = seg1x;
			float seg1_x2 = seg1x + (height/8); // start of seg2
			float seg1_y2 = seg3y + height; // set at bottom of radical.
			
			g.DrawLine(p, seg1_x1, seg1_y1, seg1_x2, seg1_y2);
			
			float seg2_y1 = seg1_y2; float seg2_y2 = seg3y; // high point
			float seg2_x1 = seg1_x2;
			float seg2_x2 = seg2_x1 + (height/8); // width of seg2 is 1/8 of height
			
			g.DrawLine(p, seg2_x1, seg2_y1, seg2_x2, seg2_y2);
			
			float seg3_y1 = seg3y; float seg3_y2 = seg3y; // same height
			float seg3_x1 = seg2_x2; float seg3_x2 = seg3_x1 + calcInsideWidth();
			
			g.DrawLine(p, seg3_x1, seg3_y1, seg3_x2, seg3_y2);
		}
		public override float highestY(float presy) {
			recalcDimensions();
			float seg3y = calcSeg3Y(presy);
			
			// Only deg and next are measured here besides the overbar; rad is not consulted.
			float degY = (deg == null) ? seg3y : deg.highestY(calcDegY(presy));
			float nextY = (next == null) ? seg3y : next.highestY(calcNextY(presy));
			return min(seg3y, seg3y, degY, nextY);
		}

		public override float lowestY(float presy) {
			recalcDimensions();
			// The stroke's bottom is the deepest point of the sign itself; rad and next may reach
			// lower.
			float seg1y1 = calcSeg3Y(presy) + height; // because this is the deepest one;
			float radY = (rad == null) ? seg1y1 : rad.lowestY(calcRadY(presy));
			float nextY = (next == null) ? seg1y1 : next.lowestY(calcNextY(presy));
			return max(seg1y1, radY, nextY, seg1y1);
		}
		
		/// <summary>
		/// Needs all three chains non-null.
		/// </summary>
		public override void listChangeParents(int delta, Graphics g) {
			parents += delta;
			rad.listChangeParents(delta, g);
			deg.listChangeParents(delta, g);
			next.listChangeParents(delta, g);
			recalcDimensions();
		}

				
		/// <summary>
		/// Draws the radical sign first, then radicand, degree and next at their computed origins.
		/// </summary>
		public override void listDraw(float x, float y, Graphics g) {
		  this.draw(x, y, g);
			rad.listDraw(calcRadX(x), calcRadY(y), g);
			deg.listDraw(calcDegX(x), calcDegY(y), g);
			next.listDraw(calcNextX(x), calcNextY(y), g);
		}
    public override String listDebugStr() {
			return (ToString() + "\n"  + deg.listDebugStr() +
				"\n" + rad.listDebugStr() + "\n" + next.listDebugStr() + "\n") ;
    }
    public override String listConvertToTex() {
		// Example: degree 3, radicand x, empty next gives \sqrt[3]{x}; next is appended after a
		// space only when non-empty.
		String ret = "\\sqrt[" + deg.listConvertToTex() + "]{" + rad.listConvertToTex() + "}";
        if (next.listConvertToTex() != "")
			ret += " " + next.listConvertToTex();
        return ret;
    }
	
	public override string listConvertToMathML() {
		String ret = "<m:mroot>";
		// mroot takes the base first and the index second, so rad is written before deg.
		ret += "<m:mrow>" + rad.listConvertToMathML() + "</m:mrow>";
		ret += "<m:mrow>" + deg.listConvertToMathML() + "</m:mrow>";
		ret += "</m:mroot>";
		ret += next.listConvertToMathML();
		return ret;
		}
		
		public override float listHeightAboveDrawY() {
			return -1 * highestY(0);
		}
		
		public override float listHeightBelowDrawY() {
			// lowestY from baseline 0 is already the depth below it, unlike the fraction, which
			// derives it from listHeight.
			return lowestY(0);  // due to how argument to highest works
		}
		
    public override float listWidth() {
		  recalcDimensions(); 
      // calcNextX(0) is width plus one buffer, so this is the root plus everything after it.
      return calcNextX(0) + next.listWidth();
    }

    /// <summary>
    /// Searches deg, then rad, then next, then the root itself; the first non-null hit is returned.
    /// </summary>
    public override RelDrawingBase listRDBAtCoords(float x, float y, float click_x, float click_y, Graphics g) {
			if (deg != null) {
        RelDrawingBase ret = deg.listRDBAtCoords(calcDegX(x), calcDegY(y), click_x, click_y, g);
        if (ret != null) {
          return ret;
        }
      }
      if (rad != null) {
				// width includes deg.
        RelDrawingBase ret = rad.listRDBAtCoords(calcRadX(x), calcRadY(y), click_x, click_y, g);
        if (ret != null) {
          return ret;
        }
      }
      if (next != null) {
        RelDrawingBase ret = next.listRDBAtCoords(calcNextX(x), calcNextY(y), click_x, click_y, g);
        if (ret != null) {
          return ret;
        }
      }
      if (wasClickedOn(x, y, click_x, click_y)) {
        return this;
      }
      return null;
    }
    /// <summary>
    /// Replaces the first matching slot among deg, rad and next; unlike the fraction's version it
    /// leaves repRef.prev unchanged.
    /// </summary>
    public override void replaceRefFor(RelDrawingBase initRef, RelDrawingBase repRef) {
      if (initRef == null) {
        return;
      }
      if (deg == initRef) {
        deg = repRef;
        return;
      }
      if (rad == initRef) {
        rad = repRef;
        return;
      }
      if (next == initRef) {
        next = repRef;
        return;
      }
    }
    public override String ToString() {
      // Only prev is null-checked; deg, rad and next are dereferenced directly.
      if (prev != null) {
        return "NRoot: [" + ID + "] prev = [" + prev.ID + "] deg = [" + deg.ID + "] rad = [" + rad.ID + "] next = [" + next.ID + "]";
      }
      else {
        return "NRoot: [" + ID + "] deg = [" + deg.ID + "] rad = [" + rad.ID + "] next = [" + next.ID + "]";
      }
    }
		
		/// <summary>
		/// The next and deg placeholders are shown only when isOn; the rad placeholder is always
		/// drawn and only filled when isOn. Dimensions are recomputed afterwards.
		/// </summary>
		public override void toogleNeighborCBDraw(bool isOn) {
			if (next.GetType() == typeof(ColorBoxRDB)) {
						((ColorBoxRDB)next).drawSelf = isOn;
			}
			if (rad.GetType() == typeof(ColorBoxRDB)) {
						((ColorBoxRDB)rad).drawSelf = true; // make sure to draw it;
						((ColorBoxRDB)rad).drawFilled = isOn;
			}
			if (deg.GetType() == typeof(ColorBoxRDB)) {
						((ColorBoxRDB)deg).drawSelf = isOn;
			}
			recalcDimensions();
		}
	}
	// a square root is simply an nroot,
	// except with no displayed degree
	[Serializable]
	public class SqrtRDB : NRootRDB {
		/// <summary>
		/// The degree box is built in the base-call argument, where this cannot be used, so its
		/// prev is set in the body.
		/// </summary>
		public SqrtRDB(RelDrawingBase prev, int num_parents, RelDrawingBase next, RelDrawingBase radicand)
		  : base(prev, num_parents, next, radicand, new ColorBoxRDB(null, num_parents + 4)) {
			deg.prev = this;
			}
		/// <summary>
		/// Replaces the rad and deg boxes made by the base constructor with fresh ones.
		/// </summary>
		public SqrtRDB(RelDrawingBase prev, int num_parents) : base(prev, num_parents) {
			rad = new ColorBoxRDB(this, num_parents + 1);
			deg = new ColorBoxRDB(this, num_parents + 4);
			}
		
		/// <summary>
		/// Same as the base listDraw but skips deg, so no index is shown; deg still counts in
		/// calcLeadWidth and highestY.
		/// </summary>
		public override void listDraw(float x, float y, Graphics g) {
		  this.draw(x, y, g);
			rad.listDraw(calcRadX(x), calcRadY(y), g);
			next.listDraw(calcNextX(x), calcNextY(y), g);
		}
		public override String listConvertToTex() {
			String ret = "\\sqrt{" + rad.listConvertToTex() + "}";
			if (next.listConvertToTex() != "")
				ret += " " + next.listConvertToTex();
			return ret;
		}
		/// <summary>
		/// msqrt accepts several children directly, so rad needs no mrow wrapper.
		/// </summary>
		public override String listConvertToMathML() {
			String s = "<m:msqrt>";
			s += rad.listConvertToMathML();
			s += "</m:msqrt>";
			s += next.listConvertToMathML();
			return s;
		}
	}	
	
	public enum KindOfSymbol { hand_upper, hand_lower, num_sym }

	/// <summary>
	/// Holds two parallel lists in which names[i] pairs with codes[i]; both are replaced on every
	/// read.
	/// </summary>
	public class SymbolData
	{
		public System.Collections.ArrayList names;
		public System.Collections.ArrayList codes;
		public string lastfn;
		public KindOfSymbol kind;
		
		public SymbolData()
		{
			names = new System.Collections.ArrayList();
			codes = new System.Collections.ArrayList();
		}

		public SymbolData( KindOfSymbol kind ) : this()
		{
			this.kind = kind;
		}

		/// <summary>
		/// Re-reads the file from the last ReadData(fn) call.
		/// </summary>
		public void ReadData()
		{
			ReadData( lastfn );
		}
		public void ReadData( string fn )
		{
			StreamReader sr = new StreamReader(fn);
			char[] sep = { '\t' };
			// The lists are reset before reading, so an IOException mid-file leaves only the lines
			// read so far.
			names = new System.Collections.ArrayList();
			codes = new System.Collections.ArrayList();
			lastfn = fn;
			try
			{
				while( true )
				{
					string line = sr.ReadLine();
					if( line==null )
						break;
					// Splits each line at its first tab only, so the code may hold further tabs: a
					// TAB b TAB c yields name a and code b TAB c. A line with no tab makes
					// split[1] throw IndexOutOfRangeException, which the IOException handler does
					// not catch; finally still closes the reader.
					String[] split = line.Split(sep,2);
					String name = split[0], code = split[1];
					names.Add( name );
					codes.Add( code );
				}
			}
			catch(IOException) {}
			finally
			{
				sr.Close();
			}
		}
		
		public string NameN( int n )
		{
			return (string)( names[ n ] );
		}
		public string CodeN( int n )
		{
			return (string)( codes[ n ] );
		}		
		public string NameCorrespondingToCode( string code )
		{
			// Linear search returning the first match; later duplicates are never returned, and an
			// unknown code gives null.
			for( int i=0; i<codes.Count; i++ )
			{
				if( (string)codes[i] == code )
					return (string)names[ i ];
			}
			return null;
		}
		public string CodeCorrespondingToName( string name )
		{
			for( int i=0; i<names.Count; i++ )
			{
				if( (string)names[i] == name )
					return (string)codes[ i ];
			}
			return null;
		}
		/// <summary>
		/// Counts the codes; n is not used.
		/// </summary>
		public int NumSyms( int n )
		{
			return codes.Count;
		}
	}
	
	public class SymChooser : System.Windows.Forms.Form
	{
		/// <summary>
		/// syms is listed after the letter block, which comes from lower or upper depending on the
		/// check box.
		/// </summary>
		private SymbolData syms,lower,upper;
		
		private System.Windows.Forms.ListBox SymbolsLB;
		private System.Windows.Forms.CheckBox LowerCaseCB;

		// selName and selCode are set when TrainB is clicked
		public string selName,selCode;
		
		// used to tell which symbols are already trained
		public NameChecker aNC;

		// names and codes are pushed on the list in the order they are displayed
		private System.Collections.ArrayList presNames,presCodes;

		private System.Windows.Forms.FontDialog fontDialog1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button b_Exit;
		private System.Windows.Forms.Button TrainB;
		private System.Windows.Forms.Button b_Delete;
		private TrainerMainWin myParent;
	
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// InitializeComponent must run before setupLB, which reads the check box and fills the
		/// list box, and the presentation lists must exist before setupLB clears them.
		/// </summary>
		public SymChooser( SymbolData syms, SymbolData lower, SymbolData upper, NameChecker aNC, TrainerMainWin parentF )
		{
			InitializeComponent();
			this.aNC = aNC;
			this.syms = syms;
			this.lower = lower;
			this.upper = upper;
			presCodes = new System.Collections.ArrayList();
			presNames = new System.Collections.ArrayList();
			myParent = parentF;
			setupLB();
		}
		
		/// <summary>
		/// Rebuilds the list box and the two presentation lists together, so row i always matches
		/// presNames[i] and presCodes[i]. reloadTable runs first so the * marks reflect the current
		/// trained set. Letters of the chosen case come first, then every entry of syms.
		/// </summary>
		public void setupLB()
		{
			aNC.reloadTable();
			SymbolsLB.Items.Clear();
			presCodes.Clear();
			presNames.Clear();
			if( LowerCaseCB.Checked )
			{
				foreach( string name in lower.names )
				{
					string temp = "[Lower Case] " + name;
					// A leading * marks a symbol whose code aNC already contains.
					temp = (aNC.containsName( lower.CodeCorrespondingToName(name) ))?
							  "* "+temp : temp;
					// The code is looked up by name, so a duplicated name maps to its first code.
					presCodes.Add( lower.CodeCorrespondingToName( name ) );
					presNames.Add( name );
					SymbolsLB.Items.Add( temp );
				}
			}
			else
			{
				foreach( string name in upper.names )
				{
					string temp = "[Upper Case] " + name;
					temp = (aNC.containsName( upper.CodeCorrespondingToName(name) ))?
							  ("* "+temp) : temp;
					presCodes.Add( upper.CodeCorrespondingToName( name ) );
					presNames.Add( name );
					SymbolsLB.Items.Add( temp );
				}
			}			
			foreach( string name in syms.names )
			{
				presCodes.Add( syms.CodeCorrespondingToName( name ) );
				presNames.Add( name );
				SymbolsLB.Items.Add( (aNC.containsName( syms.CodeCorrespondingToName(name) ) )?
					("* "+name):name );
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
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
			this.SymbolsLB = new System.Windows.Forms.ListBox();
			this.LowerCaseCB = new System.Windows.Forms.CheckBox();
			this.TrainB = new System.Windows.Forms.Button();
			this.fontDialog1 = new System.Windows.Forms.FontDialog();
			this.label1 = new System.Windows.Forms.Label();
			this.b_Exit = new System.Windows.Forms.Button();
			this.b_Delete = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// SymbolsLB
			// 
			this.SymbolsLB.Location = new System.Drawing.Point(8, 32);
			this.SymbolsLB.Name = "SymbolsLB";
			this.SymbolsLB.Size = new System.Drawing.Size(200, 381);
			this.SymbolsLB.TabIndex = 1;
			// 
			// LowerCaseCB
			// 
			this.LowerCaseCB.Location = new System.Drawing.Point(8, 416);
			this.LowerCaseCB.Name = "LowerCaseCB";
			this.LowerCaseCB.Size = new System.Drawing.Size(208, 24);
			this.LowerCaseCB.TabIndex = 2;
			this.LowerCaseCB.Text = "Use Lower Case for Letters + Greek";
			this.LowerCaseCB.Click += new System.EventHandler(this.LowerCaseCB_Click);
			// 
			// TrainB
			// 
			this.TrainB.Location = new System.Drawing.Point(8, 440);
			this.TrainB.Name = "TrainB";
			this.TrainB.Size = new System.Drawing.Size(200, 24);
			this.TrainB.TabIndex = 3;
			this.TrainB.Text = "Train Selected Symbol";
			this.TrainB.Click += new System.EventHandler(this.TrainB_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(200, 16);
			this.label1.TabIndex = 4;
			this.label1.Text = "Please Select a Symbol to Train";
			this.label1.TextAlign = System.Drawing.ContentAlignment.TopRight;
			// 
			// b_Exit
			// 
			this.b_Exit.Location = new System.Drawing.Point(112, 472);
			this.b_Exit.Name = "b_Exit";
			this.b_Exit.Size = new System.Drawing.Size(96, 24);
			this.b_Exit.TabIndex = 5;
			this.b_Exit.Text = "Stop Training";
			this.b_Exit.Click += new System.EventHandler(this.b_Exit_Click);
			// 
			// b_Delete
			// 
			this.b_Delete.Location = new System.Drawing.Point(8, 472);
			this.b_Delete.Name = "b_Delete";
			this.b_Delete.Size = new System.Drawing.Size(96, 24);
			this.b_Delete.TabIndex = 6;
			this.b_Delete.Text = "Delete Selected";
			this.b_Delete.Click += new System.EventHandler(this.b_Delete_Click);
			// 
			// SymChooser
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(216, 502);
			this.ControlBox = false;
			this.Controls.Add(this.b_Delete);
			this.Controls.Add(this.b_Exit);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.TrainB);
			this.Controls.Add(this.LowerCaseCB);
			this.Controls.Add(this.SymbolsLB);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SymChooser";
			this.ShowInTaskbar = false;
			this.Text = "Symbol Chooser";
			this.Load += new System.EventHandler(this.SymChooser_Load);
			this.Closed += new System.EventHandler(this.SymChooser_Closed);
			this.ResumeLayout(false);

		}
		#endregion

		private void LowerCaseCB_Click(object sender, System.EventArgs e)
		{
			// Switching case rebuilds the whole list, which also drops the current selection.
			setupLB();
			this.Refresh();
		}

		private void TrainB_Click(object sender, System.EventArgs e)
		{
			int i = SymbolsLB.SelectedIndex;
			if( i<0 )
			{
				System.Windows.Forms.MessageBox.Show("Please Select A Symbol to Train");
			}
			else
			{
				// Hides rather than closes, so the caller can still read selName and selCode;
				// closing would clear them.
				selName = (string) presNames[ i ];
				selCode = (string) presCodes[i];
				this.Hide();
			}
		}

		private void SymChooser_Closed(object sender, System.EventArgs e)
		{
			// Closing means no selection: the caller sees a null name and code.
			selName = null;
			selCode = null;
		}

		private void SymChooser_Load(object sender, System.EventArgs e)
		{
		
		}

		private void b_Exit_Click(object sender, System.EventArgs e)
		{
			// Closing clears the selection through SymChooser_Closed before the parent shuts down
			// without saving.
			this.Close();
			myParent.CloseWithoutSaving();
		}

		private void b_Delete_Click(object sender, System.EventArgs e)
		{
			int i = SymbolsLB.SelectedIndex;
			if( i<0 )
			{
				System.Windows.Forms.MessageBox.Show("Please Select A Symbol to Delete");
			}
			else
			{
				String code = (string) presCodes[i];
				// The list is rebuilt whether or not the delete succeeded, so the * marks match
				// what aNC reports afterwards.
				if( !aNC.deleteFile( code ) )
				{
					System.Windows.Forms.MessageBox.Show("Unable to Delete File for some reason");
				}
				setupLB();
				this.Refresh();
			}
		}		
	}
}
