/*
 * Animates a built-in plane mesh as a rolling wave surface. Awake creates the plane as a child,
 * rotates it -90° about x, gives it the chosen material and sorting layer, removes its collider,
 * and keeps its mesh and a copy of its vertices. Each Update rewrites the vertices' z from Perlin
 * noise scrolled by elapsed time, then writes them back into the mesh.
 */
using UnityEngine;

public class Waves : MonoBehaviour
{
    [Range(0.1f, 20)]
    public float heightScale = 6;
    [Range(0.1f, 20)]
    public float detailScale = 12;
    [Range(0.1f, 20)]
    public float speed = 1;
    public string sortingLayerName = "Default";
    public int sortingOrder = 0;
    public Material material;

    private GameObject plane;
    private Mesh mesh;
    private Vector3[] vertices;

    private float timeElapsed = 0.0f;

    void Awake()
    {
        this.plane = CreatePlane("Waves Plane");
        // MeshFilter.mesh returns this plane's own mesh instance, so edits do not alter the shared
        // primitive.
        this.mesh = this.plane.GetComponent<MeshFilter>().mesh;
        this.vertices = this.mesh.vertices;
    }

    void Update()
    {
        this.timeElapsed += Time.deltaTime;

        // The grid is 11 by 11 vertices, matching Unity's built-in plane; i walks them row by row.
        for (int i = 0, z = 0; z <= 10; z++)
        {
            for (int x = 0; x <= 10; x++)
            {
                // Each z is overwritten with noise times heightScale minus the row number: noise
                // 0.5, heightScale 6 and row 3 give 0. Only x and time feed the noise, so every
                // row shares one wave shape, shifted by its row.
                this.vertices[i].z = Mathf.PerlinNoise((this.vertices[i].x + this.timeElapsed * this.speed)/this.detailScale, 0) * this.heightScale - z;
                i += 1;
            }
        }

        this.mesh.vertices = this.vertices;

        // Bounds and normals are recomputed so culling and lighting follow the moved vertices.
        this.mesh.RecalculateBounds();
        this.mesh.RecalculateNormals();
    }

    private GameObject CreatePlane(string name)
    {
        GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
        plane.name = name;
        plane.transform.parent = transform;
        plane.transform.rotation = Quaternion.Euler(new Vector3(-90, 0, 0));
        plane.transform.localPosition = new Vector2(0, 0);

        MeshRenderer meshRenderer = plane.GetComponent<MeshRenderer>();
        meshRenderer.material = this.material;
        // Sorting layer and order let the mesh be layered among 2D sprites.
        meshRenderer.sortingLayerName = sortingLayerName;
        meshRenderer.sortingOrder = sortingOrder;

        Destroy(plane.GetComponent<MeshCollider>());

        return plane;
    }
}
