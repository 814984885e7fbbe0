/*
 * One camp shortcut for a special offer. It shows the offer's icon and a countdown and hides
 * itself when the countdown's completion callback runs. On press it opens the offer popup and logs
 * an analytics event.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpecialOfferShortcut : MonoBehaviour
{
  [SerializeField]
  private Image m_shortcutImage;
  [SerializeField]
  private TextMeshProUGUI m_specialOfferTimerLeft;

  private SpecialOfferBundleData m_specialOfferBundleData;

  private Root m_root
  {
    get { return Root.Instance; }
  }

  public void UpdateImageAndTimer(SpecialOfferBundleData specialOfferBundleData)
  {
    // Kept so that OnShortcutPressed knows which offer to open.
    m_specialOfferBundleData = specialOfferBundleData;
    Sprite iconSprite = null;
    // If no sprite matches the icon name, the previous sprite and size stay.
    if (m_root.SpriteAssignment
              .TryGetSprite(specialOfferBundleData.m_SpecialOfferBalancingData.CampOfferIconName, out iconSprite))
    {
      m_shortcutImage.sprite = iconSprite;
      // Resizes the image to the sprite's own pixel size.
      m_shortcutImage.SetNativeSize();
    }

    // Coroutines cannot start on an inactive GameObject, so the timer starts only once this object
    // is enabled.
    m_root.WaitForGameObjectEnabled(
                                    gameObject,
                                    () =>
                                    {
                                      StartCoroutine(
                                                     ControllerContainer.SpecialOfferController.DisplayOfferTimer(
                                                         specialOfferBundleData,
                                                         m_specialOfferTimerLeft,
                                                         () =>
                                                         {
                                                           gameObject.SetActive(false);
                                                         }));
                                    });
  }

  public void OnShortcutPressed()
  {
    // Presses are ignored while a feature is loading, so neither the popup nor the event fires.
    if (m_root.SACUiLoader.IsFeatureLoading)
    {
      return;
    }

    ControllerContainer.SpecialOfferController.ShowSpecialOfferPopup(null, m_specialOfferBundleData);

    // The event name is the offer's NameId plus _shown, so NameId X gives X_shown. The payload is
    // flagged opened_manually true.
    DIContainer.GetAnalyticsSystem()
               .LogEventWithParameters(
                                       m_specialOfferBundleData.m_SpecialOfferBalancingData.NameId + "_shown",
                                       DIContainer.AnalyticsHelper.GetStandardPayloadWithParameters(new Dictionary<string, string>
                                                                                                    {
                                                                                                        { "opened_manually", "true" }
                                                                                                    }),
                                       false);
  }
}
