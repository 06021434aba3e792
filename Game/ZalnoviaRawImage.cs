/*
 * Subclasses Unity's RawImage without adding anything, as the project's own component type.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZalnoviaRawImage : RawImage{}
