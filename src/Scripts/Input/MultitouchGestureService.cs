/*
 * Turns Unity touch, scroll-wheel and left-mouse input into gesture callbacks by polling the Input
 * class each time Update runs. Two or more touches, or any scroll movement, are reported as a
 * pinch and end that call early, so no tap or drag events fire during them. Otherwise the left
 * button is tracked across calls: a press records an origin, holding past a distance threshold
 * becomes a drag, and release ends the drag or reports a tap.
 */
using UnityEngine;

internal class MultitouchGestureService
{
	#region Constants

	/// <summary>
	/// Pixel distance the pointer must exceed before a press becomes a drag; it also scales
	/// scroll-wheel steps into pinch amounts.
	/// </summary>
	private const float ClickThresholdDistance = 10f;
	private const float DoubleClickThresholdTime = 0.0f;

	#endregion

	#region Event Handling
	public System.Action<Vector2> OnTapBegin;
	public System.Action<Vector2> OnTap;
	public System.Action<Vector2> OnDoubleTap;
	public System.Action<Vector2> OnStartDrag;
	public System.Action<Vector2, Vector2> OnDrag;
	public System.Action<Vector2,Vector2> OnStopDrag;
	public System.Action<Vector2,float> OnPinch;
	public System.Action OnStopPinch;

	private bool m_pinchedBefore;
	private float m_lastPinchDistance;
	#endregion
	
	#region Unity Messages

	public void Update()
	{
		this.UpdateInput();
	}

	#endregion

	#region Private Functions

	void UpdateInput()
	{
		if( Input.touchCount >= 2 )
		{
			Vector2 firstTouchPos = Input.GetTouch( 0 ).position;
			Vector2 secondTouchPos = Input.GetTouch( 1 ).position;

			float distance = Vector2.Distance( firstTouchPos, secondTouchPos );

			// The amount is the last distance minus the current one, so fingers moving from 200 to
			// 180 apart report 20. The first frame of a pinch only stores the distance.
			if( this.m_pinchedBefore && this.OnPinch != null )
				this.OnPinch( (firstTouchPos - secondTouchPos).normalized, m_lastPinchDistance - distance );

			m_lastPinchDistance = distance;

			m_pinchedBefore = true;
			return;
		}
		else if( Input.mouseScrollDelta != Vector2.zero )
		{
			Vector2 scrollDelta = Input.mouseScrollDelta;

			if( this.OnPinch != null )
				this.OnPinch( new Vector2( 0, -scrollDelta.y ), -scrollDelta.y * ClickThresholdDistance );
			return;
		}
		else
		{
			// The pinch ends on the first frame that has neither two touches nor scroll input.
			if( this.m_pinchedBefore )
			{
				this.m_pinchedBefore = false;

				if( this.OnStopPinch != null )
					this.OnStopPinch();
			}
		}

		if( Input.GetMouseButtonDown(0) )
		{
			m_dragOrigin = Input.mousePosition;
			m_isDragging = false;
            
            if (this.OnTapBegin != null)
                this.OnTapBegin((Vector2)Input.mousePosition);
		}
		else if( Input.GetMouseButton( 0 ) )
		{
			// With the origin at (100,100), (106,108) is exactly 10 away and stays a press, while
			// (106,109) starts a drag. Once dragging, the distance is no longer checked.
			if( ( m_dragOrigin != (Vector2)Input.mousePosition &&
				 Vector2.Distance((Vector2)Input.mousePosition, m_dragOrigin) > ClickThresholdDistance ) || m_isDragging )
			{
				if( !m_isDragging )
				{
					if( this.OnStartDrag != null )
						this.OnStartDrag( m_dragOrigin );

					m_isDragging = true;
				}
				else if( this.OnDrag != null )
					this.OnDrag( (Vector2)Input.mousePosition, (Vector2)Input.mousePosition - m_lastDragPosition );

				m_lastDragPosition = Input.mousePosition;
			}
		}
		else if( Input.GetMouseButtonUp( 0 ) )
		{
			if( m_isDragging )
			{
				if( this.OnStopDrag != null )
					this.OnStopDrag( m_dragOrigin, (Vector2)Input.mousePosition );
			}
			else if( Time.time - m_lastClickTime < DoubleClickThresholdTime )
			{
				if( this.OnDoubleTap != null )
					this.OnDoubleTap( (Vector2)Input.mousePosition );
			}
			else if( this.OnTap != null )
				this.OnTap( (Vector2)Input.mousePosition );

			m_isDragging = false;
			m_lastClickTime = Time.time;
		}
	}

	bool m_isDragging;
	Vector2 m_dragOrigin;
	Vector2 m_lastDragPosition;
	float m_lastClickTime;
	#endregion

}
