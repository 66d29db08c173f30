/*
 * Adds a text shadow to a label's native TextView, copying the radius, X and Y offsets and color
 * of the first ShadowEffect in the element's effect list into SetShadowLayer. It is registered as
 * LabelShadowEffect under the Torretor group, so it resolves as Torretor.LabelShadowEffect.
 */
using System;
using System.Linq;
using Android.Graphics;
using Android.Widget;
using JalreRex.Shared;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("Torretor")]
[assembly: ExportEffect(typeof(JalreRex.Droid.CustomRenderer.LabelShadowEffect), "LabelShadowEffect")]

namespace JalreRex.Droid.CustomRenderer
{
   public class LabelShadowEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            try
            {
                TextView View = (Control as Android.Widget.TextView);

                ShadowEffect Effect = (ShadowEffect)this.Element.Effects.FirstOrDefault(e => e is ShadowEffect);

                if (Effect != null)
                {
                    float Radius = Effect.Radius;
                    float DistanceX = Effect.DistanceX;
                    float DistanceY = Effect.DistanceY;
                    Android.Graphics.Color Color = Effect.Color.ToAndroid();

                    View.SetShadowLayer(Radius, DistanceX, DistanceY, Color);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as the control not being a TextView, is only written to the
                // console.
                System.Console.WriteLine("Cannot set property on attached control. Error: {0}", ex.Message);
            }
        }

        /// <summary>
        /// The shadow stays on the control after the effect is detached.
        /// </summary>
        protected override void OnDetached()
        {
        }
    }
}
