using System.Runtime.Serialization;

namespace Assets.Scripts
{
    /// <summary>
    /// The information used to export and import midground asset prefab attributes after content gen
    /// </summary>
    public class MidgroundAssetInfo
    {
        [DataMember(Name = "Index")]
        public int Index { get; set; }

        [DataMember(Name = "XPos")]
        public float XPos { get; set; }

        [DataMember(Name = "YPos")]
        public float YPos { get; set; }

        [DataMember(Name = "Rotation")]
        public int Rotation { get; set;  }

        [DataMember(Name = "Scale")]
        public float Scale { get; set; }

        [DataMember(Name = "Layer")]
        public int Layer { get; set; }
    }
}
