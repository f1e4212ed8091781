using Assets.Scripts;
using UnityEngine;

/// <summary>
/// On an explosion or spawn effect: plays its sound and animation, then removes the effect.
/// </summary>
public class DeathSound : MonoBehaviour
{
    public float animationSpeed = 1;

    public void PlaySound(AudioClip clip)
    {
        AudioSource source = GetComponent<AudioSource>();
        if (source != null && clip != null)
        {
            source.PlayOneShot(clip, PersistentData.VolumeLevel);
        }
        Destroy(gameObject, 5f);
    }

    public void PlayAnim(string animationName)
    {
        Animator animator = GetComponent<Animator>();
        if (animator != null && !string.IsNullOrEmpty(animationName))
        {
            animator.speed = animationSpeed;
            animator.Play(animationName, -1, 0);
        }
    }
}
