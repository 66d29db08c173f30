/*
 * Provides an editing screen that lays drawing, text labels and stickers over a picture view, then
 * captures the whole screen as the result. The host constructs the page, sets IsBoomerangMode if
 * needed, then calls InitializeLayout with the content view; the commands are built in the
 * constructor so the buttons created there receive them. All layers live in one RelativeLayout
 * whose child order is the drawing order, so SetTopMost and UpdateLayoutOrder remove and re-add
 * views to move them to the front. The text, paint and sticker buttons act as a toggle group:
 * entering one tool disables the other two, and leaving it re-enables them. ExecuteNext hides the
 * controls, screenshots the screen, stores two compressed results on JalreRexApp and pushes
 * PrintPage.
 */
using System;
using JalreRex;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using JalreRex.Interfaces;
using JalreRex.Model;
using JalreRex.Shared;

namespace JalreRex.Views
{
	/// <summary>
	/// InitializeLayout must run before any command fires, because the commands dereference
	/// rl_mainlayout, the grids and the buttons it creates.
	/// </summary>
	public class EditPage : BaseContentPage
	{

		#region Property
		/// <summary>
		/// Written only through _keepTemplate, which HideToolbars sets on every call.
		/// </summary>
		private bool templateKept;
		/// <summary>
		/// Children of this layout are drawn in the order they were added, so the last child
		/// appears on top.
		/// </summary>
		RelativeLayout rl_mainlayout;
		Grid grid_drawingtools;
		Grid grid_button;
		Grid grid_sticker;
		Grid grid_textinput;
		Editor TextInput;

		public FAButtonUseLabel btn_text { get; private set; }
		public FAButtonUseLabel btn_paint { get; private set; }
		public FAButtonUseLabel btn_sticker { get; private set; }

		/// <summary>
		/// Holds the built-in stickers first, then those from JalreRexApp.StickerPath, in the order
		/// they are placed in grid_sticker.
		/// </summary>
		Image[] images;

		public PinchToZoomContainer sticker_container { get; private set; }
		Image SelectedSticker;

		public PinchToZoomContainer txt_container { get; private set; }

		public FAButtonUseLabel btn_rotate { get; private set; }

		Image ImageCaptured;
		ImageWithTouch drawing_board;
		Command DeleteCommand, PaintCommand, TextCommand, ClearCommand;
		public Command NextCommand;
		Command StickerCommand, StickerSelectedCommand;
		Command TappedCommand, Tapped2xCommand;
		Command MirrorCommand;
		StackLayout sl_square;
		object _selectedobj;
		public bool IsBoomerangMode { get; set; }
		View vw_content { get; set; }

		/// <summary>
		/// Assigning a PinchToZoomContainer shows the rotate button; any other value, including
		/// null, hides it. In boomerang mode the button is left untouched.
		/// </summary>
		public object SelectedObject
		{
			set
			{
				_selectedobj = value;
				if (btn_rotate != null && !IsBoomerangMode)
				{
					btn_rotate.IsVisible = _selectedobj is PinchToZoomContainer;
				}
			}
			get { return _selectedobj; }
		}

		public AppTimer timer { get; set; }

		public CanvasView canvasView { get; private set; }

		public FAButtonUseLabel btn_next { get; private set; }

		public Label lb_processing { get; private set; }

		private bool _keepTemplate {
			set {
				templateKept = value;
			}
		}

		/// <summary>
		/// Reference frame height and width for the square-mode overlay geometry in
		/// InitializeLayout; only their 3:2 ratio affects the result.
		/// </summary>
		int th = 1800, tw = 1200;
		#endregion
		/// <summary>
		/// SetupEventHandler runs here, before InitializeLayout, so that the FAButtonUseLabel
		/// instances built later are given non-null commands.
		/// </summary>
		public EditPage() : base(true)
		{
			NavigationPage.SetHasNavigationBar(this, false);
			SetupEventHandler();
			BackgroundColor = Color.Black;
			InitializeFrameAnimation();
		}

