/*
 * Subclasses Unity's RectMask2D without adding anything, as the project's own component type.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZalnoviaRectMask2D : RectMask2D{}
