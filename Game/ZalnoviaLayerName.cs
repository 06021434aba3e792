using System;
using UnityEngine;

/// <summary>
/// Holds the name of a layer and resolves it to a layer index.
/// Note that it's possible that this layer name could be invalid; at that point, we will default to using
/// layer 0.
/// </summary>
[Serializable]
public class ZalnoviaLayerName
{
	[SerializeField] string m_layerName = "UI";

	public int LayerIndex
	{
		get
		{
			// Resolved on every read, so there is no cached index.
			var layerIndex = LayerMask.NameToLayer(m_layerName);
			/* NameToLayer can return invalid indexes on a name that's not present in the list. */
			if (layerIndex < 0 || layerIndex > 31)
			{
				// Unknown names fall back to layer 0, the Default layer.
				layerIndex = 0;
			}
			return(layerIndex);
		}
	}
}