		private void SetupEventHandler()
		{
			// Removes the selection only when it is a direct child of rl_mainlayout; in every case
			// the selection is then cleared, which also hides the rotate button.
			DeleteCommand = new Command(() => {
				var v = SelectedObject;
				View x = (from p in rl_mainlayout.Children where p == v select p).FirstOrDefault();
				if (x != null)
				{
					rl_mainlayout.Children.Remove(x);
				}
				SelectedObject = null;
			});

			// The command parameter becomes the selection, so tapping a container makes it the
			// target of delete and shows the rotate button.
			TappedCommand = new Command((e) =>
			{
				SelectedObject = e;
			});

			// The parameter must be a Label, or the cast throws. The label's text is loaded into
			// the editor; pressing Done then builds a new label container rather than changing
			// this one.
			Tapped2xCommand = new Command((e) =>
			{
				TextInput.Text = ((Label)e).Text;
				grid_textinput.IsVisible = true;
				TextInput.Focus();
			});

			// Enters text mode only when paint and sticker are both enabled. The drawing board
			// receives Disable and is then reset to Empty, so a later assignment of the same
			// command is again a change of value. Otherwise it leaves text mode by hiding the
			// editor and re-enabling the two other tools.
			TextCommand = new Command(() => { 
				if (btn_paint.IsEnabled && btn_sticker.IsEnabled)
				{
					grid_textinput.IsVisible = true;
					TextInput.Text = "";
					TextInput.Focus();
					drawing_board.Command = DrawingCommand.Disable;
					drawing_board.Command = DrawingCommand.Empty;
					btn_paint.SetEnabled(false);
					btn_sticker.SetEnabled(false);
					return;
				}
				if (txt_container != null)
					txt_container.IsEnabled = false;
				grid_textinput.IsVisible = false;
				btn_paint.SetEnabled(true);
				btn_sticker.SetEnabled(true);
			});

			// Entering paint mode disables the other tools, and SetTopMost enables the board and
			// raises it. A second press disables drawing and re-enables text and sticker.
			PaintCommand = new Command(() => {
				if (btn_text.IsEnabled && btn_sticker.IsEnabled)
				{
					btn_text.SetEnabled(false);
					btn_sticker.SetEnabled(false);
					SetTopMost(drawing_board);
					return;
				}
				drawing_board.Command = DrawingCommand.Disable;
				drawing_board.Command = DrawingCommand.Empty;
				btn_text.SetEnabled(true);
				btn_sticker.SetEnabled(true);
			});

			// Picks the most recently added overlay: any PinchToZoomContainer, or an
			// ImageWithTouch other than the listed views. Because SetTopMost re-adds views, this
			// is the one raised most recently. If the drawing board itself is removed, its strokes
			// are cleared too. The next PaintCommand re-adds the board through SetTopMost. All
			// three tools end up enabled.
			ClearCommand = new Command(() => {
				View v = (from c in rl_mainlayout.Children where (c is PinchToZoomContainer || (c is ImageWithTouch && c != ImageCaptured && c != grid_sticker && c != grid_textinput && c != template_view)) select c).LastOrDefault();

				if (v != null)
				{
					rl_mainlayout.Children.Remove(v);
				}

				if (v is ImageWithTouch)
				{
					drawing_board.Command = DrawingCommand.Clear;
					drawing_board.Command = DrawingCommand.Empty;
				}
				btn_paint.SetEnabled(true);
				btn_sticker.SetEnabled(true);
				btn_text.SetEnabled(true);
			});

			NextCommand = new Command(() =>
			{
				ExecuteNext();
			});

			// Raises the picker and text input first. There are three cases: an open picker is
			// closed; with both other tools enabled the picker is opened; otherwise, when a
			// sticker was placed and the tools are still disabled, sticker mode ends and the last
			// sticker is locked.
			StickerCommand = new Command(() => {
				UpdateLayoutOrder();
				if (grid_sticker.IsVisible)
				{
					grid_sticker.IsVisible = false;
					btn_paint.SetEnabled(true);
					btn_text.SetEnabled(true);
					sticker_container.IsEnabled = false;
					return;
				}

				if (btn_paint.IsEnabled && btn_text.IsEnabled)
				{
					grid_sticker.IsVisible = true;
					btn_paint.SetEnabled(false);
					btn_text.SetEnabled(false);
					SetTopMost(grid_sticker);
					return;
				}
				btn_paint.SetEnabled(true);
				btn_text.SetEnabled(true);
				sticker_container.IsEnabled = false;
			});
			// The parameter is the tapped picker Image; only its Source is copied into a new
			// Image. A fresh container is made for each pick, so earlier stickers stay on screen,
			// but sticker_container then points only at the newest one.
			StickerSelectedCommand = new Command((e) => {

				SelectedSticker = new Image { Source = ((Image)e).Source};
				SelectedSticker.HeightRequest = 100;
				sticker_container = new PinchToZoomContainer(0, 0, 1);
				sticker_container.SetContent(SelectedSticker, 0.3);
				grid_sticker.IsVisible = false;
				SetTopMost(sticker_container);
				SelectedObject = sticker_container;
			});

			// Flips the content view about its vertical axis: 0 becomes 180, and any other value
			// is reset to 0.
			MirrorCommand = new Command((e) => {
				
				if (vw_content.RotationY == 0)
				{
					vw_content.RotationY = 180;
					return;
				}
				vw_content.RotationY = 0;
			});
		}

