using System;
using VelroTia.Extensions;
using Xamarin.Forms;

namespace VelroTia
{
    /// <summary>
    /// Holds the picture of the image viewers and lets the user zoom it with two fingers.
    /// </summary>
    public class PinchToZoomContainer : ContentView
    {
        public PinchToZoomContainer()
        {
            var pinch = new PinchGestureRecognizer();
            pinch.PinchUpdated += OnPinchUpdated;
            GestureRecognizers.Add(pinch);
        }

        private void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            if (e.Status != GestureStatus.Running || Content == null)
            {
                return;
            }
            // Each update carries the change since the last one; the picture never gets smaller
            // than its own size. It is scaled from its top left corner and moved so that the
            // point under the fingers stays where it is, but never so far that its own place
            // in the container shows empty.
            var antes = Content.Scale;
            var despues = Math.Max(1, antes * e.Scale);
            var x = e.ScaleOrigin.X * Width - Content.X;
            var y = e.ScaleOrigin.Y * Height - Content.Y;
            Content.AnchorX = 0;
            Content.AnchorY = 0;
            Content.TranslationX = (x - (x - Content.TranslationX) * despues / antes).Clamp(Content.Width * (1 - despues), 0);
            Content.TranslationY = (y - (y - Content.TranslationY) * despues / antes).Clamp(Content.Height * (1 - despues), 0);
            Content.Scale = despues;
        }
    }
}
