/*
 * Spawns clickable thought bubbles above placed houses that voice resident reactions to game
 * progress. Setting isActive starts a coroutine that waits delayBeforeStart seconds, then runs
 * CheckIndicators every checkInterval seconds, skipping any check that falls while a cinematic
 * tour is running. CheckIndicators picks a message from the total number of completed missions. It
 * then gives each house entry in the active inventory a one-in-five chance of a bubble over the
 * matching placed object. Each bubble pops in with a tween, opens the shared feedback window with
 * its own title and text when clicked, and is destroyed after autoHideTime seconds, while
 * spawnedBubbles tracks the live ones.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NeighborhoodFeedback : MonoBehaviour
{
    [Header("Control")]
    private bool _isActive;
    /// <summary>
    /// Handle of the running check loop, kept so the isActive setter can stop it before starting
    /// another.
    /// </summary>
    private Coroutine checkRoutine;
    [SerializeField] private CinematicTourManager cineManager;

    [Header("Data")]
    [SerializeField] private InventoryObject activeInventory;
    [SerializeField] private DataManager dataManager;
    [SerializeField] private GameFlowManager gameFlowManager;
    private GameObject[] householdObjects;
    int activeSeason; // 0 = winter, 1 = lente, 2 = zomer, 3 = herfst

    [Header("Prefabs")]
    public GameObject thoughtBubblePrefab;
    public GameObject feedbackWindow;

    private GameObject currentBubble;
    private GameObject currentWindow;
    private float timer = 0f;
    private bool bubbleShown = false;
    private float bubbleTime = 0f;
    List<GameObject> spawnedBubbles = new List<GameObject>();

    [Header("Settings")]
    public float checkInterval = 30f;
    public float autoHideTime = 8f;
    public float delayBeforeStart = 5f;

    /// <summary>
    /// Setting this always stops any running check loop first. Assigning true while already active
    /// therefore restarts the loop and its delayBeforeStart wait rather than running two loops side
    /// by side, and assigning false leaves no loop running.
    /// </summary>
    public bool isActive
    {
        get => _isActive;

        set
        {
            _isActive = value;
            if (checkRoutine != null) StopCoroutine(checkRoutine);
            if (isActive)
            {
                checkRoutine = StartCoroutine(CheckIndicatorsRoutine());
            }
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        
    }

    IEnumerator CheckIndicatorsRoutine()
    {
        // Only the first check waits delayBeforeStart; later checks are spaced by checkInterval,
        // e.g. 5 and 30 seconds give checks at 5, 35 and 65 seconds after activation.
        yield return new WaitForSeconds(delayBeforeStart);

        while (true)
        {
            // The loop keeps ticking while inactive or during a cinematic tour and just skips the
            // check, so checking resumes on the next interval without restarting the coroutine.
            if (isActive && !cineManager.running)
            {
                CheckIndicators(); // kijkt naar scope instelling objecten, i.e. huishoudens
            }

            yield return new WaitForSeconds(checkInterval);
        }
    }

    void Update()
    {
        // Wobble the current thought bubble above this object
        if (!isActive || currentBubble == null) return;

        // The bubble hovers half a unit above this object and bobs by up to 0.1 units, one full
        // cycle about every 3.14 seconds since the sine runs at twice the game time.
        Vector3 targetPos = transform.position + new Vector3(0, 0.5f, 0);
        float wobble = Mathf.Sin(Time.time * 2f) * 0.1f;
        currentBubble.transform.position = targetPos + Vector3.up * wobble;
    }

    void CheckIndicators()
    {
        // Placed objects are looked up again on every check so houses built or removed since the
        // last check are seen.
        householdObjects = GameObject.FindGameObjectsWithTag("PlacedObject");

        // Each house-type inventory entry gets its own roll, so one check can spawn several
        // bubbles at once.
        for (int i = 0; i < activeInventory.Container.Count; i++)
        {
            if (activeInventory.Container[i].objectType == objectType.Tussenwoning ||
                activeInventory.Container[i].objectType == objectType.TweeOnderEenKap ||
                activeInventory.Container[i].objectType == objectType.Vrijstaand)
            {
                // The total of missionsCompleted picks the message; totals outside 2 to 7 fall to
                // the default case and show nothing.
                int missionsCompleted = gameFlowManager.missionsCompleted.Sum();

                switch (missionsCompleted)
                {
                    case 2:
                        // Random.Range with int bounds excludes the upper bound, giving 0 to 4, so
                        // a bubble appears one time in five; continue moves on to the next
                        // inventory entry rather than only leaving the switch.
                        if (Random.Range(0, 5) != 0) continue;
                        for (int j = 0; j < householdObjects.Length; j++)
                        {
                            // Only the first placed object whose ObjectStats ID matches the
                            // inventory entry gets the bubble; the inner break ends the search
                            // there.
                            if (activeInventory.Container[i].ID == householdObjects[j].GetComponent<ObjectStats>().ID)
                            {
                                ShowThoughtBubble("Textures/GUI/StarEyes", "Nieuw huis", $"Oh, wat fijn om in ons nieuwe huis te wonen!", householdObjects[j].transform.position);
                                break;
                            }
                        }
                        break;
                    case 3:
                        if (Random.Range(0, 5) != 0) continue;
                        for (int j = 0; j < householdObjects.Length; j++)
                        {
                            if (activeInventory.Container[i].ID == householdObjects[j].GetComponent<ObjectStats>().ID)
                            {
                                ShowThoughtBubble("Textures/GUI/Shocked", "Zorgen", $"Ik maak mij wel zorgen over die netcongestie.", householdObjects[j].transform.position);
                                break;
                            }
                        }
                        break;
                    case 4:
                        if (Random.Range(0, 5) != 0) continue;
                        for (int j = 0; j < householdObjects.Length; j++)
                        {
                            if (activeInventory.Container[i].ID == householdObjects[j].GetComponent<ObjectStats>().ID)
                            {
                                ShowThoughtBubble("Textures/GUI/Shocked", "Niet normaal", $"De energierekening is hier echt absurd, wat een drama!", householdObjects[j].transform.position);
                                break;
                            }
                        }
                        break;
                    case 5:
                        if (Random.Range(0, 5) != 0) continue;
                        for (int j = 0; j < householdObjects.Length; j++)
                        {
                            if (activeInventory.Container[i].ID == householdObjects[j].GetComponent<ObjectStats>().ID)
                            {
                                ShowThoughtBubble("Textures/GUI/StarEyes", "Opgelost!", $"Gelukkig, de rekening is weer betaalbaar. Dat terugleveren lost onze burgemeester vast wel op.", householdObjects[j].transform.position);
                                break;
                            }
                        }
                        break;
                    case 6:
                        if (Random.Range(0, 5) != 0) continue;
                        for (int j = 0; j < householdObjects.Length; j++)
                        {
                            if (activeInventory.Container[i].ID == householdObjects[j].GetComponent<ObjectStats>().ID)
                            {
                                ShowThoughtBubble("Textures/GUI/Shocked", "Chaos?", $"Als we geen energie hebben, wordt het hier chaos!", householdObjects[j].transform.position);
                                break;
                            }
                        }
                        break;
                    case 7:
                        if (Random.Range(0, 5) != 0) continue;
                        for (int j = 0; j < householdObjects.Length; j++)
                        {
                            if (activeInventory.Container[i].ID == householdObjects[j].GetComponent<ObjectStats>().ID)
                            {
                                ShowThoughtBubble("Textures/GUI/StarEyes", "Onze held!", $"We hebben onze eigen lokale autonome oplossing, onze burgemeester is een held!", householdObjects[j].transform.position);
                                break;
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }

    void ShowThoughtBubble(string iconPath, string title, string description, Vector3 pos)
    {
        // A new bubble is instantiated on every call; bubbles are not reused.
        GameObject bubble = Instantiate(thoughtBubblePrefab);
        // Together with the RectTransform shift below, the bubble ends up offset by (3, 9, -10)
        // from the house, e.g. a house at (10, 0, 5) gets its bubble at (13, 9, -5).
        bubble.transform.position = pos + new Vector3(0, 3f, 0);
        // The bubble starts at zero scale so the tween below can grow it into view.
        bubble.transform.localScale = Vector3.zero * 1.2f;
        bubble.GetComponent<RectTransform>().position += new Vector3(3f, 6, -10);

        Canvas canvas = bubble.GetComponent<Canvas>();
        // A world-space canvas needs a camera assigned to receive clicks, which the bubble's
        // button depends on.
        if (canvas != null && canvas.renderMode == RenderMode.WorldSpace)
        {
            canvas.worldCamera = Camera.main;
        }

        var icon = bubble.transform.Find("Icon");
        // The sprite is loaded by Resources path, so the image must sit under a Resources folder
        // at that path.
        icon.GetComponent<Image>().sprite = Resources.Load<Sprite>(iconPath);
        // Grows to scale 0.1 over half a second; the ease-out-back curve overshoots slightly
        // before settling.
        LeanTween.scale(bubble, new Vector3(0.1f, 0.1f, 0.1f), 0.5f).setEaseOutBack();

        // The lambda captures this bubble's title and description, so each bubble opens the window
        // with its own text.
        bubble.GetComponent<Button>().onClick.AddListener(() => OpenFeedbackWindow(title, description));

        spawnedBubbles.Add(bubble);

        // Every bubble is removed after autoHideTime seconds whether or not it was clicked.
        StartCoroutine(AutoHideBubble(bubble, autoHideTime));
    }

    IEnumerator AutoHideBubble(GameObject bubble, float delay)
    {
        yield return new WaitForSeconds(delay);
        // Unity's null check is also true for an object that was already destroyed, so such a
        // bubble is not destroyed again.
        if (bubble != null)
        {
            Destroy(bubble);
            spawnedBubbles.Remove(bubble);
        }
    }

    void OpenFeedbackWindow(string title, string description)
    {
        feedbackWindow.GetComponent<Ricimi.Popup>().Open();
        feedbackWindow.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = title;
        feedbackWindow.transform.Find("Description").GetComponent<TextMeshProUGUI>().text = description;

        // Old close listeners are removed first because the same window is reused for every
        // bubble; without this each open would add another Close handler.
        feedbackWindow.transform.Find("CloseButton").GetComponent<Button>().onClick.RemoveAllListeners();
        feedbackWindow.transform.Find("CloseButton").GetComponent<Button>().onClick.AddListener(() =>
        {
            feedbackWindow.GetComponent<Ricimi.Popup>().Close();
        });
    }

    void HideBubble()
    {
        if (currentBubble != null)
        {
            // Shrinks to zero over 0.3 seconds and only then destroys the bubble and clears the
            // tracking fields, so they stay set until the tween finishes.
            LeanTween.scale(currentBubble, Vector3.zero, 0.3f).setEaseInBack().setOnComplete(() =>
            {
                Destroy(currentBubble);
                currentBubble = null;
                bubbleShown = false;
            });
        }
    }
}