		private void ExecuteNext() {
			HideToolbars();
			// The capture runs from the timer callback after HideToolbars has already run, so the
			// screenshot excludes the toolbars.
			timer = new AppTimer(TimeSpan.FromMilliseconds(3), async () => {
				// The IsRunning check followed by Stop makes the body run at most once per
				// ExecuteNext, even if the timer ticks again.
				if (!timer.IsRunning)
				{
					return;
				}
				timer.Stop();
				var source = await DependencyService.Get<IScreenshotService>().CaptureScreen("", false);

				// ApplyTemplate yields a templated version of the capture. Both it and the raw
				// capture are compressed: ResultTempPath holds the templated result and
				// ResultNoTemplate the plain one.
				var tempPath = DependencyService.Get<IBitmapService>().ApplyTemplate(source);

				JalreRexApp.ResultTempPath = DependencyService.Get<IBitmapService>().compress(tempPath);
				JalreRexApp.ResultNoTemplate = DependencyService.Get<IBitmapService>().compress(source);

				await JalreRexApp.Navigation.PushAsync(new PrintPage(null));
				// Runs after the push, so the controls are visible again when the user navigates
				// back to this page.
				ShowToolbars();
			});
			timer.Start();
		}

		/// <summary>
		/// The square hint reappears only in square mode; canvasView exists only for animated
		/// Android projects.
		/// </summary>
		public void ShowToolbars() {
			grid_drawingtools.IsVisible = true;
			grid_button.IsVisible = true;
			template_view.IsVisible = true;
			sl_square.IsVisible = JalreRexApp.IsSquareMode;
			lb_processing.IsVisible = false;
			if (canvasView != null)
			{
				canvasView.IsVisible = true;
			}
		}

		/// <summary>
		/// With keepTemplate true, the template view and animation canvas stay visible for the
		/// capture; either way the processing label takes the place of the button row.
		/// </summary>
		public void HideToolbars(bool keepTemplate = false) {
			_keepTemplate = keepTemplate;
			sl_square.IsVisible = false;
			grid_drawingtools.IsVisible = false;
			grid_button.IsVisible = false;
			lb_processing.IsVisible = true;
			if (!keepTemplate) {
				template_view.IsVisible = false;
				if (canvasView != null)
				{
					canvasView.IsVisible = false;
				}
			}
		}

		/// <summary>
		/// Places v in the JalreRexApp.ImageSize rectangle and stacks, in order, the animation
		/// canvas or template view, the text input, the sticker picker and the square hint above
		/// it. Overlays are added later by SetTopMost. With loading true everything is built, but
		/// only a black grid is shown.
		/// </summary>
		public void InitializeLayout(View v, bool loading = false)
		{
			vw_content = v;

			// Starting position for new text: the screen centre, e.g. 540,960 on a 1080×1920
			// resolution.
			double initposX = JalreRexApp.ScreenResolution.Width / 2;
			double initposY = JalreRexApp.ScreenResolution.Height / 2;
			// A placeholder container, so StickerCommand can set IsEnabled before any sticker has
			// been picked.
			sticker_container = new PinchToZoomContainer(0, 0, 1) { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

			grid_textinput = new Grid { BackgroundColor = Color.Black, Opacity = 0.8, IsVisible = false, Margin = 10 };
			grid_textinput.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star) });
			grid_textinput.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

