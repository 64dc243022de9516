/*
 * Serializable data record for one line of dialogue, so lists of lines can be edited in the
 * Inspector; the sound argument is optional.
 */
using UnityEngine;

[System.Serializable]
public class DialogueLine
{

    public string characterName;
    public string text;
    public Sprite portrait;


    public AudioClip emotionSound;

    public DialogueLine(string name, string dialogue, Sprite image, AudioClip sound = null)
    {
        characterName = name;
        text = dialogue;
        portrait = image;
        emotionSound = sound;
    }
}
