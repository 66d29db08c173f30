/*
 * Plays the system click sound through the activity's content view, which is looked up on first
 * use and then cached in root.
 */
using JalreRex.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(JalreRex.Droid.DependencyServices.SoundService))]
namespace JalreRex.Droid.DependencyServices
{
    public class SoundService : ISoundService
    {

        private Android.Views.View root;

        public void PlayButtonClick()
        {
            if (root == null)
                root = ((Android.App.Activity)Forms.Context).FindViewById(Android.Resource.Id.Content);

            root.PlaySoundEffect(Android.Views.SoundEffects.Click);
        }

    }
}
