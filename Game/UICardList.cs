using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UICardList : MonoBehaviour
{
	public UILootCard cardPrefab;

	public ComponentCard.CarpartType m_componentType;

	public ZalnoviaText m_amount;

	private List<UILootCard> lootCards = new List<UILootCard>();

	/// <summary>
	/// Card views are rebuilt only when the count of unique components changes; otherwise existing
	/// views are reused and refilled in Series order.
	/// </summary>
	public void Refresh()
	{
		CardManager cardManager = Game.CardManager;
		ComponentCard[] uniqueComponents = cardManager.GetUniqueComponents(m_componentType);
		int num = uniqueComponents.Length;
		int num2 = 0;
		uniqueComponents = (from card in uniqueComponents
			orderby card.Series
			select card).ToArray();
		if (lootCards.Count != uniqueComponents.Length)
		{
			foreach (UILootCard lootCard in lootCards)
			{
				Object.Destroy(lootCard.gameObject);
			}
			lootCards.Clear();
			for (int i = 0; i < uniqueComponents.Length; i++)
			{
				UILootCard uILootCard = Object.Instantiate(cardPrefab, Vector3.zero, Quaternion.identity, base.transform);
				uILootCard.gameObject.name = $"{base.gameObject.name} - Card {i}";
				uILootCard.transform.localPosition = Vector3.zero;
				lootCards.Add(uILootCard);
			}
		}
		for (int j = 0; j < uniqueComponents.Length; j++)
		{
			UILootCard uILootCard2 = lootCards[j];
			ComponentCard componentCard = uniqueComponents[j];
			int cardRecordAmount = cardManager.GetCardRecordAmount(componentCard.GUID);
			int cardRecordLevel = cardManager.GetCardRecordLevel(componentCard.GUID);
			// Shown data comes from the player's copy of the card, while equipped and owned checks
			// use the catalogue card's GUID.
			ComponentCard playerCard = cardManager.GetPlayerCard<ComponentCard>(componentCard.GUID);
			TeamLoadout playerLoadout = Game.SeriesList.GetPlayerLoadout();
			bool equipped = playerLoadout.IsEquipped(componentCard);
			uILootCard2.SetItem(playerCard, cardRecordAmount, cardRecordLevel, isStoreItem: false);
			uILootCard2.SetEquipped(equipped);
			uILootCard2.SetCardName(CardExtensions.FirstLastNames(componentCard));
			if (cardManager.DoesOwnCard(componentCard.GUID))
			{
				num2++;
			}
		}
		if (m_amount != null)
		{
			// Example: 3 owned of 8 unique parts shows "<b>3</b> / 8".
			m_amount.text = $"<b>{num2}</b> / {num}";
		}
	}
}
