// Stand-in for Unity's Vector Graphics package (Unity.VectorGraphics): SVGImage holds its sprite and colour.
using UnityEngine;
using UnityEngine.UI;

namespace Unity.VectorGraphics
{
    public class SVGImage : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }
}