			TextInput = new Editor { BackgroundColor = Color.White, VerticalOptions = LayoutOptions.FillAndExpand };
			grid_textinput.Children.Add(TextInput, 0, 0);
			// Each Done press wraps a new H1 shadowed label in a new container at scale 1.5, so
			// every confirmation adds another text layer.
			grid_textinput.Children.Add(new FAButtonUseLabel(FAIcon.Done, new Command(() => {
				grid_textinput.IsVisible = false;
				Label l = new Label { Text = TextInput.Text, TextColor = Color.White, Style = (Style)Application.Current.Resources["H1"] };
				l.Effects.Add(new ShadowEffect());
				txt_container = new PinchToZoomContainer(initposX, initposY, 1.5);
				txt_container.Content = l;
				txt_container.Content.TranslationX = initposX;
				txt_container.Content.TranslationY = initposY;
				txt_container.Scale = 1.5;
				SetTopMost(txt_container);
				SelectedObject = txt_container;
			}), null, false), 1, 0);

			// Row 0 (9 parts) holds the canvas with the tool bar overlaid; row 1 (1 part) holds
			// the buttons or the processing label.
			Grid main_grid = new Grid { RowSpacing = 0, VerticalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions = {  new RowDefinition { Height = new GridLength(9, GridUnitType.Star) },
									new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
					}
			};
			rl_mainlayout = new RelativeLayout { BackgroundColor = Color.Black };

