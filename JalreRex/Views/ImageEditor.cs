/*
 * Shows a captured image file in the editor layout and lays it out in two passes. The constructor
 * records the path in the shared JalreRexApp.OriginalImage and builds an aspect-fit Image.
 * OnAppearing runs InitializeLayout with true, then starts a 100 ms timer whose tick runs it again
 * with false and stops the timer. RefreshLayout restarts that timer to trigger another deferred
 * pass.
 */
using JalreRex.Interfaces;
using JalreRex.Model;
using JalreRex.Shared;
using System;
using Xamarin.Forms;

namespace JalreRex.Views
{
    public class ImageEditor : EditPage
    {
        private AppTimer editortimer;

        private string ImageFile { get; set; }
        private Image ImageCaptured { get; set; }

        public ImageEditor(string filepath)
        {
            // Written to shared static state, so opening another editor replaces the path seen
            // elsewhere in the app.
            JalreRexApp.OriginalImage = filepath;

            ImageFile = filepath;

            editortimer = new AppTimer(TimeSpan.FromMilliseconds(100), TimerTick);
            ImageCaptured = new Image
            {
                Source = ImageSource.FromFile(ImageFile),
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
        }

        void TimerTick()
        {
            try
            {
                // Stopping after the layout call means each Start of the timer yields one deferred
                // pass rather than repeated ones.
                InitializeLayout(ImageCaptured, false);
                editortimer.Stop();
            }
            catch (Exception)
            { }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                InitializeLayout(ImageCaptured, true);
                // The timer starts after the immediate pass, so the false pass always follows the
                // true one.
                editortimer.Start();
            }
            catch (Exception)
            { }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        public void RefreshLayout()
        {
            editortimer.Start();
        }
    }
}
