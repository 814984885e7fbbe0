/*
 * Confirmation popup whose header and body come from SetPopupText. Accepting removes the next
 * stack entry and reports acceptance to the popup service, while declining only steps back through
 * the UI stack.
 */
using Chimera.UI;
using TMPro;
using UnityEngine;

public class ConfirmationPopupUIScene : BaseUIScene {
    [SerializeField] private TextMeshProUGUI m_headerText;
    [SerializeField] private TextMeshProUGUI m_contentText;

    protected override void Awake() {
        base.Awake();

        m_root.Registry.AddMonoBehaviour(this);
    }

    public void SetPopupText(string headerText, string contentText) {
        m_headerText.text = headerText;
        m_contentText.text = contentText;
    }

    public void OnAccept() {
        ControllerContainer.UiStack.RemoveNextObjectFromStack();
        DIContainer.PopupService.OnAccept(PopupType.Confirmation);
    }

    public void OnDecline() {
        ControllerContainer.UiStack.Back();
    }
}
