/*
 * Converts Xamarin.Forms colours, whose channels are doubles from 0 to 1, into SkiaSharp SKColor
 * bytes. It does this either directly or as a weighted mix of two colours. Both methods multiply
 * each channel by 256, take the floor and clamp to 0..255.
 */
using SkiaSharp;
using System;
using Xamarin.Forms;

namespace Evdevio.Models
{   
    /// <summary>
    /// https://developer.xamarin.com/guides/xamarin-forms/application-fundamentals/skiasharp/working_with_colors/
    /// </summary>
    public static class SkiaTools
    {
        #region COLORE CUSTOM
        /// <summary>
        /// The weights are not normalised: each channel is from times weightA plus to times
        /// weightB. Example: red values of 0.5 and 1.0 with weights 0.5 and 0.5 give 0.75, which
        /// becomes 192. Weights that sum above 1 saturate at 255 through the clamp.
        /// </summary>
        public static SKColor CalculateWeightedColor(Xamarin.Forms.Color from, Xamarin.Forms.Color to, double weightA, double weightB)
        {
            var r = (from.R * weightA) + (to.R * weightB);
            var g = (from.G * weightA) + (to.G * weightB);
            var b = (from.B * weightA) + (to.B * weightB);
            var a = (from.A * weightA) + (to.A * weightB);
            var result = new SKColor(
                (byte)Math.Max(0, Math.Min(255, (int)Math.Floor(r * 256))),
                (byte)Math.Max(0, Math.Min(255, (int)Math.Floor(g * 256))),
                (byte)Math.Max(0, Math.Min(255, (int)Math.Floor(b * 256))),
                (byte)Math.Max(0, Math.Min(255, (int)Math.Floor(a * 256))));
            return result;
        }
        #endregion

        #region Conversione da colore Xamarin.Forms a SKColor
        /// <summary>
        /// Extension method. A full channel of 1.0 gives 256, which is clamped to 255, and 0.5
        /// gives 128.
        /// </summary>
        public static SKColor ToSkColor(this Xamarin.Forms.Color xcolor)
        {
            var result = new SKColor(
                (byte)Math.Max(0, Math.Min(255, (int)Math.Floor(xcolor.R * 256))),
                (byte)Math.Max(0, Math.Min(255, (int)Math.Floor(xcolor.G * 256))),
                (byte)Math.Max(0, Math.Min(255, (int)Math.Floor(xcolor.B * 256))),
                (byte)Math.Max(0, Math.Min(255, (int)Math.Floor(xcolor.A * 256))));
            return result;
        }
        #endregion
    }
}
