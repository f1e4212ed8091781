/*
 * Serializable set of Inspector references for one ship, covering its renderers, wing transforms,
 * animators, shield, ion trails and zone filter; it holds no logic of its own.
 */
using UnityEngine;
[System.Serializable]
public class ShipGameObjectInfo
{
    public SpriteRenderer renderer;
    public GameObject shipTip;

    public Transform LeftWing;
    public Transform RightWing;

    public GameObject ZoneFilter;

    [HideInInspector]
    public Animator ThrustAnimator;

    public Animator BoostAnimator;

    [Header("SameOrderAndSizeAsAssetLaberShipTypes")]
    public GameObject[] ionTrailPresets;

    public GameObject ThrusterIonTrail;

    public GameObject myShieldObject;
    public SpriteRenderer myShieldRenderer;
    public GameObject ThrustAnim;
}
