/*
 * Unity asset holding the rows of one localisation sheet, replacing a null row array with an empty
 * one when enabled.
 */
using System;
using UnityEngine;


[Serializable]
public class Localisation : ScriptableObject
{
	public LocalisationData[] dataArray;


	void OnEnable()
	{
		if (dataArray == null)
		{
			dataArray = new LocalisationData[0];
		}
	}

	[SerializeField]
	[HideInInspector]
	public string SheetName = string.Empty;

	[SerializeField]
	[HideInInspector]
	public string WorksheetName = string.Empty;
}
