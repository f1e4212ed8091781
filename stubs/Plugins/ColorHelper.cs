// Stand-in for OmniSARTechnologies.Helper.ColorHelper (asset-store helper): hex colour strings.
using System;
using System.Globalization;
using UnityEngine;

namespace OmniSARTechnologies.Helper
{
    public static class ColorHelper
    {
        // "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
        public static Color HexStrToColor(string hex)
        {
            hex = hex.TrimStart('#');
            if (hex.Length != 6 && hex.Length != 8)
            {
                throw new ArgumentException("not RRGGBB or RRGGBBAA: " + hex);
            }
            uint value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (hex.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }
            return new Color((value >> 24) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
        }
    }
}
