namespace AssemblyCSharp.Assets.Scripts
{
    /// <summary>
    /// An effect to play: animation state name, scale, sound name in SoundsLibrary, speed.
    /// </summary>
    public class AnimationOptions
    {
        public string Animation;
        public float Scale;
        public string Sound;
        public float Speed;
    }
}
