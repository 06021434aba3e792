/*
 * Asks the home screen to refresh its offer display, and opens the store at its special offer
 * section when clicked.
 */
using UI.Screens;
using UnityEngine;

public class UIHomeOfferPanel : MonoBehaviour
{
    [SerializeField] private UIHomeScreen m_homeScreen = null;

    public void RefreshHomeOffer()
    {
        m_homeScreen.RefreshOfferDisplay();
    }

    public void Clicked()
    {
        UIStoreScreen.Show(EStoreSection.SpecialOffer);
    }
}
