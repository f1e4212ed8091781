using Assets.Scripts;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// One instance per weapon slot, indexed by its weapon (1 single shot, 2 triblaster). A click selects
/// that weapon on the player's ship; the triblaster only while the ship carries it.
/// </summary>
public class WeaponUIManager : MonoBehaviour, IPointerClickHandler
{
    public static readonly WeaponUIManager[] instances = new WeaponUIManager[3];
    public ObjectControlCommand.WeaponSelectedEnum Weapon;

    void Awake()
    {
        instances[(int)Weapon] = this;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        int MyId = GameController.instance.PlayerShipID;
        if (!Ship.IsShipAlive(MyId))
        {
            return;
        }
        Ship myShip = (Ship)GameController.instance.AllSpaceGameObjects[MyId];
        if (Weapon == ObjectControlCommand.WeaponSelectedEnum.Triblaster && myShip.Buffs[GameParameters.ExtraBuffSlot] != Buff.BuffType.BuffTriBlaster)
        {
            LogHandler.Log("Weapon slot " + Weapon + " clicked without the weapon");
            return;
        }
        if (myShip.Weapon != Weapon)
        {
            myShip.Weapon = Weapon;
            myShip.myAS.PlayOneShot(SoundsLibrary.Instance.WeaponChangeSound, PersistentData.VolumeLevel);
            LogHandler.Log("Ship " + MyId + " weapon set to " + Weapon);
        }
    }
}
