using UnityEngine;

public class CombineMeshFunction : MonoBehaviour
{
    /// <summary>
    /// Merges all child meshes, in this object's space, into this object's MeshFilter, one submesh each.
    /// Materials line up by index only if every MeshFilter has a MeshRenderer.
    /// </summary>
    void Start()
    {
        MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();

        Material[] mats = new Material[meshRenderers.Length];

        for (int i = 0; i < meshRenderers.Length; i++)
        {
            mats[i] = meshRenderers[i].material;
        }

        MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();

        CombineInstance[] combine = new CombineInstance[meshFilters.Length];

        for (int i = 0; i < meshFilters.Length; i++)
        {
            combine[i].mesh = meshFilters[i].mesh;
            combine[i].transform = transform.worldToLocalMatrix * meshFilters[i].transform.localToWorldMatrix;
            meshFilters[i].gameObject.SetActive(false);
        }

        transform.GetComponent<MeshFilter>().mesh = new Mesh();
        transform.GetComponent<MeshFilter>().mesh.CombineMeshes(combine, false);
        // This object is among the filters deactivated above, so it must be switched back on.
        transform.gameObject.SetActive(true);
        transform.GetComponent<MeshRenderer>().materials = mats;

    }
}
