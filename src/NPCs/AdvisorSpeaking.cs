/*
 * Shows queued advisor dialogue one line at a time, typing each line out and advancing on mouse
 * clicks. StartDialogue fills the queue and opens the UI, ShowNextDialogue dequeues a line and
 * starts the TypeText coroutine, and Update either completes the line being typed or advances. An
 * empty queue closes the UI and hands control back to GameFlowManager.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class AdvisorSpeaking : MonoBehaviour
{
    [SerializeField] GameFlowManager gameFlow;
    [Header("UI Elements")]
    public TextMeshProUGUI dialogueText;
    public TextMeshProUGUI characterNameText;
    public GameObject dialogueBox;
    public GameObject background;
    public UnityEngine.UI.Image characterPortrait;
    public GameObject advisorImage;

    [Header("Typing Settings")]
    public float typingSpeed = 0.01f;
    public AudioSource typingSound;
    public bool useRichText = true;

    public AudioSource emotionAudioSource;

    private Coroutine typingCoroutine;
    private Queue<DialogueLine> dialogueQueue = new Queue<DialogueLine>();
    private bool isTyping = false;
    private string fullText;
    /// <summary>
    /// Limits emotion sounds to one per StartDialogue call, taken from the first line that has one.
    /// </summary>
    private bool hasPlayedEmotionSound = false;

    void Start()
    {
        dialogueBox.SetActive(false);
    }

    public void StartDialogue(List<DialogueLine> dialogues)
    {
        background.SetActive(true);
        advisorImage.SetActive(true);
        // Clearing first drops any lines left from an interrupted dialogue.
        dialogueQueue.Clear();
        foreach (var line in dialogues)
        {
            dialogueQueue.Enqueue(line);
        }

        dialogueBox.SetActive(true);
        hasPlayedEmotionSound = false;
        ShowNextDialogue();
    }

    void ShowNextDialogue()
    {
        if (dialogueQueue.Count == 0)
        {
            dialogueBox.SetActive(false);
            advisorImage.SetActive(false);
            background.SetActive(false);
            // A pending mission window takes priority over the end game; endGameReached is cleared
            // before opening the closing window, so a later click on an empty queue does not open
            // it again.
            if (gameFlow.showMission)
            {
                gameFlow.ShowMissionWindow();
            }
            else if (gameFlow.endGameReached)
            {
                gameFlow.endGameReached = false;
                gameFlow.OpenClosingWindow();

            }
            return;
        }

        DialogueLine current = dialogueQueue.Dequeue();
        characterNameText.text = current.characterName;
        fullText = current.text;

        // Lines without a portrait keep the previous sprite.
        if (current.portrait != null)
            characterPortrait.sprite = current.portrait;

        if (current.emotionSound != null && !hasPlayedEmotionSound)
        {
            emotionAudioSource.PlayOneShot(current.emotionSound);
            hasPlayedEmotionSound = true;
        }

        // Stopping the old coroutine keeps two typers from writing the same text.
        if (typingCoroutine != null)
            StopCoroutine(typingCoroutine);

        typingCoroutine = StartCoroutine(TypeText());
    }

    IEnumerator TypeText()
    {
        isTyping = true;
        dialogueText.text = "";
        string displayedText = "";
        bool insideTag = false;
        string currentTag = "";

        for (int i = 0; i < fullText.Length; i++)
        {
            char currentChar = fullText[i];

            // Tags are gathered whole and added without a delay, so markup never shows half-typed;
            // e.g. "<b>Hi</b>" displays "<b>H" then "<b>Hi".
            if (currentChar == '<')
            {
                insideTag = true;
                currentTag += currentChar;
            }
            else if (insideTag)
            {
                currentTag += currentChar;
                if (currentChar == '>')
                {
                    insideTag = false;
                    displayedText += currentTag;
                    currentTag = "";
                }
            }
            else
            {
                displayedText += currentChar;
                dialogueText.text = displayedText;

                if (typingSound)
                {
                    typingSound.Play();
                }

                yield return new WaitForSeconds(typingSpeed);
            }
        }

        isTyping = false;
    }



    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // A click while typing shows the whole line at once; the next click advances.
            if (isTyping)
            {
                StopCoroutine(typingCoroutine);
                dialogueText.text = fullText;
                isTyping = false;
            }
            else
            {
                ShowNextDialogue();
            }
        }
    }
}
