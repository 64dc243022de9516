/*
 * Drives the game session from UI buttons: it starts the game, saves grid, inventory and holon
 * data through the save manager, and loads them back in stages while an on-screen label shows
 * progress. It also toggles object labels, switches between build and selection mode, and leaves
 * the scene or the application. Awake looks up the AudioManager, the DataManager by tag and the
 * build button's menu and toggle, and the later methods use these references.
 * LoadGameDataFromCoroutine applies a SaveData in a fixed order: reset, inventory, holon, grid,
 * object titles, then holon calculation. isBuildMode records which mode the UI is in.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SoulGames.EasyGridBuilderPro;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class BaseGameManager : MonoBehaviour
{
    GameFlowManager gameFlow;
    private AudioManager audioManager;
    /// <summary>
    /// Starts as true, but Start calls ActivateLabels, which flips it, so labels begin hidden.
    /// </summary>
    private bool labelsActive = true;
    [SerializeField] private EasyGridBuilderPro easyGridBuilderPro;
    [SerializeField] private MultiGridUIManager multiGridUIManager;
    [SerializeField] private GameObject BuildButtonObject;
    [SerializeField] private GameObject menuPanel;
    [SerializeField] private GameObject removalTextInfo;
    [SerializeField] private TMPro.TMP_Text loadProgressText;
    UI_UitklappenMenu uitklappenMenu;
    BuildButton_ToggleBehaviour buildButtonToggleBehaviour;
    [SerializeField] HolonObject holonObject;
    [SerializeField] InventoryObject inventoryObject;
    string gridJson;
    [SerializeField] LocalSaveManager saveManager;
    DataManager dataManager;
    [SerializeField] private UpdateObjectData updateObjectData;
    [SerializeField] private HolonManager holonManager;
    private bool isBuildMode = false;
    [SerializeField] MoreMountains.Feedbacks.MMF_Player vignetteMM;



    private void Awake()
    {
        audioManager = FindObjectOfType<AudioManager>();
        if (audioManager == null)
        {
            Debug.LogError("[BaseGameManager] AudioManager not found in scene!");
        }

        gameFlow = GetComponent<GameFlowManager>();
        // Needs an object tagged "DataManager" in the scene.
        dataManager = GameObject.FindGameObjectWithTag("DataManager").GetComponent<DataManager>();
        uitklappenMenu = BuildButtonObject.GetComponent<UI_UitklappenMenu>();
        // The toggle behaviour sits on the build button's first child.
        buildButtonToggleBehaviour = BuildButtonObject.transform.GetChild(0).GetComponent<BuildButton_ToggleBehaviour>();
    }
    void Start()
    {

        // Plays the feedback player on this same GameObject.
        GetComponent<MoreMountains.Feedbacks.MMF_Player>().PlayFeedbacks();
        ActivateLabels();
    
        
    }
    public void StartGame()
    {
        if (audioManager != null)
        {
            audioManager.PlayConstructionAmbience();
        }


        gameFlow.AdvisorDialogue(1);
    }

    //button functions

    public void SaveGame()
    {
        // The grid is saved as a JSON string, and the inventory is taken from updateObjectData's
        // active inventory at the moment of saving.
        gridJson = easyGridBuilderPro.TriggerGridSave_esilience();
        inventoryObject = updateObjectData.activeInventory;

        var data = new SaveData
        {
            inventory = new InventorySaveData { container = inventoryObject.Container },
            holon = new HolonSaveData { container = holonObject.Container },
            gridJson = gridJson,
        };

        saveManager.SaveGame(data);
        menuPanel.SetActive(false);
    }
    public void LoadGameData()
    {
        // The flag is cleared before the delayed load and set to true again only at the end of
        // LoadGameDataFromCoroutine.
        dataManager.gameLoaded = false;
        dataManager.TriggerGameLoadDelay(2f);
    }
    public IEnumerator LoadGameDataFromCoroutine(SaveData loaded)
    {
        SetLoadProgress(0, "Voorbereiden...");

        // A null save stops the load before any reset, so the running game is left untouched.
        if (loaded == null)
        {
            Debug.LogError("Failed to load game data (null).");
            yield break;
        }

        if (inventoryObject == null)
        {
            inventoryObject = updateObjectData.activeInventory;
        }

        if (holonObject == null)
        {
            Debug.LogError("holonObject is null.");
            yield break;
        }
        SetLoadProgress(10, "Huidig spel resetten...");
        // The current game is reset before the containers are replaced. The yields that follow let
        // a frame pass, so the progress label can update between steps.
        updateObjectData.ResetCurrentGameBeforeLoad();

        yield return null;
        yield return null;
        //update inventory data
        //update active inventory data!

        SetLoadProgress(30, "Inventaris laden...");
        inventoryObject.Container.Clear();
        if (loaded.inventory?.container != null)
        {
            inventoryObject.Container.AddRange(loaded.inventory.container);
            // lastGivenID becomes the highest loaded ID, so loaded IDs 3, 7 and 5 give 7. The cast
            // to int? makes Max return null on an empty list, which becomes 0.
            updateObjectData.lastGivenID = inventoryObject.Container.Max(c => (int?)c.ID) ?? 0;
        }

        // The container was cleared above, so this loop covers only the loaded slots and none when
        // the save had no inventory.
        foreach(InventorySlot slot in (inventoryObject.Container))
        {
            updateObjectData.UpdateObjectActiveInventoryData_ONLY(slot.ID);
        }
        SetLoadProgress(50, "Holon laden...");
        //update holon data
        holonObject.Container.Clear();
        if (loaded.holon?.container != null)
        {
            holonObject.Container.AddRange(loaded.holon.container);
        }

        SetLoadProgress(70, "Kaart laden...");
        gridJson = loaded.gridJson;
        // The grid is restored after the inventory and holon data. Object titles are applied only
        // after it has loaded and two more frames have passed.
        easyGridBuilderPro.TriggerGridLoad(gridJson);
        yield return null;
        yield return null;

        SetLoadProgress(85, "Objecten bijwerken...");
        foreach (InventorySlot slot in inventoryObject.Container)
        {
            updateObjectData.UpdateObjectTitleAfterLoad(slot.givenObjectName, slot.ID);
        }    
        yield return null;

        // Holons are recalculated once all the data is in place.
        holonManager.CalculateHolons();

        SetLoadProgress(100, "Klaar!");
        yield return null;

        // Only reached when the whole coroutine completes; the early exits above leave gameLoaded
        // false.
        dataManager.gameLoaded = true;
        //fix a bug after loading
        ForceSelectMode();
        menuPanel.SetActive(false);
        if (removalTextInfo.activeSelf)
        {
            removalTextInfo.SetActive(false);
        }
        // A negative percent hides the label instead of showing it.
        SetLoadProgress(-1, ""); // -1 => verberg
    }

    private void SetLoadProgress(int percent, string label)
    {
        if (loadProgressText == null) return;

        if (percent < 0)
        {
            loadProgressText.gameObject.SetActive(false);
            return;
        }

        loadProgressText.gameObject.SetActive(true);
        // For example, ("Kaart laden...", 70) shows "Kaart laden... 70%".
        loadProgressText.text = $"{label} {percent}%";
    }
    public void ActivateLabels()
    {
        // Each call flips the state. Canvases whose label text is empty are skipped and keep their
        // current visibility.
        labelsActive = !labelsActive;
        foreach (GameObject objCanvas in GameObject.FindGameObjectsWithTag("ObjectCanvas"))
        {
            // The text lookup includes inactive children, so a hidden label is still found.
            if (objCanvas.transform.GetChild(0).gameObject.GetComponentInChildren<TextMeshProUGUI>(true).text != "")
            {
                objCanvas.transform.GetChild(0).gameObject.SetActive(labelsActive);
            }
           
            
        }
    }
    /// <summary>
    /// Reapplies the current state to every tagged canvas, without the empty-text check that
    /// ActivateLabels makes.
    /// </summary>
    public void CheckLabelStatusAndUpdate()
    {
        foreach (GameObject objCanvas in GameObject.FindGameObjectsWithTag("ObjectCanvas"))
        {
            objCanvas.transform.GetChild(0).gameObject.SetActive(labelsActive);
            
        }
    }
    /// <summary>
    /// Each branch calls ToggleBuildActive exactly once, which keeps the button's toggle in step
    /// with isBuildMode.
    /// </summary>
    public void SelectBuildMode()
    {
        if (isBuildMode)
        {
            multiGridUIManager.SelectionButton();
            uitklappenMenu.CloseObjectPanel();
            buildButtonToggleBehaviour.ToggleBuildActive();
            isBuildMode = false;

        }
        else if(!isBuildMode)
        {
            multiGridUIManager.BuildButton();
            uitklappenMenu.OpenObjectPanel();
            buildButtonToggleBehaviour.ToggleBuildActive();
            isBuildMode = true;

        }
        else
        {
            print("Select or Build mode error");
        }
    }
    /// <summary>
    /// Never enters build mode. When already in selection mode it still calls SelectionButton.
    /// </summary>
    public void ForceSelectMode()
    {
        if (isBuildMode)
        {
            multiGridUIManager.SelectionButton();
            uitklappenMenu.CloseObjectPanel();
            buildButtonToggleBehaviour.ToggleBuildActive();
            isBuildMode = false;

        }
        else
        {
            multiGridUIManager.SelectionButton();
        }
    }

    public void ForceSelectMode_Delayed()
    {
        StartCoroutine(DelayedSelectModeCoroutine());
    }

    /// <summary>
    /// After half a second it leaves build mode only if build mode is still active, and otherwise
    /// does nothing.
    /// </summary>
    private IEnumerator DelayedSelectModeCoroutine()
    {
        yield return new WaitForSeconds(0.5f);

        if (isBuildMode)
        {
            multiGridUIManager.SelectionButton();
            uitklappenMenu.CloseObjectPanel();
            buildButtonToggleBehaviour.ToggleBuildActive();
            isBuildMode = false;
        }
    }

    public void CloseObjectPanel()
    {
        uitklappenMenu.CloseObjectPanel();
    }

    public void BackToMain()
    {
        // Loads the scene named "Main", which must be included in the build's scene list.
        SceneManager.LoadScene("Main");
    }

    public void QuitApplication()
    {
        Application.Quit();
    }
}
