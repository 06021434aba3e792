/*
 * Assigns the livery's final material to this object's renderer once, at Start.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SetMaterialFromLivery : MonoBehaviour
{
    public CarLivery m_livery;

    private void Start()
    {
        MeshRenderer renderer = GetComponent<MeshRenderer>();
        renderer.sharedMaterial = m_livery.FinalMaterial;
    }
}
