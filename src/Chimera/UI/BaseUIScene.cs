using System;
using System.Collections;
using Chimera.UI;
using UnityEngine;

/// <summary>
/// Base class for a scene that is displayed by UiRoot or DialogRoot.
/// </summary>
namespace Chimera.UI {
	/// <summary>
	/// Unity adds both components when this script is attached, so the GetComponent calls in Awake
	/// always find them.
	/// </summary>
	[RequireComponent( typeof( UIChild ) )]
	[RequireComponent( typeof( Animator ) )]
	public class BaseUIScene : MonoBehaviour {
		protected UIChild m_uiChild;
		protected Animator m_animator;

		protected Root m_root {
			get {
				// Read on every access instead of cached, so it reflects the current
				// Root.Instance.
				return Root.Instance;
			}
		}

		protected UIRoot m_uiRoot {
			get {
				// Null while no Root exists, so callers have to check; Start logs an error in that
				// case.
				return m_root != null ? m_root.Registry.GetMonoBehaviour<UIRoot>() : null;
			}
		}

		/// <summary>
		/// Sets up the UI child functionality.
		/// </summary>
		protected virtual void Awake() {
			// Prevent this scene from being destroyed
			DontDestroyOnLoad( gameObject );

			m_uiChild = GetComponent<UIChild>();
			m_animator = GetComponent<Animator>();
		}

		/// <summary>
		/// Handles pre-setting up the scene for display.
		/// </summary>
		protected virtual void Start() {
			// Check if the UIRoot of the scene has been registered.
			if( m_uiRoot == null ) {
				Debug.LogError( GetType() + "UIRoot is missing!", gameObject );
			}
		}

		/// <summary>
		/// Initializes the UI child and its children for display.
		/// </summary>
		public virtual void Init( IUiSceneParameters initParameters ) {
		}

		/// <summary>
		/// Starts the transition for making The sub childeren of the child visible.
		/// </summary>
		/// <param name="finishCallback">Callback function when the transition has finished.</param>
		public virtual void StartAddUiStateTransition( Action finishCallback ) {
			// The coroutine runs on this MonoBehaviour, so it stops if this GameObject is
			// deactivated or destroyed.
			StartCoroutine( AddUiStateCoroutine( finishCallback ) );
		}

		/// <summary>
		/// Coroutine responsible for making the sub childeren of the child visible.
		/// </summary>
		private IEnumerator AddUiStateCoroutine( Action finishCallback ) {
			// Check if SceneRoot has an animator controller linked. If it does, play the appropiate "Show" animation
			if( m_animator.runtimeAnimatorController != null ) {
				yield return null;

				m_animator.SetTrigger( "Show" );

				// Polls each frame until the "Visibility" layer is in "Visible". If the controller
				// never reaches that state, OnAddFinished and the callback are never called.
				while( !m_animator.GetCurrentAnimatorStateInfo( m_animator.GetLayerIndex( "Visibility" ) ).IsName( "Visible" ) ) {
					yield return new WaitForEndOfFrame();
				}
			}

			// Initialize the child
			m_uiChild.OnAddFinished();

			// The callback is optional. It runs after OnAddFinished, so it sees the child as
			// added.
			if( finishCallback != null ) {
				finishCallback();
			}
		}

		/// <summary>
		/// Starts the transition for making the child and its sub childeren disappear.
		/// </summary>
		public virtual void StartRemoveUiStateTransition() {
			StartCoroutine( RemoveUiStateCoroutine() );
		}

		/// <summary>
		/// Coroutine responsible for making the child and its sub childeren disappear.
		/// </summary>
		private IEnumerator RemoveUiStateCoroutine() {
			// Check if SceneRoot has an animator controller linked. If it does, play the appropiate "Hide" animation
			if( m_animator.runtimeAnimatorController != null ) {
				m_animator.SetTrigger( "Hide" );

				// OnRemoveFinished is called only once the "Visibility" layer reaches "Hidden".
				while( !m_animator.GetCurrentAnimatorStateInfo( m_animator.GetLayerIndex( "Visibility" ) ).IsName( "Hidden" ) ) {
					yield return new WaitForEndOfFrame();
				}
			}

			// Finish removal of the child
			m_uiChild.OnRemoveFinished();
		}

		/// <summary>
		/// Plays the refresh transition animation for the child and its sub childeren.
		/// </summary>
		public virtual void StartRefreshUiTransition() {
			// No animation is played, so the refresh finishes immediately.
			m_uiChild.OnRefreshFinished();
		}

		/// <summary>
		/// Sets the child and its sub childeren to a different sub state.
		/// </summary>
		/// <param name="substate">Name of the substate.</param>
		public virtual void SetSubstate( string substate ) {
			m_uiChild.AdjustElementInfoToSubstate( substate );
		}

		/// <summary>
		/// Goes back to the last ui state and removes the current one.
		/// </summary>
		public virtual void OnBackButtonPressed() {
			// Goes through the shared UI stack, not through m_uiRoot.
			ControllerContainer.UiStack.Back();
		}

		public virtual void CloseUi() {
		}
	}
}
