using Assets.Scripts;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

// Issue 4: the match's rules through the game's own classes as GameController joins them.
public class MatchTests : SceneTest
{
    [Fact]
    public void InputMap_TurnsKeysIntoShipActions()
    {
        // InputHandler (internal) holds the map under the player's saved control scheme.
        System.Reflection.FieldInfo map = typeof(ControlCenter).Assembly.GetType("InputHandler").GetField("InputMap");
        InputMap.ShipActions ship = ((InputMap)map.GetValue(null)).Ship;
        void Keys(bool down, params Key[] keys)
        {
            foreach (Key k in keys)
            {
                Keyboard.current.SetKey(k, down);
            }
            EngineHost.Step(1f / 60f);
        }

        Keys(true, Key.W, Key.A, Key.Space, Key.LeftShift);
        Assert.Equal(1f, ship.Thrust.ReadValue<float>());
        Assert.Equal(-1f, ship.Rotate.ReadValue<float>());
        Assert.True(ship.Fire.ReadValue<float>() > 0);
        Assert.True(ship.Boost.ReadValue<float>() > 0);
        Keys(false, Key.W, Key.A, Key.Space, Key.LeftShift);
        Assert.Equal(0f, ship.Thrust.ReadValue<float>());
        Assert.Equal(0f, ship.Fire.ReadValue<float>());

        Keys(true, Key.DownArrow, Key.RightArrow);
        Assert.Equal(-1f, ship.Thrust.ReadValue<float>());
        Assert.Equal(1f, ship.Rotate.ReadValue<float>());
        Keys(false, Key.DownArrow, Key.RightArrow);

        Keys(true, Key.Digit2);
        Assert.True(ship.SelectWeapon.triggered);
        Assert.Equal(1f, ship.SelectWeapon.ReadValue<float>());
        Keys(false, Key.Digit2);
        Keys(true, Key.Digit3);
        Assert.Equal(new Vector2(-1, 0), ship.SelectBuffSlot.ReadValue<Vector2>());
        Keys(false, Key.Digit3);
        Keys(true, Key.Escape);
        Assert.True(ship.Pause.triggered);
    }

    [Fact]
    public void IsInsideRedZone_FollowsTheZonePlaceZonesHolds()
    {
        GameObject field = new GameObject("PlayField");
        field.AddComponent<SpriteRenderer>();
        PlaceZones zones = field.AddComponent<PlaceZones>();
        EngineHost.Step(1f / 60f);

        zones.CreateZoneClosureInfo();
        float edge = zones.redZone.transform.localScale.x;
        Assert.Equal(Mathf.Sqrt(GameParameters.MapSizeX * GameParameters.MapSizeX + GameParameters.MapSizeY * GameParameters.MapSizeY), edge, 3);
        Assert.False(SpaceObject.IsInsideRedZone(new Vector2(0, edge - 1)));
        Assert.True(SpaceObject.IsInsideRedZone(new Vector2(0, edge + 1)));
        Assert.True(SpaceObject.IsInsideRedZone(new Vector2(0, edge - 1), 2));

        zones.UpdateZones(new ObjectControlCommand.RedZoneInfoClass { RedZonePosition = new Vector2(100, 0), RedZoneScale = new Vector2(10, 10) });
        Assert.False(SpaceObject.IsInsideRedZone(new Vector2(105, 5)));
        Assert.True(SpaceObject.IsInsideRedZone(new Vector2(0, 0)));
    }
}
