/*
 * Plays one clip through the object's AudioSource at the saved volume as fully 3D sound, then
 * destroys its own GameObject when playback ends.
 */
using Assets.Scripts;
using UnityEngine;

public class OneShotSound : MonoBehaviour
{
    private AudioSource myAS;
    private bool played;
    public AudioClip myClip;

    private void Awake()
    {
        myAS = GetComponent<AudioSource>();
        myAS.volume = PersistentData.VolumeLevel;
        myAS.spatialBlend = 1;
        played = false;
    }

    private void Update()
    {
        // The played flag keeps the object alive until PlaySound starts a clip, since the source
        // is also not playing before then.
        if (!myAS.isPlaying && played)
        {
            Destroy(gameObject);
        }
    }

    public void PlaySound(AudioClip audioClip)
    {
        myAS.clip = audioClip;
        myAS.Play();
        played = true;
    }
}
