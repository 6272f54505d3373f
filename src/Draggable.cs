/*
 * Lets a UI map be dragged with one pointer, keep sliding with decaying momentum after release,
 * and be pinch-zoomed with two touches. setBoundary must run first to give map size, zoom floor
 * and limits, then isReadyForDrag(true) enables input; MapManager calls both in that order. The
 * pointer handlers only record where and when a drag starts, while Update moves the map each frame
 * and clamps its position between limits derived from the map size and current scale.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class Draggable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler 
{
	Transform target;
	bool isMouseDown;
	Vector3 startMousePosition, startPosition;
	float startTime;
	float minX, maxX, minY, maxY, mapW, mapH, mapWDef, mapHDef, spdX, spdY;
	Vector3 historyMousePosition;
	float scaleRatio;
	bool isReadyDrag;

	bool isEnableScaleMap;
	float scaleMap;
	Touch t1, t2;
	float touchDistanceStart, touchDistanceMove, percentDistance;
	float fx, fy, mw, mh;
	Vector3 mapPos;
	Vector2 pos2;
	float minScale;
	float defH = 720f;

	void Awake () 
	{
		isReadyDrag = false;

		spdX = 0;
		spdY = 0;

		// Converts screen pixels to an 800-unit-wide reference: on a 1600-pixel screen it is 0.5,
		// so a 100-pixel drag moves the map 50 units.
		scaleRatio = 800f/Screen.width;

		target = gameObject.transform;	//must write gameObject
		
		scaleMap = 1;

		minScale = 0.4f;
	}

	public void OnPointerDown(PointerEventData dt)
	{
		// A press made while two fingers are down starts no drag, so pinching does not also pan.
		if(isReadyDrag && Input.touchCount<2)
		{
			isMouseDown = true;

			startPosition = target.localPosition;
			startMousePosition = Input.mousePosition;
			startTime = Time.realtimeSinceStartup;
		}
		else
		{
			isMouseDown = false;
		}
		
	}
	
	public void OnPointerUp(PointerEventData dt)
	{
		if(isReadyDrag)
		{
			isMouseDown = false;

			// A press shorter than 0.03 s clears momentum so a quick tap does not fling the map.
			if((Time.realtimeSinceStartup - startTime) < 0.03f)
			{
				spdX = 0;
				spdY = 0;
			}
		}

	}

	public void setPositionButton(GameObject bt, GameObject bt2, GameObject bt3)
	{
	}
	

	void Update () 
	{	
		if(Input.touchCount == 2)
		{
			if(isEnableScaleMap && isReadyDrag)
			{
				t1 = Input.touches[0];
				t2 = Input.touches[1];
				
				// Pinch state is driven by the second finger's phase.
				switch(t2.phase)
				{
				case TouchPhase.Began:
					
					stopMove();
					
					pos2 = new Vector3(0, 0, gameObject.transform.localPosition.z);
					
					touchDistanceStart = Vector2.Distance(t1.position, t2.position);
					touchDistanceMove = Vector2.Distance(t1.position, t2.position);
					
					scaleMap = gameObject.transform.localScale.x;
					
					mw = mapW*scaleMap;
					mh = mapH*scaleMap;
					
					mapPos = gameObject.transform.localPosition;
					// fx and fy are the zoom anchor as a fraction of the scaled map size: with mw
					// 2000 and x -600, fx is (600+400)/2000 = 0.5, so growing the map shifts it by
					// half the size change.
					fx = (Mathf.Abs(gameObject.transform.localPosition.x)+400)/mw;
					fy = (Mathf.Abs(gameObject.transform.localPosition.y)+defH)/mh;
					
					break;
					
				case TouchPhase.Moved:
					
					touchDistanceMove = Vector2.Distance(t1.position, t2.position);
					
					// Every 500 pixels of change in finger distance adds or removes 1.0 of scale,
					// measured from the scale at pinch start; a step is applied only while the
					// result stays strictly between minScale and 1.
					percentDistance = (touchDistanceMove - touchDistanceStart)/500f;
					
					
					if((scaleMap + percentDistance) < 1 && (scaleMap + percentDistance)> minScale)
					{
						gameObject.transform.localScale = new Vector3(scaleMap+percentDistance, scaleMap+percentDistance, 1f);
						
						pos2.x = mapPos.x - (mw*percentDistance)*fx;
						pos2.y = mapPos.y - (mh*percentDistance)*fy;
						
						// Lower limits are recomputed from the new scale, while upper limits stay
						// at the fixed maxX and maxY.
						if(pos2.x < (400-mapW*gameObject.transform.localScale.x))
						{
							pos2.x = (400-mapW*gameObject.transform.localScale.x);
						}
						if(pos2.y < (defH-mapH*gameObject.transform.localScale.x))
						{
							pos2.y = (defH-mapH*gameObject.transform.localScale.x);
						}
						
						if(pos2.x > maxX)
						{
							pos2.x = maxX;
						}
						
						if(pos2.y > maxY)
						{
							pos2.y = maxY;
						}
						
						gameObject.transform.localPosition = pos2;
						
					}
					
					
					break;
					
				case TouchPhase.Ended:
					touchDistanceStart = 0;
					touchDistanceMove = 0;
					
					scaleMap = gameObject.transform.localScale.x;
					
					spdX = 0;
					spdY = 0;
					break;
				}
			}
		}
		else
		{
			Vector3 newPosition;
			
			if(isMouseDown)
			{
				Vector3 currMousePosition = Input.mousePosition;
				
				Vector3 mouse_diff = (currMousePosition - startMousePosition)*scaleRatio;
				
				newPosition = startPosition + mouse_diff;
				
				newPosition.x = Mathf.Clamp(newPosition.x, (400-mapW*gameObject.transform.localScale.x), maxX);
				newPosition.y = Mathf.Clamp(newPosition.y, (defH-mapH*gameObject.transform.localScale.x), maxY);
				
				target.localPosition = newPosition;
				
				// Momentum is the last frame's mouse movement in raw screen pixels, not scaled by
				// scaleRatio.
				spdX = currMousePosition.x - historyMousePosition.x;
				spdY = currMousePosition.y - historyMousePosition.y;
	
				historyMousePosition = currMousePosition;
			}
			else
			{
				newPosition = new Vector3(target.localPosition.x+spdX, target.localPosition.y+spdY, target.localPosition.z);
				
				newPosition.x = Mathf.Clamp(newPosition.x, (400-mapW*gameObject.transform.localScale.x), maxX);
				newPosition.y = Mathf.Clamp(newPosition.y, (defH-mapH*gameObject.transform.localScale.x), maxY);
				
				target.localPosition = newPosition;
				// Each frame keeps 94% of the speed, so a speed of 10 drops under 1 after 38
				// frames.
				spdX *= 0.94f;
				spdY *= 0.94f;
			}
		}
	}

	public void stopMove() 
	{
		spdX = 0;
		spdY = 0;
	}

	//MUST be set before you start map
	public void setBoundary(float w, float h, bool isEnableScale=false) 
	{
		mapW = w;
		mapH = h;
		mapWDef = w;
		mapHDef = h;
		
		isEnableScaleMap = isEnableScale;
		
		// The zoom floor is 800/w, at least 0.4, then raised so h*minScale reaches 1300: with w
		// 1600 and h 2000 it is 0.5, but 2000*0.5 = 1000 is short, so it becomes 0.65.
		minScale =  800/w;
		
		minScale = Mathf.Max(minScale, 0.4f);
		
		if((h*minScale) < 1300)
		{
			minScale = 1300/h;
			
			minScale = Mathf.Max(minScale, 0.4f);
		}
		// These unscaled limits are what the getters return; Update uses its own scale-based lower
		// limits.
		minX = 400-mapW;
		maxX = -400;
		minY = defH-mapH;
		maxY = -defH;
	}

	public void isReadyForDrag(bool isReady)
	{
		isReadyDrag = isReady;
	}

	public float getMapScale()
	{
		// scaleMap is updated when a pinch starts and ends, not during the pinch.
		return scaleMap;
	}

	public float getMinX()
	{
		return minX;
	}
	
	public float getMinY()
	{
		return minY;
	}
	
	public float getMaxX()
	{
		return maxX;
	}
	
	public float getMaxY()
	{
		return maxY;
	}
}
