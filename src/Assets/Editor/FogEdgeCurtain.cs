using UnityEngine;

// Builds four vertical fog wall planes around a Griffin terrain,
// one at each edge, so the terrain looks like it fades into a wall of white
// fog in all four directions. The walls sit just outside the terrain boundary,
// are widened by inwardOverlap on both ends so they cover the terrain corners,
// and stretch from ground level up to curtainHeight. Attach this to an empty
// GameObject, assign the terrain + a fog material, and the walls are rebuilt
// on enable and whenever a value changes in the inspector.
[ExecuteAlways]
public class FogEdgeCurtain : MonoBehaviour
{
    [Header("Target")]
    public Pinwheel.Griffin.GStylizedTerrain targetTerrain;

    [Header("Curtain")]
    public Material fogMaterial;
    public float curtainHeight = 120f;
    public float groundOffset = 0.2f;
    public float outwardMargin = 5f;
    public float inwardOverlap = 2f;

    [Header("Tuning")]
    public bool faceCamera   = false;

    const string NORTH = "FogNorth", SOUTH = "FogSouth", EAST = "FogEast", WEST = "FogWest";

    void OnEnable() { Rebuild(); }
    void OnValidate() { Rebuild(); }

    void Update()
    {
        // This overrides the rotations set in Rebuild for every child, not only the four walls.
        if (faceCamera && Camera.main != null)
        {
            Vector3 cam = Camera.main.transform.position;
            for (int i = 0; i < transform.childCount; i++)
            {
                // Keep the wall vertical but always face the camera direction.
                transform.GetChild(i).LookAt(new Vector3(cam.x,
                    transform.GetChild(i).position.y, cam.z));
            }
        }
    }

    public void Rebuild()
    {
        // Without an assigned terrain, this falls back to the first one found in the scene.
        Pinwheel.Griffin.GStylizedTerrain t = targetTerrain != null
            ? targetTerrain : FindObjectOfType<Pinwheel.Griffin.GStylizedTerrain>();
        // With no terrain, any walls already built keep their old placement.
        if (t == null) return;

        Vector3 o = t.transform.position;
        Bounds b = t.Bounds;
        float minX = b.min.x, maxX = b.max.x, minZ = b.min.z, maxZ = b.max.z;

        Transform north = MakeCurtain(NORTH);
        Transform south = MakeCurtain(SOUTH);
        Transform east  = MakeCurtain(EAST);
        Transform west  = MakeCurtain(WEST);

        // The base follows the terrain's origin height, not the bounds minimum.
        float yBottom = o.y + groundOffset;
        float yTop    = yBottom + curtainHeight;

        // North / south walls run along X at the terrain's Z edges.
        PositionCurtain(north, new Vector3((minX + maxX) * 0.5f, (yBottom + yTop) * 0.5f,
            maxZ + outwardMargin), maxX - minX + inwardOverlap * 2f, yTop - yBottom, Vector3.back);
        PositionCurtain(south, new Vector3((minX + maxX) * 0.5f, (yBottom + yTop) * 0.5f,
            minZ - outwardMargin), maxX - minX + inwardOverlap * 2f, yTop - yBottom, Vector3.forward);

        // East / west walls run along Z at the terrain's X edges; same logic.
        PositionCurtain(east,  new Vector3(maxX + outwardMargin, (yBottom + yTop) * 0.5f,
            (minZ + maxZ) * 0.5f), maxZ - minZ + inwardOverlap * 2f, yTop - yBottom, Vector3.left);
        PositionCurtain(west,  new Vector3(minX - outwardMargin, (yBottom + yTop) * 0.5f,
            (minZ + maxZ) * 0.5f), maxZ - minZ + inwardOverlap * 2f, yTop - yBottom, Vector3.right);
    }

    Transform MakeCurtain(string name)
    {
        if (transform.Find(name) == null)
        {
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Quad);
            go.name = name;
            go.transform.SetParent(transform, false);
            var col = go.GetComponent<Collider>();
            // DestroyImmediate is needed because this also runs in edit mode. Removing the
            // collider keeps the walls from blocking physics or raycasts.
            if (col) DestroyImmediate(col);
            var mr = go.GetComponent<MeshRenderer>();
            if (mr == null) mr = go.AddComponent<MeshRenderer>();
            if (fogMaterial != null) mr.sharedMaterial = fogMaterial;
            if (mr.sharedMaterial != null)
                // Render in the transparent queue (3000), after the opaque terrain.
                mr.sharedMaterial.renderQueue = 3000;
            var mf = go.GetComponent<MeshFilter>();
            if (mf == null) mf = go.AddComponent<MeshFilter>();
        }
        else if (fogMaterial != null)
        {
            // An existing wall takes a changed fog material too, in the same queue.
            transform.Find(name).GetComponent<MeshRenderer>().sharedMaterial = fogMaterial;
            // This changes the shared material asset itself, so every renderer using it moves to
            // queue 3000 as well.
            fogMaterial.renderQueue = 3000;
        }
        // Always returns the existing child, so repeated rebuilds reuse the four walls by name
        // instead of creating duplicates.
        return transform.Find(name);
    }

    // Center of the wall slab; width along the second axis, height along world Y.
    static void PositionCurtain(Transform t, Vector3 center, float width, float height,
        Vector3 normal, bool rotate90 = false)
    {
        t.position = center;
        // A Unity quad is 1x1, so this scale gives the wall size directly when the parent is
        // unscaled. For example, X bounds 0..1000 with inwardOverlap 2 give a width of 1004.
        t.localScale = new Vector3(width, height, 1f);
        // Stand the quad vertically with its forward axis along `normal`,
        // using explicit rotations for the four cardinal directions.
        if (normal == Vector3.back)
            t.rotation = Quaternion.Euler(0f, 180f, 0f);
        else if (normal == Vector3.forward)
            t.rotation = Quaternion.identity;
        else if (normal == Vector3.left)
            t.rotation = Quaternion.Euler(0f, -90f, 0f);
        else if (normal == Vector3.right)
            t.rotation = Quaternion.Euler(0f, 90f, 0f);
        else
            t.forward = normal; // arbitrary axis

        if (rotate90)
            // Roll the quad 90 degrees around its own forward axis.
            t.Rotate(0f, 0f, 90f, Space.Self);
    }
}
