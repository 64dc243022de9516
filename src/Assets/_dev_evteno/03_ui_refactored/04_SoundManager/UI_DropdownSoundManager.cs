using UnityEngine;


    public static class UI_DropdownSoundManager 
    {
        // Static variables to store sound clips
        public static AudioClip DropdownClickSound { get; set; }
        public static AudioClip DropdownOptionClickSound { get; set; }

        // Static method to play dropdown click sound
        public static void PlayDropdownClickSound()
        {
            if (DropdownClickSound != null)
            {
                AudioSource.PlayClipAtPoint(DropdownClickSound, Camera.main.transform.position);
            }
        }

        // Static method to play dropdown option click sound
        public static void PlayDropdownOptionClickSound()
        {
            if (DropdownOptionClickSound != null)
            {
                AudioSource.PlayClipAtPoint(DropdownOptionClickSound, Camera.main.transform.position);
            }
        }
    }
