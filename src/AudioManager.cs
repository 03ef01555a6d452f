using UnityEngine;

namespace Sound
{
    /// <summary>
    /// Plays the game's sound effects by clip name through the AudioSource beside it.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        [SerializeField] private AudioClip[] clips;

        public void Play(string name)
        {
            var clip = System.Array.Find(clips, c => c.name == name);
            if (clip != null)
            {
                GetComponent<AudioSource>().PlayOneShot(clip);
            }
        }
    }
}
