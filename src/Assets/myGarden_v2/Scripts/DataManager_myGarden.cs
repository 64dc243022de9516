/*
 * Holds the garden's shared game state as public fields that other components read and write:
 * inventories, budget, story progress, animal values, and tile and object data kept in separate
 * lists. It starts paused. Setting gameLoaded to true sets the startup time and then updates the
 * sky from the time manager's month and hour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DataManager_myGarden : MonoBehaviour
{
    bool _gameLoaded;
    public bool gamePaused;
    public InventoryObject gameInventory;

    public InventoryObject playerInventory;
    public ObjectStats objectStats;

    [SerializeField]
    TimeManagement timeManagement;
    [SerializeField]
    SunPosition sunPosition;


    public GameObject selectedInventoryObject;
    public float totalScore;

    public GameObject tileGrid;


    public int lastTileIdGiven;
    public List<int> allTileIds;
    public List<int> allSoilQualities;

    public List<Vector3> allGridPositions = new List<Vector3>();

    public int lastIdGiven;
    public Vector3 objectPosition;
    public List<Vector3> allObjectPositions;
    public List<float> allGameObjectYPositions;
    public List<float> allObjectRotation;
    public List<string> allObjectNames;

    public List<float> allGridHeights;
    public List<string> allGridNames;

    public List<float> allObjectAges;
    public List<int> allWaterActive;
    /// <summary>
    /// Unity does not serialize DateTime lists or dictionaries, so neither this list nor tiles
    /// below is filled from the Inspector; tiles stays null until code assigns it.
    /// </summary>
    public List<DateTime> allPlantTime = new List<DateTime>();
    public List<float> allCompostMoments;
    public List<int> allObjectIds;
    public List<int> allObjectRelatedTileIds;

    public float birdValue = 1f;
    public float birdGrowth = 1f;
    public float beeValue = 1f;
    public float beeGrowth = 1f;
    public float butterflyValue = 1f;
    public float butterflyGrowth = 1f;


    public bool gameLoaded { get { return _gameLoaded; } set { _gameLoaded = value;

            // Runs on every assignment of true, repeats included, while false only stores the
            // value; SetTimeAtStartup runs before the sky reads the time manager's month and hour.
            if (gameLoaded)
            {
                timeManagement.SetTimeAtStartup();
                sunPosition.UpdatingSkyAtStartup(timeManagement.currentMonth, timeManagement.currentHour); // make sun match the current position
            }

        } }
    public bool warningActive;
    public Dictionary<Vector3, string> tiles;

    public DateTime timeAtSave;

    int _budget;
    public int budget { get { return _budget;} set { _budget = value; } }
    public int storyStep;
    public int level;

    public int npBonus;


    public int[] animalCollection;
    public int budgetSpent;


    // Start is called before the first frame update
    void Start()
    {
        gamePaused = true;
    }
}
