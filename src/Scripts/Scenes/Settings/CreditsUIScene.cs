/*
 * Scrolls the credits automatically. Each add transition jumps the list to the top one frame
 * later. When the transition finishes, an endless coroutine lowers the scroll position every
 * frame. Touching the list stops auto-scroll, and scrolling resumes m_afterDragDelayInSeconds
 * after release.
 */
using System.Collections;
using Chimera.UI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script for the "Credits" screen functionality.
/// </summary>
public class CreditsUIScene : BaseUIScene {
	[SerializeField]
	private ScrollRect m_creditsScrollRect;
	[SerializeField]
	private ScrollRectDragHandler m_scrollRectDragHandler;
	[SerializeField]
	private float m_afterDragDelayInSeconds;

	[HeaderAttribute( "Parameters" )]
	[SerializeField]
	private float m_autoScrollSpeed = 10.0f;

	private bool m_autoScrollEnabled = true;
	private bool m_reEnablingScrollAllowed = true;
	private float m_currentDragDelayCounter = 0f;

	protected override void Awake() {
		base.Awake();

		m_root.Registry.AddMonoBehaviour<CreditsUIScene>( this );

		m_uiChild.AddStarted.AddListener( () => {
			StartCoroutine( ResetScrollPositionDelayed() );
		} );

		m_uiChild.AddFinished.AddListener( () => {
			StartCoroutine( AutoScrollCredits() );
		} );

		m_scrollRectDragHandler.m_onPointerDownAction += DisableAutoScroll;
		m_scrollRectDragHandler.m_onPointerUpAction += AllowReEnablingScroll;
	}

	/// <summary>
	/// Normalized position 1 is the top of a vertical ScrollRect.
	/// </summary>
	private IEnumerator ResetScrollPositionDelayed() {
		// 1. Wait until all content is initialized
		yield return null;

		// 2. Reset Position
		m_creditsScrollRect.verticalNormalizedPosition = 1f;
	}

	private void DisableAutoScroll() {
		m_autoScrollEnabled = false;
		m_currentDragDelayCounter = 0f;
		m_reEnablingScrollAllowed = false;
	}

	private void AllowReEnablingScroll() {
		m_reEnablingScrollAllowed = true;
	}

	public void GoBackToAccountUi() {
		m_uiRoot.SwitchUiState( "Menu_Account" );
	}

	private IEnumerator AutoScrollCredits() {
		while( true ) {
			if( m_autoScrollEnabled ) {
				if( m_currentDragDelayCounter > 0f ) {
					m_currentDragDelayCounter = 0f;
				}

				if( m_creditsScrollRect.verticalNormalizedPosition > 0f ) {
					m_creditsScrollRect.verticalNormalizedPosition = Mathf.Clamp( m_creditsScrollRect.verticalNormalizedPosition - (m_autoScrollSpeed / 100f) * Time.deltaTime, 0f, 1f );
				}
			} else {
				if( m_reEnablingScrollAllowed ) {
					if( !m_autoScrollEnabled ) {
						// The counter grows only after release, since pointer down holds
						// m_reEnablingScrollAllowed false. With a 2-second delay, scrolling
						// resumes in the first frame after two seconds without touch.
						if( m_currentDragDelayCounter >= m_afterDragDelayInSeconds ) {
							m_autoScrollEnabled = true;
						} else {
							m_currentDragDelayCounter += Time.deltaTime;
						}
					}
				}
			}
			yield return null;
		}
	}
}
