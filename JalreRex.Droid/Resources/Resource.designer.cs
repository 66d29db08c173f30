namespace JalreRex.Droid
{
	public partial class Resource
	{
		public partial class Id
		{
			public const int Surface = 2131230720;
			public const int video_player_view = 2131230721;
		}

		public partial class Layout
		{
			public const int CameraLayout = 2131296256;
			public const int VideoLayout = 2131296257;
		}
	}
}
