using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts;

/// <summary>
/// Persistent holder of the game's audio clips, looked up by field name.
/// </summary>
public class SoundsLibrary : MonoBehaviour
{
    // These properties are for the editor
    public AudioClip FireWeaponSound;
    public AudioClip WeaponChangeSound;
    public AudioClip HitSound;
    public AudioClip ZoneHitSound;
    public AudioClip ShipThrustSound;
    public AudioClip ShipRespawnSound;
    public AudioClip CollideSound;
    public AudioClip ShipCollideAsteroid;
    public AudioClip DeathToRedZoneSound;
    public AudioClip VictorySound;
    public AudioClip ShipExplosionSound;
    public AudioClip AsteroidExplosionSound;
    public AudioClip ShieldDepletedSound;
    public AudioClip ShieldReplenishSound;
    public AudioClip EnergyDepletedSound;
    public AudioClip FreighterAlertSound;
    public AudioClip FreighterThrustSound;
    public AudioClip FreighterSpawnSound;
    public AudioClip FreighterDeathSound;
    public AudioClip BuffDropSound;
    public AudioClip BuffPickupSound;
    public AudioClip BuffFireFasterSound;
    public AudioClip BuffTriBlasterSound;
    public AudioClip BuffBounceSound;
    public AudioClip RespawnCountdownSound;
    public AudioClip RespawnCountdownConcludedSound;
    public AudioClip ShieldsImpactSound;
    public AudioClip ShieldsDownImpactSound;
    public AudioClip FreighterImpactSound;
    public AudioClip ButtonDownSound;
    public AudioClip ButtonUpSound;
    public AudioClip TimerCountdownSound;
    public AudioClip RaspberrySound;
    public AudioClip SoundTestSound;
    public AudioClip ExplosionComic;
    public AudioClip ExplosionPixel;
    public AudioClip ExplosionConfetti;
    public AudioClip ExplosionGassed;
    public AudioClip ExplosionLostInSpace;
    public AudioClip ExplosionSlots;

    // This is the 'dictionary' that enables fuzzier audio clip lookups from code as follows:
    // SoundsLibrary.Instance["audioFieldName"] will return the audio clip assigned to the field in the editor
    private Dictionary<string, AudioClip> AudioClipDictionary { get; set; } = new Dictionary<string, AudioClip>();
    /// <summary>
    /// Returns null for a null key, an unknown key, or a field left unassigned. Keys are the exact,
    /// case-sensitive field names.
    /// </summary>
    public AudioClip this[string key] => key != null && AudioClipDictionary.ContainsKey(key) ? AudioClipDictionary[key] : null;

    // Singleton
    private static SoundsLibrary s_Instance;
    public static SoundsLibrary Instance
    {
        get
        {
            // If we don't have an instance, see if one exists in the scene
            if (s_Instance == null)
            {
                // Takes whichever library the scene already has.
                s_Instance = FindObjectOfType(typeof(SoundsLibrary)) as SoundsLibrary;
            }

            // If we still don't have an instance, just create one ourselves
            if (s_Instance == null)
            {
                // A library made here has no clips assigned in the editor, so its Awake logs an
                // error for each clip except FreighterThrustSound.
                GameObject ourGameObject = new GameObject("SoundsLibrary");
                s_Instance = ourGameObject.AddComponent<SoundsLibrary>();
            }

            return s_Instance;
        }
    }

    private void Awake()
    {
        // Skips setup when another instance is already known, so a second copy neither persists
        // nor fills its dictionary.
        if (s_Instance != null && s_Instance != this)
        {
            LogHandler.Log("Ignoring request for another copy of SoundsLibrary to be started.");
            return;
        }

        // Keeps the clip library alive across scene loads.
        DontDestroyOnLoad(gameObject);

        // Use reflection to get the names of our SoundsLibrary properties and associate them with their values
        foreach (var field in typeof(SoundsLibrary).GetFields().Where(n => n.FieldType == typeof(AudioClip)))
        {
            // FreighterThrustSound may be left empty without an error being logged.
            if ((AudioClip)field.GetValue(this) == null && field.Name != "FreighterThrustSound")
            {
                LogHandler.LogError("SoundsLibrary missing audio clip assignement for " + field.Name);
            }
            // Null clips are still added, so lookups of them return null. Field names are unique,
            // so Add does not meet a duplicate key.
            AudioClipDictionary.Add(field.Name, (AudioClip)field.GetValue(this));
        }
    }

    private void OnDestroy()
    {
    }
}
