/*
 * Loads the frame textures for one named skin from Resources, orders them by the number after the
 * last underscore in each name, and builds per-frame sprites and materials from them. BuildFrames
 * must run before the hidden arrays are read, and it returns early once TotalFrameCount is
 * positive. Any failure while loading or ordering is logged, and the count goes back to 0, so
 * callers can treat a zero count as no frames.
 */
using UnityEngine;


namespace Assets.Scripts
{
    [System.Serializable]
    public class AnimatedShipTexture
    {
        public string Name;
        public int DesiredFPS;
        public Material SkinMaterial;
        [HideInInspector]
        public Material[] AllAnimatedMaterials;
        [HideInInspector]
        public Texture2D[] AllTextures;
        [HideInInspector]
        public Sprite[] AllIconSprites;
        [HideInInspector]
        public Sprite[] AllSprites;
        [HideInInspector]
        public int TotalFrameCount;

        public void BuildFrames()
        {
            // A count above 0 means frames were already built; a failed load runs again on the
            // next call.
            if (TotalFrameCount > 0)
                return;  //already done
            LogHandler.Log("BuildFrames for " + Name);
            //skins should be in folder Textures\<Name>, names ending with number 0..n
            string SkinFolder = "Textures\\" + Name;
            try
            {
                // A folder that is missing or empty yields zero textures. The count then stays 0
                // and every array is empty.
                Texture2D[] Textures = Resources.LoadAll<Texture2D>(SkinFolder);
                TotalFrameCount = Textures.Length;
                AllTextures = new Texture2D[TotalFrameCount];
                LogHandler.Log(string.Format("Loaded {0} textures at {1}", TotalFrameCount, SkinFolder));
                for (int i = 0; i < TotalFrameCount; i++)
                {
                    var tName = Textures[i].name;
                    var lastUnderscore = tName.LastIndexOf('_');
                    LogHandler.Assert((lastUnderscore >= 0), "Error parsing skins at " + SkinFolder + " file " + tName + " missing underscore");
                    string sNumber = tName.Substring(lastUnderscore + 1);
                    LogHandler.Assert(!string.IsNullOrEmpty(sNumber), "Error parsing skins at " + SkinFolder + " file " + tName + " bad sequence number");
                    // For a texture named "hull_12", the suffix "12" parses to frame 12. A
                    // non-numeric suffix makes int.Parse throw, and the catch below turns that
                    // into a failed load.
                    int frameNumber = int.Parse(sNumber); //0,1,2,3..
                    LogHandler.Assert(frameNumber >= 0 && frameNumber < TotalFrameCount, string.Format("Error parsing skins at {0} file {1} number too large! Reslice them origin 0 {2}", SkinFolder, tName, frameNumber));
                    // A number at or above the count throws on this store, and the catch handles
                    // it. A duplicate number overwrites the earlier texture.
                    AllTextures[frameNumber] = Textures[i];
                }
                // With a frame count of 4, suffixes 0,1,1,3 leave slot 2 empty; this pass fails
                // the load at the first gap, as a bad suffix does.
                for (int i = 0; i < TotalFrameCount; i++)
                    if (AllTextures[i] == null)
                        throw new System.IO.InvalidDataException(string.Format("Missing frame for {0} at {1}", SkinFolder, i));
            }
            catch (System.Exception e)
            {
                LogHandler.LogError(string.Format("Error parsing skins {0} is: {1}", SkinFolder, e));
                // Resetting the count keeps the early return from treating a half-built load as
                // done.
                TotalFrameCount = 0;
                return;
            }
            AllIconSprites = new Sprite[TotalFrameCount];
            AllSprites = new Sprite[TotalFrameCount];
            for (int i = 0; i < TotalFrameCount; i++)
            {
                var texToEdit = AllTextures[i];

                // The icon takes a fixed 256 by 256 region from the bottom-left corner, so each
                // texture is expected to be at least that size in both directions.
                var spriteIcon = Sprite.Create(texToEdit, new Rect(0, 0, 256, 256), new Vector2(0.5f, 0.5f));
                AllIconSprites[i] = spriteIcon;

                var sprite = Sprite.Create(texToEdit, new Rect(0, 0, texToEdit.width, texToEdit.height), new Vector2(0.5f, 0.5f));
                AllSprites[i] = sprite;
            }

            AllAnimatedMaterials = new Material[TotalFrameCount];
            for (int i = 0; i < TotalFrameCount; i++)
            {
                // Each frame gets its own copy of SkinMaterial, so setting a frame's texture
                // leaves the shared material and the other frames unchanged.
                var material = new Material(SkinMaterial);
                material.SetTexture("Skin", AllTextures[i]);
                AllAnimatedMaterials[i] = material;
            }
        }
    }
}
