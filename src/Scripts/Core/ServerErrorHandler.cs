/*
 * Turns a failed server request result into the matching recovery: a silent retry, a balancing
 * reload followed by a retry, or a popup that asks the player to retry, restart or update.
 * HandleServerError is the entry point. It first updates a consecutive-error counter that is
 * shared by all requests, then waits for any UI root transition to end and dispatches on the
 * result value. Signature and balancing-version errors put the same request back on the web
 * client's queue until the counter reaches the limit, and after that they show a restart popup.
 * Most popup paths first wait for the loading spinner element to become visible, then hide it and
 * clear all spinner reasons before opening the notification.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.Enums;
using SAC.Shared.DTO;
using SAC.Shared.DTO.Account;
using SAC.Shared.DTO.Story;

public class ServerErrorHandler
{
    //Maximum amount of retry attempts for specified ServerErrorHandler crtitcal requests: SignatureError, BalancingVersionExpired
    private readonly int m_maxRetryCount;
    //Holds the current amount of occured retry attempts while managing server errors
    private int m_serverErrorCounter;
    //Holds the last occrured server error this game session
    private RESTResultEnum m_lastErrorResult;

    //Types of requests that only show the transition loading spinner when they time out (all fail silenty by allowing the user to retry)
    private readonly HashSet<Type> m_loadingSpinnerExcludingRequests;

    public ServerErrorHandler()
    {
        //This is not the default case but to ensure that the server error counter is always reset on errors by setting this to public
        m_lastErrorResult = RESTResultEnum.Success;
        // With a limit of 5, a signature or balancing error retries while the counter is 0 through
        // 4. The sixth consecutive report of the same result brings it to 5 and shows the restart
        // popup instead.
        m_maxRetryCount = 5;

        //Server requests that should only display the loading spinner when timed out
        m_loadingSpinnerExcludingRequests = new HashSet<Type>
        {
            typeof(SetStoryProgressRequestDto),
            typeof(MissionFinishedRequestDto),
            typeof(FetchMessagesRequestDTO),
            typeof(AccountRequestDto)
        };
    }

    /// <summary>
    /// Each of these accessors looks the object up again on every use instead of caching it. The
    /// loading scene lookup is checked against null by the spinner code below.
    /// </summary>
    private Root m_root
    {
        get { return Root.Instance; }
    }

    private UIRoot m_uiRoot
    {
        get { return m_root.Registry.GetMonoBehaviour<UIRoot>(); }
    }

    private LoadingUIScene m_loadingUiScene
    {
        get { return m_root.Registry.GetMonoBehaviour<LoadingUIScene>(); }
    }

    /// <summary>
    /// The counter tracks consecutive calls with the same result, whichever request failed: a
    /// repeat adds 1 and a different result resets it to 0. It is updated right away, even when the
    /// popup work is deferred. TRequest is passed through so that the timeout path can look up the
    /// request type.
    /// </summary>
    public void HandleServerError<TRequest>(RESTResultEnum requestResult, string errorLocaIdent, TRequest request, Action<object> callback) where TRequest : BaseRequestDTO
    {
        if (m_lastErrorResult == requestResult)
        {
            m_serverErrorCounter++;
        }
        else
        {
            m_serverErrorCounter = 0;
        }
        m_lastErrorResult = requestResult;

        // While the UI root is transitioning, the popup handling is queued behind
        // WaitForUiRootTransition and runs only once the transition completes.
        if (m_uiRoot.IsInTransition())
        {
            m_root.WaitForUiRootTransition(() =>
            {
                DisplayServerErrorPopups(requestResult, errorLocaIdent, request, callback);
            });
        }
        else
        {
            DisplayServerErrorPopups(requestResult, errorLocaIdent, request, callback);
        }
    }

    private void DisplayServerErrorPopups<TRequest>(RESTResultEnum requestResult, string errorLocaIdent, TRequest request, Action<object> callback) where TRequest : BaseRequestDTO
    {
        // A result value with no case here shows nothing and only reaches the feature-loading
        // reset below. Success, Unspecified and AndroidRefreshTokenExpired all take the timeout
        // retry popup path.
        switch (requestResult)
        {
            case RESTResultEnum.CriticalServerError:
                HandleCriticalServerError(errorLocaIdent);
                break;

            case RESTResultEnum.SignatureError:
                HandleSignatureError(request, callback);
                break;

            case RESTResultEnum.GCMChecksumError:
            case RESTResultEnum.InternalError:
                DisplayRestartGamePopup();
                break;

            case RESTResultEnum.Success:
            case RESTResultEnum.Unspecified:
            case RESTResultEnum.AndroidRefreshTokenExpired:
                HandleTimeoutError(callback, request);
                break;

            case RESTResultEnum.BalancingVersionExpired:
                HandleBalancingVersionExpired(request, callback);
                break;

            case RESTResultEnum.GeneralServerError:
            case RESTResultEnum.AndroidRefreshTokenFailed:
            case RESTResultEnum.UserBannedFromGame:
            case RESTResultEnum.TermsOfUseNotAccepted:
                HandleCriticalServerError(errorLocaIdent);
                break;
            // pvp disabled
            case RESTResultEnum.PvpDisabled:
                HandleCriticalServerError("txt_server_pvp_disabled");
                break;
            case RESTResultEnum.ServerMaintenance:
                HandleServerMaintenance();
                break;
            case RESTResultEnum.ForcedUpdate:
                HandleForcedUpdate();
                break;
        }

        // Runs for every result as soon as the handler has been started, not after its deferred
        // popup, coroutine or retry has finished.
        m_root.SACUiLoader.SetFeatureLoading(false);
    }

    /// <summary>
    /// A null or empty identifier falls back to "txt_server_error0". The web client's
    /// CheckRequestQueue is passed for both callback parameters of the popup.
    /// </summary>
    private void HandleCriticalServerError(string locaIdentToDisplay)
    {
        if (string.IsNullOrEmpty(locaIdentToDisplay))
        {
            locaIdentToDisplay = "txt_server_error0";
        }

        m_root.WaitForElementVisibleByAnimation("Element_LoadingSpinner", () =>
        {
            m_root.HideLoadingSpinner();
            ControllerContainer.LoadingSpinnerController.RemoveAllLoadingSpinnerReasons();
            DIContainer.PopupService.DisplayNotificationPopup(
                locaIdentToDisplay,
                DIContainer.SACWebClient.CheckRequestQueue,
                DIContainer.SACWebClient.CheckRequestQueue,
                false,
                null,
                false, string.Empty,
                "Sorry, something went wrong! Please restart the app!",
                true, true, true);
        });
    }

    /// <summary>
    /// Used for GCMChecksumError and InternalError. Confirming the popup clears the root's
    /// m_TestServerError flag and restarts content loading by running
    /// ContentLoader.StartLoading(true) as a coroutine on the root. No second callback is given.
    /// </summary>
    private void DisplayRestartGamePopup()
    {
        m_root.WaitForElementVisibleByAnimation("Element_LoadingSpinner", () =>
        {
            m_root.HideLoadingSpinner();
            ControllerContainer.LoadingSpinnerController.RemoveAllLoadingSpinnerReasons();
            DIContainer.PopupService.DisplayNotificationPopup("txt_server_error_restart_game", () =>
            {
                //Because SACContentLoader needs a reset after an internal server error, we also have to clear those caches to restart the singletons correctly
                m_root.m_TestServerError = false;
                m_root.StartCoroutine(m_root.ContentLoader.StartLoading(true));
            },
            null,
            false,
            null,
            false, String.Empty,
            "You have to restart the game, your game session has expired.",
            true, false, true);
        });
    }

    /// <summary>
    /// Below the limit, the same request and callback go back on the web client queue. The spinner
    /// is shown unless the loading screen is active or the loading scene can't be found. At the
    /// limit, a restart popup appears, the request is not enqueued again and the callback is never
    /// called.
    /// </summary>
    private void HandleSignatureError<TRequest>(TRequest request, Action<object> callback) where TRequest : BaseRequestDTO
    {
        if (m_serverErrorCounter < m_maxRetryCount)
        {
            // only show spinner if Loading screen is not active
            if (m_loadingUiScene != null && !m_loadingUiScene.m_IsLoadingScreenActive)
            {
                m_uiRoot.ShowUIElement("Element_LoadingSpinner");
            }

            //Force sign in again
            DIContainer.SACWebClient.Enqueue(request, callback, 1, false);
        }
        else
        {
            m_root.WaitForElementVisibleByAnimation("Element_LoadingSpinner", () =>
            {
                m_root.HideLoadingSpinner();
                ControllerContainer.LoadingSpinnerController.RemoveAllLoadingSpinnerReasons();
                DIContainer.PopupService.DisplayNotificationPopup("txt_server_error", null,
                    null, false, null, false, string.Empty, "Sorry, something went wrong! Please restart the app!", true, true, true);
            });
        }
    }

    /// <summary>
    /// Public so that it can be called directly. The request defaults to null, and then closing the
    /// popup calls the callback with null instead of retrying. If both are null, closing the popup
    /// only restores the spinner and back-navigation state.
    /// </summary>
    public void HandleTimeoutError<TRequest>(Action<object> callback, TRequest request = default(TRequest)) where TRequest : BaseRequestDTO
    {
        //The LoadingSpinner animation has to go back a frame and set the SetFeatureLoading() to false before blocking back process again in the transition
        if (ControllerContainer.LoadingSpinnerController.ChangeLoadingSpinnerBlockState(true) == false)
        {
            m_root.HideLoadingSpinner();
        }

        ControllerContainer.UiStack.BlockBackBehaviour = true;

        DIContainer.PopupService.ShowGenericServerErrorPopup("txt_server_error", () =>
        {
            m_root.WaitForUiRootTransition(() =>
            {
                // The spinner comes back only if the unblock call returns false, the loading scene
                // exists and is not showing, and the request type is not in the excluded set. The
                // set lookup uses the type argument TRequest, not the request's runtime type, so a
                // request passed in as BaseRequestDTO never matches it.
                if (ControllerContainer.LoadingSpinnerController.ChangeLoadingSpinnerBlockState(false) == false &&
                    m_loadingUiScene != null &&
                    !m_loadingUiScene.m_IsLoadingScreenActive &&
                    !m_loadingSpinnerExcludingRequests.Contains(typeof (TRequest)))
                {
                    m_uiRoot.ShowUIElement("Element_LoadingSpinner");
                }

                ControllerContainer.UiStack.BlockBackBehaviour = false;

                // A request is put back on the queue together with its callback. The callback is
                // invoked directly, with null, only when there is no request.
                if (request != null)
                {
                    DIContainer.SACWebClient.Enqueue(request, callback, 1, false);
                }
                else if (callback != null)
                {
                    callback(null);
                }
            });
        });
    }


    
    /// <summary>
    /// Uses the same retry limit as HandleSignatureError, but reloads the balancing data first. The
    /// request is enqueued again only after the LoadBalancing coroutine has finished.
    /// </summary>
    private void HandleBalancingVersionExpired<TRequest>(TRequest request, Action<object> callback) where TRequest : BaseRequestDTO
    {
        if (m_serverErrorCounter < m_maxRetryCount)
        {
            // only show spinner if Loading screen is not active
            if (m_loadingUiScene != null && !m_loadingUiScene.m_IsLoadingScreenActive)
            {
                m_uiRoot.ShowUIElement("Element_LoadingSpinner");
            }

            m_root.WaitForCoroutineFinished(m_root.ContentLoader.LoadBalancing(), () =>
            {
                DIContainer.SACWebClient.Enqueue(request, callback, 1, false);
            });
        }
        else
        {
            m_root.WaitForElementVisibleByAnimation("Element_LoadingSpinner", () =>
            {
                m_root.HideLoadingSpinner();
                ControllerContainer.LoadingSpinnerController.RemoveAllLoadingSpinnerReasons();
                DIContainer.PopupService.DisplayNotificationPopup("txt_server_error", null,
                    null, false, null, false, string.Empty, "Sorry, something went wrong! Please restart the app!", true, true, true);
            });
        }
    }

    /// <summary>
    /// Passes null for both callbacks, so closing this popup triggers no retry and no request queue
    /// check.
    /// </summary>
    private void HandleServerMaintenance()
    {
        m_root.WaitForElementVisibleByAnimation("Element_LoadingSpinner", () =>
        {
            m_root.HideLoadingSpinner();
            ControllerContainer.LoadingSpinnerController.RemoveAllLoadingSpinnerReasons();
            DIContainer.PopupService.DisplayNotificationPopup("txt_server_maintenance_ongoing", null, null, false, null, false, string.Empty, "There is a maintenance ongoing. Please come back later!", false, false, true);
        });
    }

    /// <summary>
    /// Shows the forced update popup with ResetRequestQueue as its callback, whereas the critical
    /// error popup uses CheckRequestQueue.
    /// </summary>
    private void HandleForcedUpdate()
    {
        m_root.WaitForElementVisibleByAnimation("Element_LoadingSpinner", () =>
        {
            m_root.HideLoadingSpinner();
            ControllerContainer.LoadingSpinnerController.RemoveAllLoadingSpinnerReasons();
            DIContainer.PopupService.DisplayForcedUpdatePopup(DIContainer.SACWebClient.ResetRequestQueue);
        });
    }

    /// <summary>
    /// Makes sure that the SSL error is handeled correctly for certificate expired/not trusted errors
    /// </summary>
    /// <param name="error">Unity www error string</param>
    /// <param name="onTryAgainCallback">Callbacks to return to after showing certificate error popup</param>
    public void HandlePossibleCertificateExpiredError(string error, Action onTryAgainCallback)
    {
        // A null error is treated as not a certificate error. The match is a case-sensitive
        // substring test, so only that exact phrase selects the certificate identifier and the
        // device-time fallback text.
        bool isCertError = error != null && error.Contains("The certificate for this server is invalid");

        string errorLocaIdentToDisplay = isCertError ? "popup_notification_desc_server_error_certificate_invalid" : "txt_server_error";
        string fallbackDesc =
                   isCertError
                   ? "The time of your device deviates more than a month from the server time! Please make sure your device has the current date and time!"
                   : "Cannot connect to server. Are you connected to the internet? Please try again later. ";

        //This returns to the webRequest callback setting isBusy to false
        m_root.WaitForUiRootTransition(() =>

            DIContainer.PopupService.DisplayNotificationPopup(errorLocaIdentToDisplay, () =>
            {
                // The popup callback runs onTryAgainCallback only when it is not null. This method
                // enqueues no request itself.
                if (onTryAgainCallback != null)
                {
                    onTryAgainCallback();
                }
            },
            null,
            false,
            null,
            false,
            "ui_notification_popup_try_again",
            fallbackDesc,
            true,
            false,
            true,
            "Try again")
        );
    }
   
}
