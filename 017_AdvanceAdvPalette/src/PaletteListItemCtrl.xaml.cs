/*
 * A palette list item shows an image, a description and an optional favorites icon, and passes
 * clicks, hovers and drags on to its PaletteWindow. Hovering raises the item, starts a tooltip
 * timer and, for non-state items with several images, cross-fades two stacked rectangles through
 * the images. Each fade-out completion loads the next image, and after the last one a timer pauses
 * the loop before it restarts. Left clicks cycle state-button images and send the item's command
 * to the window. In editing mode the mouse handlers drag the item through a render transform and
 * report each move, while a shake marks it as editable. System.Timers callbacks run off the UI
 * thread, so they reach the controls through the Dispatcher.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace Advance.AdvPalette
{
	public partial class PaletteListItemCtrl : UserControl, IDisposable
	{
		/// <summary>
		/// Length in milliseconds of each fade step in the hover cross-fade.
		/// </summary>
		const int m_nAnimationTime = 800;
		/// <summary>
		/// Pause in milliseconds after a full pass through the images before the loop starts again.
		/// </summary>
		const int m_nAnimationFinishedDelay = 2500;

		public enum ItemType
		{
			Remove = 1,
			Add = 2,
			InFavorites = 3
		}

		/// <summary>
		/// Grid_MouseEnter replaces both fade animations, and animFadeOut_Completed sets them to
		/// null once the hover animation has stopped.
		/// </summary>
		private DoubleAnimation m_animFadeOut = new DoubleAnimation(0.0, new Duration(new TimeSpan(0, 0, 0, 0, m_nAnimationTime)));
		private DoubleAnimation m_animFadeIn = new DoubleAnimation(1.0, new Duration(new TimeSpan(0, 0, 0, 0, m_nAnimationTime)));
		// The text fades out with an instance of its own, so m_animFadeOut's Completed fires once
		// per step.
		private DoubleAnimation m_animTextFadeOut = new DoubleAnimation(0.0, new Duration(new TimeSpan(0, 0, 0, 0, m_nAnimationTime)));
		/// <summary>
		/// Shake used in editing mode: it moves MainGrid from -1 to 1 pixel on X over 0.1 s,
		/// reverses and repeats forever.
		/// </summary>
		private DoubleAnimation m_animShake;

		private PaletteItem m_PaletteItem;
		private PaletteWindow m_PaletteWindow;
		/// <summary>
		/// One image per entry in PaletteItem.Images, in the same order, read back as BitmapImage.
		/// </summary>
		private ArrayList m_arrBitmaps = new ArrayList();
		/// <summary>
		/// For state buttons this is the current state's image. During the hover loop it is the
		/// index of the next image to load.
		/// </summary>
		private int m_nBitmapIndex;

		/// <summary>
		/// True when rcImage is the rectangle fading out, so the next completion refills and fades
		/// in rcImage.
		/// </summary>
		private bool m_bRect1FadeOut;
		/// <summary>
		/// True only while the hover loop runs. Mouse leave and left-button down clear it, so the
		/// next completion restores the static image instead of continuing.
		/// </summary>
		private bool m_bAnimated;

		/// <summary>
		/// Tooltip timer: its first elapse opens the tooltip, the next one closes it.
		/// </summary>
		private Timer m_Timer;
		/// <summary>
		/// Set when the loop reaches the end of the images. It blocks animFadeOut_Completed until
		/// m_TimerAnimationFinished elapses.
		/// </summary>
		private bool m_bAnimationPaused;
		private Timer m_TimerAnimationFinished;
		private Timer m_TimerRightMouseDown;

		private ToolTip m_Tooltip;
		private ToolTip m_FavoritesTooltip;

		public PaletteListItemCtrl(PaletteItem pi, PaletteWindow paletteWindow)
		{
			InitializeComponent();

			// Any exception ends setup at that point, and the constructor still returns.
			try
			{
				m_PaletteItem = pi;
				m_PaletteWindow = paletteWindow;
				SetSize();
				UpdateAccordingToDefaultSettings();

				// The saved state is used only while it indexes an existing image. Otherwise the
				// index stays 0.
				if (pi.IsStateButton && pi.CurrentState < pi.Images.Count)
				{
					//Set image according to current state
					m_nBitmapIndex = pi.CurrentState;
				}

				for (int i = 0; i < pi.Images.Count; i++)
				{
					m_arrBitmaps.Add(m_PaletteWindow.BitmapUtils.GetImage(pi.Images[i], paletteWindow.PaletteData.ResourceDll, true));
				}

				//Fill rectangles
				if (pi.Images.Count > m_nBitmapIndex)
				{
					// Runs only when the index points at a loaded image, so an item with no images
					// leaves rcImage empty.
					rcImage.Width = 25;
					rcImage.Height = 25;
					rcImage.Margin = new Thickness(5, 0, 0, 0);

					rcImage.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[m_nBitmapIndex]);
				}

				// Without an image the text starts at the left edge, 5 pixels in.
				if (pi.Images.Count == 0)
				{
					tbText.Margin = new Thickness(5, 10, 0, 0);
				}

				// Hooked here for the initial instance. Grid_MouseEnter hooks each new instance it
				// creates.
				m_animFadeOut.Completed += new EventHandler(animFadeOut_Completed);

				m_TimerAnimationFinished = new Timer(m_nAnimationFinishedDelay);

				m_TimerAnimationFinished.Elapsed += new System.Timers.ElapsedEventHandler(m_TimerAnimationFinished_Elapsed);

				m_animShake = new DoubleAnimation();
				m_animShake.From = -1;
				m_animShake.To = 1;
				m_animShake.Duration = new Duration(TimeSpan.FromSeconds(0.1));
				m_animShake.RepeatBehavior = RepeatBehavior.Forever;
				m_animShake.AutoReverse = true;

				// rcImage2 sits on top of rcImage at the same margin, so swapping their opacities
				// cross-fades in place.
				rcImage2.Margin = rcImage.Margin;

				tbText.Text = m_PaletteItem.Description;

				ResetTransform();

				// add hide button
				HideButton button = new HideButton(m_PaletteWindow, m_PaletteItem);
				// The hide button replaces any earlier child. It stays hidden until
				// StartItemAnimation shows it.
				spDeleteItem.Children.Clear();
				spDeleteItem.Children.Add(button);
				spDeleteItem.Visibility = Visibility.Hidden;

				if (m_PaletteWindow.PaletteData.AllowEditing == false)
				{
					rcImageFavorites.Visibility = Visibility.Collapsed;
				}

				AddFavoritesDelayDispatcher();
			}
			catch (Exception)
			{ }
		}

		public PaletteItem PaletteItem
		{
			get
			{
				return m_PaletteItem;
			}
		}

		public ItemType ListItemType
		{
			get
			{
				return m_ItemType;
			}
			set
			{
				m_ItemType = value;
			}
		}

		/// <summary>
		/// New items are of type Add until a caller sets ListItemType.
		/// </summary>
		private ItemType m_ItemType = ItemType.Add;

		public void UpdateAccordingToDefaultSettings()
		{
			rcBackground.Opacity = m_PaletteWindow.GeneralSettings.PaletteItemOpacity;
			SolidColorBrush br = new SolidColorBrush();
			// ColorConverter parses the settings strings, and an unparseable string throws.
			br.Color = (Color)ColorConverter.ConvertFromString(m_PaletteWindow.GeneralSettings.PaletteItemBkgColor);
			rcBackground.Fill = br;

			SolidColorBrush br2 = new SolidColorBrush();
			br2.Color = (Color)ColorConverter.ConvertFromString(m_PaletteWindow.GeneralSettings.TextColor);
			tbText.Foreground = br2;
		}

		private void AddFavoritesDelayDispatcher()
		{
			// This DispatcherTimer ticks on the UI thread every 0.5 s for as long as the pointer
			// is over the item. Each tick asks the window again for the favorites icon and
			// tooltip.
			DispatcherTimer aTimer = new DispatcherTimer();
			aTimer.Interval = TimeSpan.FromSeconds(0.5);
			
			aTimer.Tick += (object? sender, EventArgs e) =>
			{
				m_PaletteWindow.GetPaletteListItemMouseOverData(this, ref m_FavoritesTooltip, out ImageBrush? imageBrush);

				// The icon appears only when the window returns both a brush and a tooltip and no
				// editing is in progress. A right margin of 28 makes room for it, and the left
				// margin is 36 with an image (5 margin + 25 width + gap) or 5 without.
				if (!((imageBrush == null) || (m_FavoritesTooltip == null) || m_PaletteWindow.ItemEditing))
				{
					// move text to the right to make space
					tbText.Margin = new Thickness((m_arrBitmaps.Count > 0) ? 36 : 5, 10, 28, 0);

					// make rectangle visible
					rcImageFavorites.Visibility = Visibility.Visible;
					rcImageFavorites.Fill = imageBrush;
					rcImageFavorites.ToolTip = m_FavoritesTooltip;
				}
			};

			this.MouseEnter += (object sender, MouseEventArgs e) =>
			{
				aTimer.Start();
			};

			// In editing mode the icon and margins are left as they are. The tick timer stops in
			// every case.
			this.MouseLeave += (object sender, MouseEventArgs e) =>
			{
				if (m_PaletteWindow.ItemEditing == false)
				{
					if (m_FavoritesTooltip != null)
						m_FavoritesTooltip.IsOpen = false;

					rcImageFavorites.Visibility = Visibility.Collapsed;

					// restore text to original margins
					tbText.Margin = new Thickness((m_arrBitmaps.Count > 0) ? 36 : 5, 10, 0, 0);
				}

				aTimer.Stop();
			};
		}

		public void FillImageRectangle(ImageBrush imageBrush)
		{
			rcImage.Width = 25;
			rcImage.Height = 25;
			rcImage.Margin = new Thickness(5, 0, 0, 0);

			rcImage.Fill = imageBrush;
		}

		/// <summary>
		/// The click counts as outside the favorites icon when the icon is missing or not visible,
		/// or when the pointer is left of or above the icon's top-left corner. Only such clicks
		/// stop the hover loop and drop the raised look.
		/// </summary>
		private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (m_PaletteWindow.ItemEditing)
				{ return; }

				// added to handle click on favorite

				System.Windows.Point favPoint = new System.Windows.Point(0, 0);
				if (rcImageFavorites != null)
					favPoint = e.GetPosition(this.rcImageFavorites);

				if (rcImageFavorites == null || rcImageFavorites.Visibility == Visibility.Hidden || rcImageFavorites.Visibility == Visibility.Collapsed || favPoint.X < 0 || favPoint.Y < 0)
				{
					m_bAnimated = false;
					ResetTransform();
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Same outside test as on button down. A release there raises the item again and then runs
		/// the command.
		/// </summary>
		private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			try
			{
				if (m_PaletteWindow.ItemEditing)
				{ return; }

				// added to handle click on favorite

				System.Windows.Point favPoint = new System.Windows.Point(0, 0);
				if (rcImageFavorites != null)
					favPoint = e.GetPosition(this.rcImageFavorites);

				if (rcImageFavorites == null || rcImageFavorites.Visibility == Visibility.Hidden || rcImageFavorites.Visibility == Visibility.Collapsed || favPoint.X < 0 || favPoint.Y < 0)
				{
					BeginTransform();

					if (m_PaletteItem.IsStateButton && m_PaletteItem.Images.Count > 1)
					{
						// The next state wraps around. With 3 images, state 2 becomes 0, and it is
						// written back to the item before the image is reloaded.
						m_nBitmapIndex = (m_nBitmapIndex + 1) % m_PaletteItem.Images.Count;
						m_PaletteItem.CurrentState = m_nBitmapIndex;

						rcImage.Fill = new System.Windows.Media.ImageBrush(m_PaletteWindow.BitmapUtils.GetImage(
							m_PaletteItem.Images[m_nBitmapIndex],
							m_PaletteWindow.PaletteData.ResourceDll,
							true));
					}

					// The command goes out after the state change, so the item already shows the
					// new state.
					m_PaletteWindow.IssueRevitCommand(m_PaletteItem.Command, m_PaletteItem.NoInputElements);
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// A new tooltip timer is built on every enter and removed on leave.
		/// </summary>
		private void Grid_MouseEnter(object sender, MouseEventArgs e)
		{
			try
			{
				m_PaletteWindow.PaletteItem_MouseEnter(m_PaletteItem);
				e.Handled = true;

				m_Timer = new Timer(m_PaletteWindow.GeneralSettings.ToolTipInitialDelay);

				m_Timer.Elapsed += new System.Timers.ElapsedEventHandler(Timer_Elapsed);
				m_Timer.Start();

				BeginTransform();

				// Start of the hover loop. rcImage shows image 0 fading out and rcImage2 shows
				// image 1 fading in, and the index jumps to 2. With 3 images the next completion
				// fades image 2 in on rcImage, then the index wraps to 0 and the loop pauses.
				if (m_PaletteItem.IsStateButton == false && m_arrBitmaps.Count > 1)
				{
					m_bAnimated = true;

					m_nBitmapIndex = 0;
					rcImage.Opacity = 1;
					rcImage.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[m_nBitmapIndex]);

					rcImage2.Opacity = 0;
					rcImage2.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[m_nBitmapIndex + 1]);

					m_nBitmapIndex += 2;

					// Fresh animation instances are needed because animFadeOut_Completed may have
					// set the old ones to null.
					m_animFadeOut = new DoubleAnimation(0.0, new Duration(new TimeSpan(0, 0, 0, 0, m_nAnimationTime)));
					m_animFadeIn = new DoubleAnimation(1.0, new Duration(new TimeSpan(0, 0, 0, 0, m_nAnimationTime)));

					m_animFadeOut.Completed += new EventHandler(animFadeOut_Completed);

					rcImage.BeginAnimation(OpacityProperty, m_animFadeOut);
					tbText.BeginAnimation(OpacityProperty, m_animTextFadeOut);
					m_bRect1FadeOut = true;
					rcImage2.BeginAnimation(OpacityProperty, m_animFadeIn);
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Passing null to BeginAnimation removes the running animations. Only then do the local
		/// Opacity values set below take effect.
		/// </summary>
		private void Grid_MouseLeave(object sender, MouseEventArgs e)
		{
			try
			{
				e.Handled = true;

				m_bAnimated = false;

				if (m_Tooltip != null)
				{
					m_Tooltip.IsOpen = false;
					m_Tooltip = null;
				}

				if (m_FavoritesTooltip != null)
				{
					m_FavoritesTooltip.IsOpen = false;
					m_FavoritesTooltip = null;
				}

				// The timer is unhooked, stopped and dropped so that the next enter starts a clean
				// one.
				if (m_Timer != null)
				{
					m_Timer.Elapsed -= new System.Timers.ElapsedEventHandler(Timer_Elapsed);
					m_Timer.Stop();
					m_Timer = null;
				}

				ResetTransform();

				if (m_arrBitmaps.Count > 0)
				{
					rcImage.BeginAnimation(OpacityProperty, null);
					tbText.BeginAnimation(OpacityProperty, null);
					rcImage2.BeginAnimation(OpacityProperty, null);
					rcImage.Opacity = 1;
					rcImage2.Opacity = 0;
					// Shows whichever image the index points at now, which after a hover loop may
					// be partway through the cycle.
					rcImage.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[m_nBitmapIndex]);
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Ignored for non-state items, for items with one image, and for states beyond the loaded
		/// images. Unlike a click, it does not write CurrentState back to the item.
		/// </summary>
		public void SetItemState(int nState)
		{
			try
			{
				if (m_PaletteItem.IsStateButton && m_arrBitmaps.Count > 1 && m_arrBitmaps.Count > nState)
				{
					m_nBitmapIndex = nState;

					rcImage.Fill = new System.Windows.Media.ImageBrush(m_PaletteWindow.BitmapUtils.GetImage(
						m_PaletteItem.Images[m_nBitmapIndex],
						m_PaletteWindow.PaletteData.ResourceDll,
						true));
				}
			}
			catch (Exception)
			{ }
		}

		private void SetSize()
		{
			try
			{
				this.Width = m_PaletteWindow.GeneralSettings.PaletteItemWidth;
				// The item's height is fixed at 35, and only the width comes from settings.
				this.Height = 35;
			}
			catch (Exception)
			{ }
		}

		public void SetItemWidth(double dWidth)
		{
			try
			{
				this.Width = dWidth;
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Drag state. StartX/StartY hold the origin taken when the drag starts, and
		/// RelativeX/RelativeY hold the pointer's offset inside MainGrid. ucPaletteItem_MouseMove
		/// subtracts both from the pointer position.
		/// </summary>
		private double StartX;
		private double StartY;
		private double RelativeX;
		private double RelativeY;

		/// <summary>
		/// The raised look shifts the image, text and background 3 pixels up and left and shows the
		/// shadow border. ResetTransform undoes both.
		/// </summary>
		private void BeginTransform()
		{
			this.rcImage.RenderTransform = new TranslateTransform(-3, -3);
			this.rcImage2.RenderTransform = new TranslateTransform(-3, -3);
			this.tbText.RenderTransform = new TranslateTransform(-3, -3);
			this.rcBackground.RenderTransform = new TranslateTransform(-3, -3);
			this.borderShadow.Visibility = Visibility.Visible;
		}

		private void ResetTransform()
		{
			this.rcImage.RenderTransform = new TranslateTransform(0, 0);
			this.rcImage2.RenderTransform = new TranslateTransform(0, 0);
			this.tbText.RenderTransform = new TranslateTransform(0, 0);
			this.rcBackground.RenderTransform = new TranslateTransform(0, 0);
			this.borderShadow.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// While the pointer is over the favorites icon, the description tooltip is hidden so the
		/// two tooltips do not overlap.
		/// </summary>
		private void rcImageFavorites_MouseEnter(object sender, MouseEventArgs e)
		{
			if (m_PaletteWindow.ItemEditing)
			{ return; }

			if (m_Tooltip != null)
				m_Tooltip.Visibility = Visibility.Hidden;
		}

		private void rcImageFavorites_MouseLeave(object sender, MouseEventArgs e)
		{
			if (m_PaletteWindow.ItemEditing)
			{ return; }

			if (m_Tooltip != null)
				m_Tooltip.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// The window handles the icon click first. The icon and its tooltip are then fetched
		/// again, because the click may have changed them.
		/// </summary>
		private void rcImageFavorites_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (m_PaletteWindow.ItemEditing)
			{ return; }

			m_FavoritesTooltip.IsOpen = false;

			m_PaletteWindow.OnPaletteListItem_ImageClick(this);

			m_PaletteWindow.GetPaletteListItemMouseOverData(this, ref m_FavoritesTooltip, out ImageBrush? imageBrush);
			if (imageBrush != null && m_FavoritesTooltip != null)
			{
				rcImageFavorites.Fill = imageBrush;
				rcImageFavorites.ToolTip = m_FavoritesTooltip;
			}
		}

		/// <summary>
		/// The favorites tooltip closed on button down opens again on release.
		/// </summary>
		private void rcImageFavorites_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (m_PaletteWindow.ItemEditing)
			{ return; }

			m_FavoritesTooltip.IsOpen = true;
		}

		/// <summary>
		/// Opening the favorites tooltip closes the description tooltip.
		/// </summary>
		private void rcImageFavorites_ToolTipOpening(object sender, ToolTipEventArgs e)
		{
			if (m_PaletteWindow.ItemEditing)
			{ return; }

			if (m_Tooltip != null)
				m_Tooltip.IsOpen = false;
		}

		/// <summary>
		/// Editing look: the favorites icon collapses, the hide button appears and MainGrid starts
		/// shaking through a new transform.
		/// </summary>
		public void StartItemAnimation()
		{
			try
			{
				rcImageFavorites.Visibility = Visibility.Collapsed;

				spDeleteItem.Visibility = Visibility.Visible;

				TranslateTransform translateTransform = new TranslateTransform();
				this.MainGrid.RenderTransform = translateTransform;
				translateTransform.BeginAnimation(TranslateTransform.XProperty, m_animShake);
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Replacing MainGrid's transform ends the shake and any drag offset. A pending
		/// right-button hold timer is also stopped.
		/// </summary>
		public void StopItemAnimation()
		{
			try
			{
				this.MainGrid.RenderTransform = new TranslateTransform(0, 0);
				spDeleteItem.Visibility = Visibility.Hidden;

				if (m_TimerRightMouseDown != null)
				{
					m_TimerRightMouseDown.Stop();
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// Called when a fade-out finishes, and again by m_TimerAnimationFinished_Elapsed after the
		/// pause. Each call swaps which rectangle fades in, loads the next image into it and
		/// advances the index.
		/// </summary>
		private void animFadeOut_Completed(object sender, EventArgs e)
		{
			try
			{
				// The hover loop has stopped: show the current image statically and drop the
				// animations.
				if (m_bAnimated == false)
				{
					rcImage.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[m_nBitmapIndex]);
					rcImage.Opacity = 1;
					rcImage2.Opacity = 0;

					m_animFadeIn = null;
					m_animFadeOut = null;

					return;
				}

				// A paused loop waits here. The finish timer clears the flag and calls this method
				// again.
				if (m_bAnimationPaused)
				{ return; }

				if (m_nBitmapIndex < m_arrBitmaps.Count)
				{
					if (m_bRect1FadeOut)
					{
						rcImage.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[m_nBitmapIndex]);
						rcImage.BeginAnimation(OpacityProperty, m_animFadeIn, HandoffBehavior.SnapshotAndReplace);
						rcImage2.BeginAnimation(OpacityProperty, m_animFadeOut, HandoffBehavior.SnapshotAndReplace);
						tbText.BeginAnimation(OpacityProperty, m_animTextFadeOut, HandoffBehavior.SnapshotAndReplace);
						m_bRect1FadeOut = false;
					}
					else
					{
						rcImage2.Fill = new ImageBrush((BitmapImage)m_arrBitmaps[m_nBitmapIndex]);
						rcImage2.BeginAnimation(OpacityProperty, m_animFadeIn, HandoffBehavior.SnapshotAndReplace);
						rcImage.BeginAnimation(OpacityProperty, m_animFadeOut, HandoffBehavior.SnapshotAndReplace);
						tbText.BeginAnimation(OpacityProperty, m_animTextFadeOut, HandoffBehavior.SnapshotAndReplace);
						m_bRect1FadeOut = true;
					}

					m_nBitmapIndex++;

					// After the last image the index wraps to 0, and the loop waits
					// m_nAnimationFinishedDelay before continuing.
					if (m_nBitmapIndex == m_arrBitmaps.Count)
					{
						m_nBitmapIndex = 0;
						m_bAnimationPaused = true;
						m_TimerAnimationFinished.Start();
					}
				}
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// System.Timers raises this off the UI thread, so the tooltip work is dispatched. The
		/// first elapse, after the initial delay, opens the tooltip and resets the interval to the
		/// show duration. The next elapse closes the tooltip and stops the timer.
		/// </summary>
		private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			try
			{
				this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
				{
					if (m_Tooltip == null)
					{
						m_Tooltip = new ToolTip();
						m_Tooltip.Content = m_PaletteItem.Description;
						m_Tooltip.IsOpen = true;

						// set tooltip fade-out duration
						if (m_Timer != null)
							m_Timer.Interval = m_PaletteWindow.GeneralSettings.ToolTipShowDuration;
					}
					else
					{
						m_Tooltip.IsOpen = false;
						m_Tooltip = null;

						if (m_Timer != null)
							m_Timer.Stop();
					}
				}));
			}
			catch (Exception)
			{ }
		}

		/// <summary>
		/// The timer is stopped first so that a single hold fires once. The timer and its event
		/// args are passed on to the window.
		/// </summary>
		private void m_TimerRightMouseDown_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (m_TimerRightMouseDown != null)
			{
				m_TimerRightMouseDown.Stop();
			}

			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
			{
				m_PaletteWindow.StartPaletteItemAnimation(sender, e);
			}));
		}

		/// <summary>
		/// The pause flag is cleared before the call, otherwise animFadeOut_Completed would return
		/// early again.
		/// </summary>
		private void m_TimerAnimationFinished_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			m_bAnimationPaused = false;
			m_TimerAnimationFinished.Stop();
			this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
			{
				animFadeOut_Completed(sender, e);
			}));
		}

		private void ucPaletteItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
            // also check on "delete" button? current event triggers before button click executes, so in editing mode we always deleted minimal 1 item...
            System.Windows.Point pointDeleteButton = Mouse.GetPosition(this.spDeleteItem);
			// check mouse is inside delete button area
			if (pointDeleteButton.X >= 0 && pointDeleteButton.Y >= 0 && pointDeleteButton.X < spDeleteItem.ActualWidth && pointDeleteButton.Y < spDeleteItem.ActualHeight)
				return;

			// In editing mode a press stops the shake and captures the mouse. Only the first press
			// of a drag records the origins and reports that moving has started.
			if (m_PaletteWindow.ItemEditing)
			{
				StopItemAnimation();

				Mouse.Capture(this);

				if (FirstClick)
				{
					Point startP = this.TransformToAncestor(this).Transform(new Point(0, 0));
					StartX = startP.X;
					StartY = startP.Y;

					FirstClick = false;

					m_PaletteWindow.DuringDragMoveItem = false;

					Point relativeP = Mouse.GetPosition(MainGrid);
					RelativeX = relativeP.X;
					RelativeY = relativeP.Y;

					m_PaletteWindow.MoveItemChanged(this, bMovingStopped: false, bMovingJustStarted: true);
				}
			}
		}

		/// <summary>
		/// Reset to true on button up, so each drag records its origins only once.
		/// </summary>
		private bool FirstClick = true;

		private void ucPaletteItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
            // also check on "delete" button? current event triggers before button click executes
            System.Windows.Point p = Mouse.GetPosition(this.spDeleteItem);
            // check mouse is inside delete button area
            if (p.X >= 0 && p.Y >= 0 && p.X < spDeleteItem.ActualWidth && p.Y < spDeleteItem.ActualHeight)
                return;

            // Release in editing mode: the shake resumes, the window hears that moving stopped,
            // and capture is released if the window flagged a drag.
            if (m_PaletteWindow.ItemEditing)
			{
				spDeleteItem.Visibility = Visibility.Visible;
				StartItemAnimation();

				m_PaletteWindow.MoveItemChanged(this, bMovingStopped: true, false);

				FirstClick = true;

				if (m_PaletteWindow.DuringDragMoveItem)
				{
					this.ReleaseMouseCapture();

					m_PaletteWindow.DuringDragMoveItem = false;

					e.Handled = true;
				}
			}

			// Capture is released even outside editing mode.
			Mouse.Capture(null);
		}

		private void ucPaletteItem_MouseMove(object sender, MouseEventArgs e)
		{
			// also check on "delete" button? current event triggers before button click executes
            System.Windows.Point p = Mouse.GetPosition(this.spDeleteItem);
            // check mouse is inside delete button area
            if (p.X >= 0 && p.Y >= 0 && p.X < spDeleteItem.ActualWidth && p.Y < spDeleteItem.ActualHeight)
                return;

            // Dragging follows the pointer. With the pointer at (60, 20), RelativeX/Y at (10, 5)
            // and StartX/Y at (0, 0), MainGrid moves by (50, 15).
            if (m_PaletteWindow.ItemEditing)
			{
				if (e.LeftButton == MouseButtonState.Pressed)
				{
					e.Handled = true;

					p = Mouse.GetPosition(this);

					TranslateTransform translateTransform = new TranslateTransform();
					translateTransform.X = p.X - StartX - RelativeX;
					translateTransform.Y = p.Y - StartY - RelativeY;
					MainGrid.RenderTransform = translateTransform;
					Mouse.Capture(this);
					m_PaletteWindow.MoveItemChanged(this, bMovingStopped: false, false);
				}
			}
		}

		/// <summary>
		/// Losing capture counts as a drop: the shake resumes and the window hears that moving
		/// stopped.
		/// </summary>
		private void ucPaletteItem_LostMouseCapture(object sender, MouseEventArgs e)
		{
			if (m_PaletteWindow.ItemEditing)
			{
				spDeleteItem.Visibility = Visibility.Visible;
				StartItemAnimation();

				m_PaletteWindow.MoveItemChanged(this, bMovingStopped: true, false);

				if (m_PaletteWindow.DuringDragMoveItem)
				{
					m_PaletteWindow.DuringDragMoveItem = false;
				}

				e.Handled = true;
			}
		}

		private void ucPaletteItem_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (m_TimerRightMouseDown != null)
			{
				m_TimerRightMouseDown.Stop();
			}
		}

		/// <summary>
		/// Outside editing mode, holding the right button for 1100 ms fires
		/// m_TimerRightMouseDown_Elapsed, and releasing earlier stops the timer. The timer is
		/// created on the first press and reused after that.
		/// </summary>
		private void ucPaletteItem_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (m_PaletteWindow.ItemEditing == false)
			{
				if (m_TimerRightMouseDown == null)
				{
					m_TimerRightMouseDown = new Timer(1100);
					m_TimerRightMouseDown.Elapsed += new System.Timers.ElapsedEventHandler(m_TimerRightMouseDown_Elapsed);
				}

				m_TimerRightMouseDown.Start();
			}
		}

		/// <summary>
		/// Only the three System.Timers timers are disposed here.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_Timer != null)
				{
					m_Timer.Dispose();
				}
				if (m_TimerRightMouseDown != null)
				{
					m_TimerRightMouseDown.Dispose();
				}
				if (m_TimerAnimationFinished != null)
				{
					m_TimerAnimationFinished.Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
