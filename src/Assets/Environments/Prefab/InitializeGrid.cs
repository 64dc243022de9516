/*
 * Fills this object with a staggered grid of tile prefabs, destroying its existing children first;
 * Start builds a 25 by 7 grid with CreateGridAlternative. Both builders lay columns along x and
 * rows along z, and shift odd columns by three quarters of a tile depth so neighbouring columns
 * interlock. CreateGrid uses one prefab and local sizes. CreateGridAlternative loads a prefab for
 * every tile and keeps its size in the shared placedTile, tileWidth and tileDepth fields, which
 * LoadRandomPrefab also writes.
 */
using UnityEngine;

public class InitializeGrid : MonoBehaviour
{
    GameObject placedTile;
    /// <summary>
    /// Added to each mesh size so neighbouring tiles do not touch; LoadRandomPrefab and the
    /// odd-column branch both reset it to the same 0.02 before measuring.
    /// </summary>
    float tileGap = 0.02f;

    /// <summary>
    /// Last measured tile size plus gap, shared between LoadRandomPrefab and CreateGridAlternative
    /// and rewritten before every tile that CreateGridAlternative places.
    /// </summary>
    float tileWidth;
    float tileDepth;

    void Start()
    {
        CreateGridAlternative(25,7);
    }

    public void CreateGrid(int width, int length)
    {
        print($"creating grid with {width} by {length}");
        foreach (Transform child in transform)
        {
            // Destroy only takes effect at the end of the frame, so the old children still exist
            // while the new tiles are added.
            Destroy(child.gameObject);
        }

        placedTile = Resources.Load<GameObject>("Prefabs/HexDefault");


        // These locals hide the fields of the same name, so CreateGrid leaves the shared sizes
        // unchanged.
        float tileWidth = placedTile.GetComponent<MeshRenderer>().bounds.size.x + tileGap;
        float tileDepth = placedTile.GetComponent<MeshRenderer>().bounds.size.z + tileGap;


        for (int i = 0; i < width; i++)
        {

            // Even columns start at z 0, with rows 1.5 tile depths apart.
            if (i % 2 == 0)
            {
                for (int j = 0; j < length; j++)
                {
                    Vector3 pos = new Vector3(transform.localPosition.x + i * (tileWidth / 2), 0, transform.localPosition.z + j * (tileDepth * 1.5f));
                    GameObject tempTile = Instantiate(placedTile, pos, Quaternion.identity, transform);
                    tempTile.name = $"Default{i}-{j}";
                    
                }
            }
            else
            {
                for (int j = 0; j < length; j++)
                {
                    // The x term reduces to i times half a tile width, the same as for even
                    // columns, while z adds 0.75 of a depth; with width and depth 1.02, column 3
                    // row 2 lands at x 1.53, z 3.825.
                    Vector3 pos = new Vector3(transform.localPosition.x + i * tileWidth - i * tileWidth / 2, 0, transform.localPosition.z + j * tileDepth * 1.5f + tileDepth * .75f);
                    GameObject tempTile = Instantiate(placedTile, pos, Quaternion.identity, transform);
                    tempTile.name = $"Default{i}-{j}";
                }
            }
        }      
    }

    public void CreateGridAlternative(int width, int length)
    {
        print($"creating grid with {width} by {length}");
        foreach (Transform child in transform)
        {
            
            Destroy(child.gameObject);
        }

        


        for (int i = 0; i < width; i++)
        {

            if (i % 2 == 0)
            {
                for (int j = 0; j < length; j++)
                {
                    // Picks a new prefab and remeasures tileWidth and tileDepth before this tile's
                    // position is computed, so the spacing follows the chosen tile.
                    LoadRandomPrefab();

                    Vector3 pos = new Vector3(transform.localPosition.x + i * (tileWidth / 2), 0, transform.localPosition.z + j * (tileDepth * 1.5f));
                    GameObject tempTile = Instantiate(placedTile, pos, Quaternion.identity, transform);
                    tempTile.name = $"Default{i}-{j}";

                }
            }
            else
            {
                for (int j = 0; j < length; j++)
                {
                    // Odd columns use the Gras prefab, measured again for every tile.
                    placedTile = Resources.Load<GameObject>("Gras");


                    tileGap = 0.02f;
                    tileWidth = placedTile.GetComponent<MeshRenderer>().bounds.size.x + tileGap;
                    tileDepth = placedTile.GetComponent<MeshRenderer>().bounds.size.z + tileGap;

                    Vector3 pos = new Vector3(transform.localPosition.x + i * tileWidth - i * tileWidth / 2, 0, transform.localPosition.z + j * tileDepth * 1.5f + tileDepth * .75f);
                    GameObject tempTile = Instantiate(placedTile, pos, Quaternion.identity, transform);
                    tempTile.name = $"Default{i}-{j}";
                }
            }
        }
    }

    private void LoadRandomPrefab()
    {
        // Random.Range with ints excludes the upper bound, so rand is 0 to 5: Gras comes up with
        // odds of 3 in 6, Flowers 2 in 6 and Natuur 1 in 6.
        int rand = Random.Range(0, 6);
        switch (rand)
        {
            case 0: placedTile = Resources.Load<GameObject>("Gras"); break;
            case 1: placedTile = Resources.Load<GameObject>("Flowers"); break;
            case 2: placedTile = Resources.Load<GameObject>("Gras"); break;
            case 3: placedTile = Resources.Load<GameObject>("Natuur"); break;
            case 4: placedTile = Resources.Load<GameObject>("Flowers"); break;
            case 5: placedTile = Resources.Load<GameObject>("Gras"); break;
            case 6: placedTile = Resources.Load<GameObject>("Gras"); break;
            default: placedTile = null; break;
        }
        tileGap = 0.02f;
        // Width and depth come from the renderer bounds of the prefab just loaded.
        tileWidth = placedTile.GetComponent<MeshRenderer>().bounds.size.x + tileGap;
        tileDepth = placedTile.GetComponent<MeshRenderer>().bounds.size.z + tileGap;
    }
}
