/*
 * Spreads visibility updates for registered DistanceCullItem objects over time. Items are added to
 * and removed from a shared list through Register and Unregister, and the coroutine started in
 * Start walks that list round-robin, handling at most itemsPerTick items every interval seconds.
 * The position persists between ticks, so a long list is covered over several ticks.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DistanceCullManager : MonoBehaviour
{
    public static DistanceCullManager Instance;

    public Transform target;
    public float interval = 0.5f;
    public int itemsPerTick = 200;

    private readonly List<DistanceCullItem> _items = new List<DistanceCullItem>();
    /// <summary>
    /// Round-robin cursor into _items, kept across ticks; a removal can leave it past the end, and
    /// the wrap check in Tick resets it to 0.
    /// </summary>
    private int _index;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        if (!target)
            target = Camera.main.transform;

        StartCoroutine(Tick());
    }

    public void Register(DistanceCullItem item)
    {
        if (!_items.Contains(item))
            _items.Add(item);
    }

    public void Unregister(DistanceCullItem item)
    {
        _items.Remove(item);
    }

    private IEnumerator Tick()
    {
        // interval is read only once here, so changing it after Start does not change the tick
        // rate.
        var wait = new WaitForSeconds(interval);

        while (true)
        {
            if (target && _items.Count > 0)
            {
                int count = _items.Count;
                int steps = 0;

                while (steps < itemsPerTick)
                {
                    if (_index >= count)
                        _index = 0;

                    var item = _items[_index];
                    _index++;

                    if (item)
                    {
                        float dist = GetDistanceXZ(item.transform.position);
                        item.ApplyVisibility(Camera.main);
                    }

                    steps++;
                    // Stops after one full pass so a list shorter than itemsPerTick is not visited
                    // twice; with 500 items at 200 per tick, the ticks cover 0-199, then 200-399,
                    // then 400-499 plus 0-99.
                    if (steps >= count)
                        break;
                }
            }

            yield return wait;
        }
    }

    private float GetDistanceXZ(Vector3 pos)
    {
        Vector2 a = new Vector2(target.position.x, target.position.z);
        Vector2 b = new Vector2(pos.x, pos.z);
        return Vector2.Distance(a, b);
    }
}
