/*
 * Shows a popup with the name, description and large icon of a currency, anchored next to the
 * currency display it was opened for. When the element starts being added, it subscribes to global
 * taps and the back action. It counts as opened only once adding has finished. While opened,
 * InitializeCurrencyInfo calls are ignored, and a tap or back action closes the popup,
 * unsubscribing both handlers and hiding Element_CurrencyPreview.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Chimera.UI;
using SAC.Shared.Enums;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


/// <summary>
///     Handles the CurrencyPreview of the selected currency.
/// </summary>
public class CurrencyPreviewUIElement : BaseUIElement
{
    public enum CurrencyPreviewPosition
    {
        Left,
        Middle,
        Right
    }


    [SerializeField]
    private RectTransform m_elementRectTransform;
    [SerializeField]
    private RectTransform m_contentRectTransform;
    [SerializeField]
    private float m_contentRectXPosition;
    [SerializeField]
    private TextMeshProUGUI m_currencyNameText;
    [SerializeField]
    private TextMeshProUGUI m_currencyDescText;
    [SerializeField]
    private Image m_currencyImage;

    private bool m_isOpened;

    /// <summary>
    /// Subtypes missing here still get their texts filled in but are never activated or positioned;
    /// Right is the only value that shifts the content.
    /// </summary>
    private readonly Dictionary<InventorySubType, CurrencyPreviewPosition> m_subTypeToPositionMapping = new Dictionary<InventorySubType, CurrencyPreviewPosition>
    {
        {InventorySubType.UsdCurrency, CurrencyPreviewPosition.Right },
        {InventorySubType.MineralCurrency, CurrencyPreviewPosition.Middle },
        {InventorySubType.NuclearCurrency, CurrencyPreviewPosition.Middle },
        {InventorySubType.LightOreCurrency, CurrencyPreviewPosition.Middle },
        {InventorySubType.CuriumBatteryCurrency, CurrencyPreviewPosition.Left },
        {InventorySubType.HeroicMineralCurrency, CurrencyPreviewPosition.Left },
        {InventorySubType.DarkOreCurrency, CurrencyPreviewPosition.Left },
        {InventorySubType.ForgeSlagCurrency, CurrencyPreviewPosition.Left },
        {InventorySubType.StarMetalCurrency, CurrencyPreviewPosition.Left }
    };



    protected override void Awake()
    {
        base.Awake();
        m_root.Registry.AddMonoBehaviour<CurrencyPreviewUIElement>(this);

        OnAddStarted.AddListener(() =>
        {
            // Remove-then-add keeps one subscription per handler even when the element is added
            // repeatedly.
            DIContainer.Input.OnTapBegin  -= OnTap;
            DIContainer.Input.OnTapBegin  += OnTap;

            ControllerContainer.UiStack.m_OnBack  -= CloseCurrencyPreview;
            ControllerContainer.UiStack.m_OnBack  += CloseCurrencyPreview;
        });

        OnAddFinished.AddListener(() =>
        {
            m_isOpened = true;
        });
    }

    public void InitializeCurrencyInfo(InventorySubType inventorySubType, RectTransform rectTransformOfCurrencyDisplay)
    {
        if(m_isOpened)
        {
            return;
        }

        if (DIContainer.InventoryHelper.GetInventoryTypeFromInventorySubType(inventorySubType) != InventoryType.Currency)
        {
            DebugLog.Error(GetType(), "The given inventory subtype is not from type currency.");
            return;
        }

        // Text keys use the lowercased enum name while the sprite key uses it unchanged;
        // UsdCurrency looks up txt_plural_usdcurrency and Icon_UsdCurrency_Large.
        var currencyString = inventorySubType.ToString().ToLower();
        m_currencyNameText.text = DIContainer.LocaService.Tr("txt_plural_" + currencyString);
        m_currencyDescText.text = DIContainer.LocaService.Tr("item_popup_desc_" + currencyString);

        Sprite currencyImage;
        if(m_root.SpriteAssignment.TryGetSprite("Icon_" + inventorySubType + "_Large", out currencyImage))
        {
            m_currencyImage.sprite = currencyImage;
            m_currencyImage.SetNativeSize();
        }        

        CurrencyPreviewPosition currencyPreviewPosition;
        // The element is shown only when an anchor was given and the subtype has a position; a
        // missing sprite keeps the previous image.
        if(rectTransformOfCurrencyDisplay != null
            && m_subTypeToPositionMapping.TryGetValue(inventorySubType, out currencyPreviewPosition))
        {
            gameObject.SetActive(true);

            StartCoroutine(UpdateElementPosition(currencyPreviewPosition, rectTransformOfCurrencyDisplay));
        }
    }


    private IEnumerator UpdateElementPosition(CurrencyPreviewPosition currencyPreviewPosition, RectTransform rectTransformToStickTo)
    {
        // The element first snaps to the anchor's world position. After the frame ends, it moves
        // left by half the anchor's width in local space, so an anchor 120 wide shifts it 60 left.
        m_elementRectTransform.position = new Vector3(rectTransformToStickTo.position.x, rectTransformToStickTo.position.y);

        yield return new WaitForEndOfFrame();

        m_elementRectTransform.localPosition = new Vector3(
            m_elementRectTransform.localPosition.x - (rectTransformToStickTo.rect.width / 2), m_elementRectTransform.localPosition.y);

        // The content is offset by m_contentRectXPosition only for Right; Left and Middle both
        // place it at 0.
        m_contentRectTransform.localPosition = new Vector3(currencyPreviewPosition == CurrencyPreviewPosition.Right ? m_contentRectXPosition : 0, 
            m_contentRectTransform.localPosition.y);
    }


    public void StopAllAnimations()
    {
        // Jumps straight to the Hidden state on the Visibility layer.
        m_Animator.Play("Visibility.Hidden");        
    }


    /// <summary>
    ///     Closes the currency preview from outside, e.g. when leaving the CharacterScene.
    /// </summary>
    public void CloseCurrencyPreview()
    {
        // A tap that arrives after adding starts but before it finishes lands here and is ignored,
        // and the handlers stay subscribed.
        if(!m_isOpened)
        {
            DebugLog.Log(GetType(), "Can't close currency preview, because it's not opened.");
            return;
        }

        DIContainer.Input.OnTapBegin  -= OnTap;
        ControllerContainer.UiStack.m_OnBack  -= CloseCurrencyPreview;
        m_isOpened = false;

        m_uiRoot.HideUIElement("Element_CurrencyPreview");
    }


    /// <summary>
    ///     Closes the currency preview when tapping anywhere.
    ///     Will be called whenever the InputService tap event is being fired.
    /// </summary>
    private void OnTap(Vector2 tapPosition)
    {
        DebugLog.Log(GetType(), "OnTap from InputService was called.");

        CloseCurrencyPreview();
    }
}
