/*
 * Empty MonoBehaviour marked to run in edit mode, defining no behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Screenshot : MonoBehaviour
{
}
