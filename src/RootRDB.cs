/*
 * Holds one equation's screen position and its element list, which begins as one visible box;
 * width, drawing and click lookup go to that list at x, y.
 */
using System;
using System.Drawing;

namespace MathSpeakWrite
{
[Serializable()]
public class RootRDB
{
	public float x, y;
	public RelDrawingBase aRoot;

	public RootRDB(float ax,float ay)
	{
		x = ax;
		y = ay;
		aRoot = new ColorBoxRDB(null,0);		
		((ColorBoxRDB) aRoot).drawSelf = true;
	}

	public float width()
	{
		return aRoot.listWidth();
	}

	public void drawAll(Graphics g)
	{
		aRoot.listDraw(x,y,g);
	}
	
	public RelDrawingBase intersectsWith(float click_x, float click_y, Graphics g)
	{
		return aRoot.listRDBAtCoords(x,y,click_x,click_y, g);
	}
}
}
