/*
 * Routing effect carrying a shadow radius, colour and x/y offsets, defaulting to 1, gray, 1 and 1.
 * The id passed to the base constructor selects the registered platform implementation.
 */
using Xamarin.Forms;


namespace JalreRex.Shared
{
	public class ShadowEffect:RoutingEffect{


		public ShadowEffect():base ("Torretor.LabelShadowEffect"){
			Radius = 1.0f;
			Color = Color.Gray;
			DistanceX = 1.0f;
			DistanceY = 1.0f;
		}

		public float Radius { get; set; }
		public Color Color { get; set; }
		public float DistanceX { get; set; }
		public float DistanceY { get; set; }

	}

  }
