/*
 * Keeps a textured background quad centred on the ship the camera follows and scrolls its texture
 * so the stars drift at a slower rate than the ship. Start decides once whether this object stays
 * active, by checking the star subsystem flag, a version match and the parallax flag, and caches
 * the material and a parallax divisor. Update then moves the quad to the followed ship each frame
 * and sets the texture offset from that position.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Assets.Scripts;

public class StarBackground : MonoBehaviour
{
    /// <summary>
    /// Compared with GameParameters.ParallaxStarVersion in Start; a mismatch deactivates this
    /// object.
    /// </summary>
    public int ParallaxStarVersion;

	private  MeshRenderer Background;
	private  Material BackgroundMaterial;
	private GameObject MyShip;
    public bool FarStar;
    private float ParallaxMod;

    void Awake()
    {
        LogHandler.Log("StarBackground " + gameObject.name + " Awake");
    }

    void Start()
    {
        if (!GameParameters.SubsystemStars || GameParameters.ParallaxStarVersion != ParallaxStarVersion)
        {
            LogHandler.Log($"StarBackground {gameObject.name} closing.\n We are version {ParallaxStarVersion} and need to be {GameParameters.ParallaxStarVersion} ");
            gameObject.SetActive(false);
            return;
        }

        LogHandler.Log($"StarBackground {gameObject.name} version {ParallaxStarVersion} started");
        Background = GetComponent<MeshRenderer>();
        Background.sortingLayerName = "Background";
        BackgroundMaterial = Background.material;
        // Repeat wrapping lets the offset grow without bound while the texture keeps tiling.
        BackgroundMaterial.mainTexture.wrapMode = TextureWrapMode.Repeat;
        // With parallax disabled only far-star backgrounds stay active; near ones are switched
        // off.
        if (!GameParameters.SubsystemParallax && !FarStar)
        {
            LogHandler.LogWarning("Parallax star disbaled per PlayFab");
            gameObject.SetActive(false);
            return;
        }

        if (FarStar)
        {
            ParallaxMod = GameParameters.ParallaxV2FarStarModifier;
        }
        else
        {
            ParallaxMod = GameParameters.ParallaxV2NearStarModifier;
        }
    }
    
    void Update()
    {
        if (GameController.instance.GameStarted && GameController.instance.CameraFollowID >= 0)
        {
			MyShip = GameController.instance?.AllSpaceGameObjects[GameController.instance.CameraFollowID]?.gameObject;
            if (MyShip != null)
            {
                 transform.position = MyShip.transform.position;

            // Guards the division below; a zero modifier is replaced with 1 and logged.
            if (ParallaxMod == 0.0f)
            {
                ParallaxMod = 1.0f;
                LogHandler.LogError("ParallaxMod in gameParameters was 0 using 1 instead");
            }


            // The offset is position divided by scale, then by the modifier. For example, position
            // (100, 50), scale 10 and modifier 2 give an offset of (5, 2.5), so a larger modifier
            // scrolls the stars more slowly.
            Vector2 NewOffset = new Vector2(transform.position.x / transform.localScale.x/ ParallaxMod,
                                           transform.position.y / transform.localScale.y/ ParallaxMod);

            BackgroundMaterial.mainTextureOffset = NewOffset;
            }

            
        }
    }
}
