/*
 * Marks a scene object whose children form one pool of items.
 */
using UnityEngine;

public class Pool : MonoBehaviour {}
