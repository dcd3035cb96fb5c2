/*
 * Maps each palette kind to a fixed six-digit hex colour in GetPaletteHex and turns it into a
 * Color by parsing the three byte pairs; ToHex goes the other way, so both forms reach GetSvgRaw
 * in the same uppercase RRGGBB shape.
 */
using System;
using Color = Daldevel.Drawing.Color;

namespace Daldevel.RemoteDesktopManager.Managers
{
    // Colours of the icon palettes, as "RRGGBB" hex (the form SVG fills and GetSvgRaw take) or as a Color.
    public static class ImagePaletteManager
    {
        public static Color GetPaletteColorAsColor(this ImagePaletteType type)
        {
            string hex = GetPaletteHex(type);
            // Example: Contact's "16A085" gives red 0x16 = 22, green 0xA0 = 160, blue 0x85 = 133.
            return Color.FromArgb(Convert.ToInt32(hex.Substring(0, 2), 16), Convert.ToInt32(hex.Substring(2, 2), 16), Convert.ToInt32(hex.Substring(4, 2), 16));
        }

        public static string ToHex(Color color)
        {
            // Uppercase, two digits per channel and no '#': red 22, green 160, blue 133 gives
            // "16A085"; alpha is not written.
            return $"{color.R:X2}{color.G:X2}{color.B:X2}";
        }

        internal static string GetPaletteHex(ImagePaletteType type)
        {
            switch (type)
            {
                case ImagePaletteType.Contact: return "16A085";
                case ImagePaletteType.Credential: return "E67E22";
                case ImagePaletteType.DarkEnabled: return "A7A7A7";
                case ImagePaletteType.DataEntry: return "8E44AD";
                case ImagePaletteType.Document: return "27AE60";
                case ImagePaletteType.Group: return "F0B429";
                case ImagePaletteType.Old: return "95A5A6";
                case ImagePaletteType.OveriewWarning: return "F39C12";
                case ImagePaletteType.PasswordAgeOverMoreThanAYear: return "E74C3C";
                case ImagePaletteType.PasswordAgeOverSixMonths: return "F39C12";
                case ImagePaletteType.PasswordAgeRecent30Day: return "2ECC71";
                case ImagePaletteType.Requests: return "F1C40F";
                case ImagePaletteType.Role: return "9B59B6";
                case ImagePaletteType.SessionScriptTool: return "7F8C8D";
                case ImagePaletteType.SubConnection: return "1ABC9C";
                case ImagePaletteType.Synchronizer: return "2C3E50";
                case ImagePaletteType.VPN: return "34495E";
                // Default, Color, ImagePaletteHostMembers and Session have no case of their own
                // and get this value; OveriewWarning and PasswordAgeOverSixMonths share one value.
                default: return "1F85EB";
            }
        }
    }
}
