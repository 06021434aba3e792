/*
 * Attaches to the first ZalnoviaButton found on this object or its children and opens a yes/no
 * popup built from m_popup on click. The yes and no answers invoke the UnityEvents set in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIPopupButton : MonoBehaviour
{
    [SerializeField] private UIPopupSettings m_popup;

    [Header("Custom YES Action")]
    [SerializeField]
    private UnityEvent CustomYesAction = new UnityEvent();
    
    [Header("Custom NO Action")]
    [SerializeField]
    private UnityEvent CustomNoAction = new UnityEvent();

    private void Start()
    {
        var button = GetComponentInChildren<ZalnoviaButton>();

        if (button != null)
        {
            button.ActionType = ButtonActionType.Custom;

            button.onClick.AddListener(OnClickButton);
        }
        else
        {
            // Without a child ZalnoviaButton nothing opens the popup except a direct call to
            // ShowPopup.
            Debug.LogError("No button to attach popup to!", gameObject);
        }
    }

    private void OnClickButton()
    {
        ShowPopup();
    }

    public void ShowPopup()
    {
        UIYesNoPopup.Show(m_popup,
        () =>
        {
            CustomYesAction.Invoke();
        },
        () =>
        {
            CustomNoAction.Invoke();
        });
    }
}
