/*
 * Empty PropertyAttribute that can mark fields only and carries no data.
 */
using UnityEngine;
using System;
namespace RoboRyanTron.SearchableEnum
{										
	[AttributeUsage(AttributeTargets.Field)]
	public class SearchableEnumAttribute : PropertyAttribute { }
}
