using System.Text.RegularExpressions;
using UnityEngine;

public class PlayerRenamePopupUIScene : InputFieldBasePopupUIScene
{
	/// <summary>
	/// Letters from any script, digits and whitespace pass this pattern; spaces are rejected
	/// separately in IsEnteredNameValid.
	/// </summary>
	private const string NamePattern = @"^[\p{L}0-9\s]+$";

	[SerializeField]
	private AnimatedButton m_acceptButton;

	[SerializeField]
	private GameObject m_nameIsNotValidWarning;

	/// <summary>
	/// The account show scene.
	/// </summary>
	/// <value>The account show scene.</value>
	private AccountUIScene AccountUiScene
	{
		get { return m_root.Registry.GetMonoBehaviour<AccountUIScene>(); }
	}

	#region Implementation of BaseUIScene

	protected override void Awake()
	{
		base.Awake();
		m_root.Registry.AddMonoBehaviour<PlayerRenamePopupUIScene>(this);
		// Accept stays disabled until an input change produces a valid name.
		m_acceptButton.interactable = false;
		m_nameIsNotValidWarning.SetActive(false);
	}

	protected override void Update()
	{
		base.Update();

		// The name is checked again only when the input changed, not on every frame.
		if (InputActive && InputChanged)
		{
			var validName = IsEnteredNameValid(Input);
			m_acceptButton.interactable = validName;
			m_nameIsNotValidWarning.SetActive(!validName);
		}
	}

	
    #endregion

    #region Event Callbacks

	/// <summary>
	/// Initializes the input with the current player name.
	/// </summary>
	public void Initialize()
	{
		Initialize(ControllerContainer.Account.PlayerName);
		m_nameIsNotValidWarning.SetActive(false);
		DoneCallback = OnAcceptButtonPressed;
		// The field allows 12 characters, but validation accepts only 3 to 11, so a name using all
		// 12 is rejected.
		MaxLength = 12;
	}

	/// <summary>
	/// Called when the accept button is pressed.
	/// </summary>
	public void OnAcceptButtonPressed()
	{
		// close virtual keyboard
		CloseKeyboard();

		// do not request on invalid input
		if (!IsEnteredNameValid(Input))
		{
			return;
		}
		// The spinner reason is removed in the callback on both the success and the error path.
		ControllerContainer.LoadingSpinnerController.AddLoadingSpinnerReason("Renaming");

        DIContainer.SACWebClient.SetPlayerName(
		    response =>
		{
            ControllerContainer.LoadingSpinnerController.RemoveLoadingSpinnerReason("Renaming");
            // check if renaming was successfull
            if (response != null && response.Result == SAC.Shared.Enums.RESTResultEnum.Success)
            {
                // Input is read again when the response arrives, not copied when the request was
                // sent.
                ControllerContainer.Account.PlayerName = Input;
                AccountUiScene.UpdateAccountInfo();
                // The next stack entry is removed before the popup's own UI state is closed.
                ControllerContainer.UiStack.RemoveNextObjectFromStack();
                CloseRenamePopup();
            }
            else
            {
                DIContainer.PopupService.DisplayNotificationPopup("txt_server_error");
            }
		}, Input);
    }

    public void OnDeclineButtonPressed()
    {
        ControllerContainer.UiStack.Back();
    }

    /// <summary>
    /// Closes the rename popup.
    /// </summary>
	public void CloseRenamePopup()
	{
		CloseKeyboard();
		m_uiRoot.RemoveUiState();
	}

    #endregion

    #region Methods
    /// <summary>
    /// Determines whether the entered name is valid.
    /// </summary>
    /// <returns><c>true</c> if this is a valid name; otherwise, it is not a valid name and returns <c>false</c>.</returns>
    /// <param name="enteredName">Entered name.</param>
    private bool IsEnteredNameValid(string enteredName)
    {
	    var regex = new Regex(NamePattern, RegexOptions.IgnoreCase);
	    // Regex.Match throws on null, so enteredName must not be null here.
	    var match = regex.Match(enteredName);

	    if (!match.Success)
	    {
		    return false;
	    }

	    // check if entered name has at least 3 characters and no whitespace
	    return !string.IsNullOrEmpty(enteredName) && enteredName.Length > 2 && enteredName.Length < 12 && !enteredName.Contains(" ");
    }
    #endregion
}
