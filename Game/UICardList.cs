/*
 * Shows every unique component card of one part type as a row of UILootCard widgets under this
 * object, sorted by series, and writes an owned/total count. Refresh rebuilds the widgets only
 * when their number differs from the card count. Otherwise it reuses them in order and only
 * updates what they show.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UICardList : MonoBehaviour
{
	public UILootCard cardPrefab;

	public ComponentCard.CarpartType m_componentType;

	public ZalnoviaText m_amount;

	private List<UILootCard> lootCards = new List<UILootCard>();

	public void Refresh()
	{
		CardManager cardManager = Game.CardManager;
		ComponentCard[] uniqueComponents = cardManager.GetUniqueComponents(m_componentType);
		int uniqueCount = uniqueComponents.Length;
		int ownedCount = 0;
		uniqueComponents = (from card in uniqueComponents
			orderby card.Series
			select card).ToArray();
		// On a count mismatch, all old widgets are destroyed and fresh ones are created here, each
		// named with its index.
		if (lootCards.Count != uniqueComponents.Length)
		{
			foreach (UILootCard lootCard in lootCards)
			{
				Object.Destroy(lootCard.gameObject);
			}
			lootCards.Clear();
			for (int i = 0; i < uniqueComponents.Length; i++)
			{
				UILootCard newLootCard = Object.Instantiate(cardPrefab, Vector3.zero, Quaternion.identity, base.transform);
				newLootCard.gameObject.name = $"{base.gameObject.name} - Card {i}";
				newLootCard.transform.localPosition = Vector3.zero;
				lootCards.Add(newLootCard);
			}
		}
		for (int j = 0; j < uniqueComponents.Length; j++)
		{
			UILootCard lootCard = lootCards[j];
			ComponentCard componentCard = uniqueComponents[j];
			// Each widget gets the player's copy of the card with its recorded amount and level,
			// the equipped flag from the player loadout, and the card's name.
			int cardRecordAmount = cardManager.GetCardRecordAmount(componentCard.GUID);
			int cardRecordLevel = cardManager.GetCardRecordLevel(componentCard.GUID);
			ComponentCard playerCard = cardManager.GetPlayerCard<ComponentCard>(componentCard.GUID);
			TeamLoadout playerLoadout = Game.SeriesList.GetPlayerLoadout();
			bool equipped = playerLoadout.IsEquipped(componentCard);
			lootCard.SetItem(playerCard, cardRecordAmount, cardRecordLevel, isStoreItem: false);
			lootCard.SetEquipped(equipped);
			lootCard.SetCardName(CardExtensions.FirstLastNames(componentCard));
			if (cardManager.DoesOwnCard(componentCard.GUID))
			{
				ownedCount++;
			}
		}
		if (m_amount != null)
		{
			// For example, 5 owned out of 12 unique cards gives "<b>5</b> / 12".
			m_amount.text = $"<b>{ownedCount}</b> / {uniqueCount}";
		}
	}
}