			// Constraint lambdas are evaluated at layout time, so the current ImageSize is read on
			// each layout pass.
			rl_mainlayout.Children.Add(vw_content,
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return JalreRexApp.ImageSize.X;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return JalreRexApp.ImageSize.Y;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return JalreRexApp.ImageSize.W;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return JalreRexApp.ImageSize.H;
											}));

			drawing_board = new ImageWithTouch()
			{
				BackgroundColor = Color.Transparent,
				Command = DrawingCommand.Disable
			};

			// Animated Android projects play the TemplatePath frames at AnimFrameMs in a
			// CanvasView; every other case uses template_view.
			if (JalreRexApp.OS.ToLower() == "android" && JalreRexApp.IsAnimated)
			{
				canvasView = new CanvasView();
				canvasView.AnimationFrameTimespanMs = JalreRexApp.CurrentProject.AnimFrameMs;
				canvasView.AnimationFrames = JalreRexApp.TemplatePath;
				canvasView.HeightRequest = JalreRexApp.ImageSize.H;
				canvasView.WidthRequest = JalreRexApp.ImageSize.W;
				rl_mainlayout.Children.Add(canvasView,
												Constraint.RelativeToParent((RelativeLayout parent) =>
												{
													return JalreRexApp.ImageSize.X;
												}),
												Constraint.RelativeToParent((RelativeLayout parent) =>
												{
													return JalreRexApp.ImageSize.Y;
												}),
												Constraint.RelativeToParent((RelativeLayout parent) =>
												{
													return JalreRexApp.ImageSize.W;
												}),
												Constraint.RelativeToParent((RelativeLayout parent) =>
												{
													return JalreRexApp.ImageSize.H;
												}));
				canvasView.Command = CanvasViewCommand.empty;
				canvasView.Command = CanvasViewCommand.startAnim;
			}
			else
			{
				try
				{
					// Any exception while adding the template view is caught, and the layout
					// continues without it.
					rl_mainlayout.Children.Add(template_view,
											  Constraint.RelativeToParent((RelativeLayout parent) =>
											  {
												  return JalreRexApp.ImageSize.X;
											  }),
											  Constraint.RelativeToParent((RelativeLayout parent) =>
											  {
												  return JalreRexApp.ImageSize.Y;
											  }),
											  Constraint.RelativeToParent((RelativeLayout parent) =>
											  {
												  return JalreRexApp.ImageSize.W;
											  }),
											  Constraint.RelativeToParent((RelativeLayout parent) =>
											  {
												  return JalreRexApp.ImageSize.H;
											  }));
				}
				catch (Exception ex)
				{ 
				}
			}

			// X is left null (0), Y is 25% of the layout height, the width is full and the height
			// comes from the content.
			rl_mainlayout.Children.Add(grid_textinput,
										null,
										Constraint.RelativeToParent((RelativeLayout p) =>
										{
											return p.Height * 0.25;
										}),
										Constraint.RelativeToParent((RelativeLayout p) =>
										{
											return p.Width;
										}),
										null);

			SetupGridSticker();
			// With a layout height of 1000, the picker starts at y 200 and is 600 tall, ending at
			// 800; its width follows the page, not the layout.
			rl_mainlayout.Children.Add(grid_sticker,
											null,
											Constraint.RelativeToParent((RelativeLayout p) =>
											{
												return (p.Height * (20.0) / 100.0);
											}),
											Constraint.RelativeToParent((RelativeLayout p) =>
											{
												return this.Width;
											}),
											Constraint.RelativeToParent((RelativeLayout p) =>
											{
												return (p.Height - p.Height * (40.0) / 100.0);
											}));
			grid_drawingtools = new Grid
			{
				Padding = new Thickness(0,15,0,0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				ColumnDefinitions = new ColumnDefinitionCollection {
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
				}
			};
			StackLayout sl_toolright = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.EndAndExpand, Orientation = StackOrientation.Horizontal };
			btn_text = new FAButtonUseLabel(FAIcon.Text, TextCommand, null, true) { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
			sl_toolright.Children.Add(btn_text);
			btn_paint = new FAButtonUseLabel(FAIcon.PaintBrush, PaintCommand, null, true) { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
			sl_toolright.Children.Add(btn_paint);
			btn_sticker = new FAButtonUseLabel(FAIcon.Smile, StickerCommand, null, true) { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
			sl_toolright.Children.Add(btn_sticker);

			// Coming from the crop page, the flag is reset, navigation is rebuilt on a new
			// HomePage and the camera is reopened; otherwise the page is simply popped.
			grid_drawingtools.Children.Add(new FAButtonUseLabel(FAIcon.Back, new Command(() =>
			{
				if (JalreRexApp.IsFromCropPage)
				{
					JalreRexApp.IsFromCropPage = false;
					App.Instance.ClearNavigationAndGoToPage(new HomePage());
					HomePage.Instance.OpenCameraPage();
				}
				else
				{
					JalreRexApp.Navigation.PopAsync();
				}
			}), null, true) { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center }, 0, 0);
			grid_drawingtools.Children.Add(sl_toolright, 1, 0);

			grid_button = new Grid
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				ColumnDefinitions = new ColumnDefinitionCollection {
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
				}
			};

			grid_button.Children.Add(new FAButtonUseLabel(FAIcon.Eraser, ClearCommand) { HorizontalOptions = LayoutOptions.Start }, 0, 0);

			// Created in every mode but added to the button grid only outside boomerang mode, so
			// IsBoomerangMode must be set before this call.
			btn_rotate = new FAButtonUseLabel(FAIcon.Exchange, MirrorCommand) { HorizontalOptions = LayoutOptions.Center, IsVisible = true};

			if (!IsBoomerangMode)
			{
				grid_button.Children.Add(btn_rotate, 1, 0);
			}
			grid_button.Children.Add(btn_next = new FAButtonUseLabel(FAIcon.Next, NextCommand) { HorizontalOptions = LayoutOptions.End }, 2, 0);

			sl_square = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Black,
				Opacity = 0.5,
				IsVisible = JalreRexApp.IsSquareMode
			};
			sl_square.Children.Add(new Label {
				VerticalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.End,
				HorizontalTextAlignment = TextAlignment.Center,
				Text = MESSAGE.BODY_OUT_OF_SQUARE_AREA,
				TextColor = Color.White,
				Margin = 20
			});
			double w = JalreRexApp.ScreenResolution.Width;
			double h = JalreRexApp.ScreenResolution.Height;

			// This is the width the 1200×1800 frame takes when fitted to screen height. For
			// w=1200, h=1500 it gives 1000 < 1200, so the hint is placed at x=100, 1000 wide and
			// 500 tall.
			double img_w_scr = tw * h / th;

			if (img_w_scr < w)
			{
				rl_mainlayout.Children.Add(sl_square,
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return (w - img_w_scr) / 2;
											}),
											null,
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return img_w_scr;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return h - img_w_scr;
											}));
			}
			else
			{
				// For w=1080, h=1920: img_w_scr is 1280 ≥ 1080, so img_h_scr=1620 and the hint
				// spans the top 1080×540, the part of the frame above a bottom w×w square.
				double img_h_scr = th * w / tw;
				rl_mainlayout.Children.Add(sl_square,
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return 0;
											}),
											null,
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return w;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return img_h_scr - w;
											}));
			}

			main_grid.Children.Add(rl_mainlayout, 0, 0);
			if (JalreRexApp.OS == "ios")
			{
				grid_drawingtools.Margin = new Thickness(0, 20, 0, 0);
			}
			// Added after rl_mainlayout in the same cell, so the tool bar draws above the picture.
			main_grid.Children.Add(grid_drawingtools, 0, 0);
			main_grid.Children.Add(grid_button, 0, 1);
			// Shares row 1 with grid_button; HideToolbars and ShowToolbars swap which of the two
			// is visible.
			lb_processing = new Label { TextColor = Color.White, Text = "Processing...", IsVisible = false, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
			main_grid.Children.Add(lb_processing, 0, 1);

			if (JalreRexApp.IsTest)
			{
				main_grid.Children.Add(new Label { Text = JalreRexApp.TestCounter.ToString(), TextColor = Color.Red, FontSize = 24 });
			}

			if (!loading)
			{
				SetView(main_grid);
			}
			else {
				SetView(new Grid { BackgroundColor = Color.Black });
			}
		}

		/// <summary>
		/// Moves an overlay to the front by removing it and adding it again last. Only the current
		/// drawing_board, sticker_container or txt_container match; any other view, such as
		/// grid_sticker, skips straight to UpdateLayoutOrder, which itself re-adds grid_sticker
		/// last. The drawing board and text container fill the ImageSize rectangle, and the sticker
		/// container is sized to the parent.
		/// </summary>
		private void SetTopMost(View v)
		{
			if (v is ImageWithTouch && v == drawing_board)
			{
				drawing_board.Command = DrawingCommand.Enable;
				drawing_board.Command = DrawingCommand.Empty;
				drawing_board.IsEnabled = true;
				rl_mainlayout.Children.Remove(drawing_board);
				rl_mainlayout.Children.Add(drawing_board,
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return JalreRexApp.ImageSize.X;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return JalreRexApp.ImageSize.Y;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return JalreRexApp.ImageSize.W;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return JalreRexApp.ImageSize.H;
											}));
			}
			else if (v is PinchToZoomContainer && v == sticker_container)
			{
				sticker_container.IsEnabled = true;
				rl_mainlayout.Children.Remove(sticker_container);
				rl_mainlayout.Children.Add(sticker_container,
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return parent.X;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return parent.Y;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return parent.Width;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return parent.Height;
											}));
			}
			else if (v is PinchToZoomContainer && v == txt_container)
			{
				txt_container.IsEnabled = true;
				rl_mainlayout.Children.Remove(txt_container);
				rl_mainlayout.Children.Add(txt_container,
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return JalreRexApp.ImageSize.X;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return JalreRexApp.ImageSize.Y;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return JalreRexApp.ImageSize.W;
											}),
											Constraint.RelativeToParent((RelativeLayout parent) =>
											{
												return JalreRexApp.ImageSize.H;
											}));
			}
			// Runs last so the picker and text input remain above the overlay just raised.
			UpdateLayoutOrder();
		}

		/// <summary>
		/// Re-adding grid_sticker and grid_textinput puts them last in the child list, above every
		/// overlay; their constraints repeat those from InitializeLayout and must be kept in step
		/// with them.
		/// </summary>
		private void UpdateLayoutOrder() {
			if (JalreRexApp.IsSquareMode)
			{
				// In square mode the hint is raised, keeping the area computed at setup.
				rl_mainlayout.RaiseChild(sl_square);
			}

			rl_mainlayout.Children.Remove(grid_sticker);
			rl_mainlayout.Children.Add(grid_sticker,
											null,
											Constraint.RelativeToParent((RelativeLayout p) =>
											{
												return (p.Height * (20.0) / 100.0);
											}),
											Constraint.RelativeToParent((RelativeLayout p) =>
											{
												return this.Width;
											}),
											Constraint.RelativeToParent((RelativeLayout p) =>
											{
												return (p.Height - p.Height * (40.0) / 100.0);
											}));
			rl_mainlayout.Children.Remove(grid_textinput);
			rl_mainlayout.Children.Add(grid_textinput,
										null,
										Constraint.RelativeToParent((RelativeLayout p) =>
										{
											return p.Height * 0.25;
										}),
										Constraint.RelativeToParent((RelativeLayout p) =>
										{
											return p.Width;
										}),
										null);
		}

		/// <summary>
		/// Six built-in names, sticker_001.png to sticker_006.png, are followed by the StickerPath
		/// files in a three-column grid. Each group's row count is rounded up separately: with 4
		/// extra files, rows = 2 + 2 = 4 and column (the total image count) = 10.
		/// </summary>
		void SetupGridSticker()
		{
			grid_sticker = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Margin = 20,
				BackgroundColor = Color.White,
				Opacity = 0.8,
				IsVisible = false
			};
			string[] ImageLabel = new string[6];

			for (int i = 0; i < ImageLabel.Count(); i++)
			{
				ImageLabel[i] = string.Format("sticker_{0:000}.png", i + 1);
			}

			int column = ImageLabel.Count();
			int col = 3;
			int row = (column / col) + ((column % col) > 0 ? 1 : 0);
			int st = JalreRexApp.StickerPath.Count();
			row = row + (st / col) + ((st % col) > 0 ? 1 : 0);

			column = column + st;
			for (int i = 0; i < col; i++)
			{
				grid_sticker.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			}

			for (int i = 0; i < row; i++)
			{
				grid_sticker.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			}
			images = new Image[column];
			int j = 0;
			foreach (string s in ImageLabel)
			{
				images[j] = new Image { Source = s, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HeightRequest = 100, Margin = 10 };
				// The image itself is the command parameter, so StickerSelectedCommand can copy
				// its Source.
				images[j].GestureRecognizers.Add(new TapGestureRecognizer { CommandParameter = images[j], Command = StickerSelectedCommand });
				j++;
			}
			foreach (string s2 in JalreRexApp.StickerPath)
			{
				images[j] = new Image { Source = ImageSource.FromFile(s2), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, HeightRequest = 100, Margin = 10 };
				images[j].GestureRecognizers.Add(new TapGestureRecognizer { CommandParameter = images[j], Command = StickerSelectedCommand });
				j++;
			}
			// Fills cells row by row at index r*col+c; with 10 images the last row holds one
			// image, and break stops at index 10.
			for (int r = 0; r < row; r++)
			{
				for (int c = 0; c < col; c++)
				{
					int cv = r * col + c;
					if (cv >= column)
					{
						break;
					}
					grid_sticker.Children.Add(images[cv], c, r);
				}
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		/// <summary>
		/// Stops the canvas animation when the page leaves; exceptions from the base call or the
		/// stop are caught, so leaving the page does not throw.
		/// </summary>
		protected override void OnDisappearing()
		{
			try
			{
				base.OnDisappearing();
				if (canvasView != null)
				{
					canvasView.Command = CanvasViewCommand.stopAnim;
				}
			}
			catch (Exception)
			{ 
				
			}
		}
	}
}
