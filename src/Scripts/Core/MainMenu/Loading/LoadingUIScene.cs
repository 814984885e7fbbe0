/*
 * Drives the loading overlay: callers hand it lifecycle callbacks and a screen type, it shows or
 * hides the overlay element through the UI root, and progress and status text are pushed in while
 * loading runs. One progress input feeds either of two modes: a fill bar with a percentage, or,
 * once a non-None screen type has been passed, a localized hint with circles and its own
 * percentage label. FakeProgress reserves the start of the percentage range, and later real
 * progress is mapped into what remains. Background sprites are swapped per screen type and, for
 * dungeons, per current dungeon id.
 */
using Chimera.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class LoadingUIScene : BaseUIElement
{
	/// <summary>
	/// Prefix of every background sprite name looked up in UpdateLoadingScreenBackground.
	/// </summary>
	private const string BackgroundNamePrefix = "LoadingScreen";

	[Header("Loading Bar")]
	[SerializeField]
	private GameObject m_loadingBarRoot;

	[SerializeField]
	private List<TextMeshProUGUI> m_txtLoadingMessage;

	[SerializeField]
	private TextMeshProUGUI m_loadingBarPercent;

	[SerializeField]
	private Image m_loadingBar;
	/// <summary>
	/// Set true when SetLoadingActions shows the overlay and false in HideLoadingScreen; hidden
	/// from the inspector but public so other code can read it.
	/// </summary>
	[HideInInspector]
	public bool m_IsLoadingScreenActive;

	[Header("Loading Hint")]
	[SerializeField]
	private GameObject m_loadingHintRoot;

	[SerializeField]
	private TextMeshProUGUI m_hintText;

	[SerializeField]
	private GameObject m_loadingCirclesRoot;

	[SerializeField]
	private TextMeshProUGUI m_loadingHintPercent;

	[SerializeField]
	private int m_numberOfHints = 2;

	/// <summary>
	/// Zero-based index of the next hint to show; starts at a random value in Awake and advances
	/// modulo m_numberOfHints.
	/// </summary>
	private int m_currentHintIndex;

	[Header("Background")]
	[SerializeField]
	private List<Image> m_backgroundImages;

	/// <summary>
	/// Fake progress visible on loading screen to simplify bundle loading
	/// </summary>
	private float m_fakeProgress;

	/// <summary>
	/// The four m_last* fields hold the UnityAction wrappers last registered on the base add and
	/// remove events, so the next SetLoadingActions call can remove exactly those listeners.
	/// </summary>
	private UnityAction m_lastAddStarted;

	private UnityAction m_lastAddFinished;

	private UnityAction m_lastRemoveStarted;

	private UnityAction m_lastRemoveFinished;

	private Coroutine m_wwwCoroutine;

	private LoadingScreenType m_currentLoadingScreenType;

	/// <summary>
	/// Selects hint mode over bar mode in UpdateLoadingProgress; only EnableLoadingHint sets it.
	/// </summary>
	private bool m_showLoadingHint;

	public float FakeProgress
	{
		get
		{
			return m_fakeProgress;
		}
		set
		{
			m_fakeProgress = value;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		if (m_root != null)
		{
			m_root.Registry.AddMonoBehaviour(this);
		}
		// Random.Range with ints excludes the upper bound, so with the default of 2 hints this
		// picks 0 or 1; m_numberOfHints must be above zero because it is also the modulus in
		// UpdateLoadingHint.
		m_currentHintIndex = UnityEngine.Random.Range(0, m_numberOfHints);
		FakeProgress = 0f;
	}

	public void SetLoadingActions(Action addStarted, Action addFinished, Action removeStarted, Action removeFinished, bool showLoadingUi, LoadingScreenType loadingScreenType)
	{
		// Hint mode is switched on before the progress reset below, so the 0% lands on the hint
		// label rather than on the bar.
		if (loadingScreenType != LoadingScreenType.None)
		{
			UpdateLoadingHint();
			EnableLoadingHint();
		}
		UpdateLoadingProgress(0f);
		// Listeners from the previous call are removed first, so at most one callback per event
		// stays registered however often this is called.
		if (m_lastAddStarted != null)
		{
			base.OnAddStarted.RemoveListener(m_lastAddStarted);
		}
		if (m_lastAddFinished != null)
		{
			base.OnAddFinished.RemoveListener(m_lastAddFinished);
		}
		if (m_lastRemoveStarted != null)
		{
			base.OnRemoveStarted.RemoveListener(m_lastRemoveStarted);
		}
		if (m_lastRemoveFinished != null)
		{
			base.OnRemoveFinished.RemoveListener(m_lastRemoveFinished);
		}
		// Each Action is wrapped in a new UnityAction and kept in a field; a null callback leaves
		// its field null, so nothing is registered for that event.
		m_lastAddStarted = ((addStarted != null) ? new UnityAction(addStarted.Invoke) : null);
		m_lastAddFinished = ((addFinished != null) ? new UnityAction(addFinished.Invoke) : null);
		m_lastRemoveStarted = ((removeStarted != null) ? new UnityAction(removeStarted.Invoke) : null);
		m_lastRemoveFinished = ((removeFinished != null) ? new UnityAction(removeFinished.Invoke) : null);
		if (m_lastAddStarted != null)
		{
			base.OnAddStarted.AddListener(m_lastAddStarted);
		}
		if (m_lastAddFinished != null)
		{
			base.OnAddFinished.AddListener(m_lastAddFinished);
		}
		if (m_lastRemoveStarted != null)
		{
			base.OnRemoveStarted.AddListener(m_lastRemoveStarted);
		}
		if (m_lastRemoveFinished != null)
		{
			base.OnRemoveFinished.AddListener(m_lastRemoveFinished);
		}
		if (showLoadingUi)
		{
			m_uiRoot.ShowUIElement("Element_Loading");
			m_IsLoadingScreenActive = true;
		}
		// Runs whether or not the overlay was shown here, so the background is set even when
		// showLoadingUi is false.
		UpdateLoadingScreenBackground(loadingScreenType);
	}

	public void HideLoadingScreen()
	{
		m_uiRoot.HideUIElement("Element_Loading");
		m_IsLoadingScreenActive = false;
	}

	private void EnableLoadingHint()
	{
		// One-way switch: the bar is hidden and the hint and circles are shown on the first call
		// only; later calls do nothing.
		if (!m_showLoadingHint)
		{
			m_showLoadingHint = true;
			if (m_loadingBarRoot != null)
			{
				m_loadingBarRoot.SetActive(false);
			}
			if (m_loadingHintRoot != null)
			{
				m_loadingHintRoot.SetActive(true);
			}
			if (m_loadingCirclesRoot != null)
			{
				m_loadingCirclesRoot.SetActive(true);
			}
		}
	}

	private void UpdateLoadingHint()
	{
		if (!(m_hintText == null))
		{
			// Keys are 1-based and two-digit: index 0 gives ..._hint_01, and with 2 hints the
			// index then cycles 0, 1, 0.
			string key = $"ui_menu_loading_txt_hint_{m_currentHintIndex + 1:D2}";
			m_hintText.text = DIContainer.LocaService.Tr(key);
			m_currentHintIndex = (m_currentHintIndex + 1) % m_numberOfHints;
		}
	}

	public void UpdateLoadingProgress(float progress)
	{
		// Worked example: with FakeProgress 0.3 and input 0.5, the value becomes 0.3 + 0.5 * 0.7 =
		// 0.65, shown as 65%; with FakeProgress 0 the input is used as is.
		progress = Mathf.Clamp01(progress);
		if (FakeProgress > 0f)
		{
			progress = FakeProgress + progress * (1f - FakeProgress);
		}
		// The int cast truncates, so 0.999 shows 99%; only the active mode's label or bar receives
		// the value.
		string percentText = string.Format("{0}%", Mathf.Clamp((int)(progress * 100f), 0, 100));
		if (m_showLoadingHint)
		{
			if (m_loadingHintPercent != null)
			{
				m_loadingHintPercent.text = percentText;
			}
		}
		else
		{
			if (m_loadingBar != null)
			{
				m_loadingBar.fillAmount = progress;
			}
			if (m_loadingBarPercent != null)
			{
				m_loadingBarPercent.text = percentText;
			}
		}
	}

	public void UpdateLoadingInfo(string loadingMessage)
	{
		// A null or empty message falls back to Loading, and every non-null label gets the same
		// text with an ellipsis appended.
		if (string.IsNullOrEmpty(loadingMessage))
		{
			loadingMessage = "Loading";
		}
		foreach (TextMeshProUGUI loadingMessageText in m_txtLoadingMessage)
		{
			if (loadingMessageText != null)
			{
				loadingMessageText.text = loadingMessage + "...";
			}
		}
	}

	public void UpdateWwwState(string additionalInfo, bool downloadFinished, float progress)
	{
		// Only updates while a download is still running and info is present; a finished download
		// leaves text and progress as they were.
		if (additionalInfo != null && !downloadFinished)
		{
			// Bundle path fragments are stripped to leave the asset's own name, e.g.
			// assetprovidercastle_android.assetbundle becomes castle.
			additionalInfo = additionalInfo.Replace("assetprovider", string.Empty);
			additionalInfo = additionalInfo.Replace(".assetbundle", string.Empty);
			additionalInfo = additionalInfo.Replace("prefabs", string.Empty);
			additionalInfo = additionalInfo.Replace("_android", string.Empty);
			string loadingMessage = $"Creating {additionalInfo} from the void";
			UpdateLoadingInfo(loadingMessage);
			UpdateLoadingProgress(progress);
		}
	}

	private void UpdateLoadingScreenBackground(LoadingScreenType nextScreenType)
	{
		// Exactly two image references are required, one per sprite suffix 01 and 02; otherwise
		// only an error is logged.
		if (m_backgroundImages == null || m_backgroundImages.Count != 2)
		{
			DebugLog.Error(GetType(), "Background images references not set correctly!");
		}
		else
		{
			// Repeating the same type skips reloading, except for Dungeon, whose sprite names
			// depend on the current dungeon id and may differ between calls; None never changes
			// the background.
			if ((nextScreenType == m_currentLoadingScreenType && nextScreenType != LoadingScreenType.Dungeon) || nextScreenType == LoadingScreenType.None)
			{
				return;
			}
			m_currentLoadingScreenType = nextScreenType;
			for (int i = 0; i <= 1; i++)
			{
				// For a dungeon with id 7 the names are LoadingScreen_Dungeon_7_01 and
				// LoadingScreen_Dungeon_7_02; other types omit the id.
				string spriteName = ((nextScreenType != LoadingScreenType.Dungeon) ? $"{BackgroundNamePrefix}_{m_currentLoadingScreenType}_0{i + 1}" : $"{BackgroundNamePrefix}_{m_currentLoadingScreenType}_{m_root.Gamestate.CurrentDungeonId}_0{i + 1}");
				Sprite value;
				// A missing sprite leaves that image's previous sprite in place.
				if (!DIContainer.AssetService.TryGetInterfaceSprite(spriteName, out value))
				{
					continue;
				}
				if (m_backgroundImages[i] == null)
				{
					DebugLog.Error(GetType(), $"Background images reference {i} is null!");
				}
				else
				{
					m_backgroundImages[i].sprite = value;
				}
			}
		}
	}
}
