using System;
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
            if (e.Status == GestureStatus.Running && Content != null)
            {
                // Each update carries the change since the last one; the picture never gets
                // smaller than its own size.
                Content.Scale = Math.Max(1, Content.Scale * e.Scale);
            }
        }
    }
}
