/*
 * Holds one question for QuizManager. The main constructor forces durationSeconds to at least 1
 * and clamps correctIndex into the range of the answers, so 7 with four answers becomes 3, and
 * null or empty answers give 0.
 */
using UnityEngine;

[System.Serializable]
public class QuizPayload
{
    public string question;

    public string[] answers;

    public int correctIndex;

    public int durationSeconds = 20;

    public AudioClip musicOverride;
    
    public string explanation;

    public QuizPayload(string question, string[] answers, int correctIndex,
                       int durationSeconds = 20, AudioClip musicOverride = null, string explanation = null)
    {
        this.question = question;
        this.answers = answers;
        this.durationSeconds = Mathf.Max(1, durationSeconds);
        this.musicOverride = musicOverride;
        this.explanation = explanation;
        int maxIndex = (answers != null && answers.Length > 0) ? answers.Length - 1 : 0;
        this.correctIndex = Mathf.Clamp(correctIndex, 0, maxIndex);
    }

    /// <summary>
    /// The sprite is not stored, and no music override is passed.
    /// </summary>
    public QuizPayload(string title, string[] options, int correctIndex, int timeLimitSeconds, Sprite imageSprite, string explain)
        : this(title, options, correctIndex, timeLimitSeconds, (AudioClip)null, explain)
    {
    }
}
