/*
 * Plays the element's VideoSource in a VideoView from the inflated VideoLayout, looping it and
 * hiding the system UI. Each new element removes the previously inflated view, inflates a fresh
 * one, sets its URI and starts playback on the UI thread. OnLayout then stretches the layout, the
 * VideoView and its surface to the renderer's bounds.
 */
using System;
using Android.Media;
using Android.Net;
using Android.Webkit;
using Android.Widget;
using JalreRex.Shared;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(JalreRex.Shared.VideoPlayerView), typeof(JalreRex.Droid.CustomRenderer.VideoPlayerViewRenderer))]

namespace JalreRex.Droid.CustomRenderer
{
    public class VideoPlayerViewRenderer : ViewRenderer<VideoPlayerView, DrawView>
    {
        VideoView videoView;
        Android.Views.View view;
        int width;
        int height;
        string Source;

        protected override void OnElementChanged(ElementChangedEventArgs<VideoPlayerView> e)
        {
            base.OnElementChanged(e);
            // Detaching starts nothing; a new element replaces the old view.
            if (e.NewElement == null)
                return;
            // Removing the earlier layout keeps a single inflated player in the renderer.
            if (this.view != null)
                RemoveView(this.view);
            var activity = this.Context as Android.App.Activity;

            this.view = activity.LayoutInflater.Inflate(Resource.Layout.VideoLayout, this, false);
            

            AddView(this.view);
           
            videoView = this.FindViewById<VideoView>(Resource.Id.video_player_view);
            // A null source fails in Uri.Parse.
            Source = e.NewElement.VideoSource;
            var uri = Android.Net.Uri.Parse(Source);
            videoView.SetVideoURI(uri);
            // Places the video surface above the window's own content.
            videoView.SetZOrderOnTop(true);
            videoView.SetZOrderMediaOverlay(true);
            activity.RunOnUiThread(() => videoView.Start());
            // Looping is set in OnPrepared, once the media player exists.
            videoView.SetOnPreparedListener(new PrepareHandler());
            MainActivity.Instance.HideSystemUI();
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
            width = r - l;
            height = b - t;

            view.Layout(0, 0, width, height);
            videoView.Layout(0, 0, width, height);
            // Fixes the surface buffer to the laid-out size so the video fills the bounds.
            videoView.Holder.SetFixedSize(width, height);
        }
    }

    class PrepareHandler : Java.Lang.Object, MediaPlayer.IOnPreparedListener
    {
        public void OnPrepared(MediaPlayer mp)
        {
            mp.Looping = true;
        }
    }
}
