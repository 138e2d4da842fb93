/*
 * At start, merges every child mesh into one new mesh on this object and deactivates the original
 * parts.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class CombineMesh : MonoBehaviour
{
    void Start()
    {
        MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
        CombineInstance[] combine = new CombineInstance[filters.Length];

        for (int i = 0; i < filters.Length; i++)
        {
            combine[i].mesh = filters[i].sharedMesh;
            // Maps each part from its world placement into this object's local space, so the
            // merged mesh keeps every part where it was.
            combine[i].transform = transform.worldToLocalMatrix * filters[i].transform.localToWorldMatrix;
            filters[i].gameObject.SetActive(false);
        }
        transform.GetComponent<MeshFilter>().mesh = new Mesh();
        transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine);
        // The filters include this object's own MeshFilter, so the loop also deactivated this
        // object; this turns it back on.
        transform.gameObject.SetActive(true);
    }
}
