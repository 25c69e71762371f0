/*
 * Main window that draws its own title-bar buttons. The constructor limits the window's size to
 * the screen's work area. OnApplyTemplate attaches the minimize, restore, close and drag handlers
 * to named parts of the control template. Closing is refused while PSInvoker reports an active
 * run.
 */
namespace LormeRia
{
    using LormeRia.Utilities;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            MaxWidth = SystemParameters.WorkArea.Width;
            // Example: a 1366 by 728 work area gives MaxWidth 1366, MaxHeight 727, MinWidth 1024
            // and MinHeight 727. Math.Min keeps each minimum no larger than its maximum on small
            // screens.
            MaxHeight = SystemParameters.WorkArea.Height - 1;

            this.MinWidth = Math.Min(1024, MaxWidth);
            this.MinHeight = Math.Min(768, MaxHeight);
        }

        /// <summary>
        /// Minimize window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void MinimizeClick(Object sender, RoutedEventArgs e)
		{
		    WindowState = WindowState.Minimized;
		}

        /// <summary>
        /// Restore window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RestoreClick(Object sender, RoutedEventArgs e)
        {
            switch (WindowState)
            {
                case WindowState.Normal:
                    // The limits are recomputed before maximizing because the work area may have
                    // changed since the window opened. Resizing is turned off while the window is
                    // maximized.
                    MaxWidth = SystemParameters.WorkArea.Width;
                    MaxHeight = SystemParameters.WorkArea.Height - 1;

                    this.MinWidth = Math.Min(1024, MaxWidth);
                    this.MinHeight = Math.Min(768, MaxHeight);

                    ResizeMode = ResizeMode.NoResize;
                    WindowState = WindowState.Maximized;
                    break;
                // Both Maximized and Minimized land here and return to a normal, resizable window.
                default:
                    ResizeMode = ResizeMode.CanResizeWithGrip;
                    WindowState = WindowState.Normal;
                    break;
            }
        }

        /// <summary>
        /// Close window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void CloseClick(Object sender, RoutedEventArgs e)
        {
            // While PSInvoker reports an active run, the click shows an information message and
            // leaves the window open.
            if (PSInvoker.Instance.IsActive)
            {
                StaticMethods.ShowMessageBox("Please wait for powershell script to complete", StaticMethods.MessageTypeEnum.INFO);
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Occurs when a System.Windows.Controls.Control template is applied.
        /// </summary>
        public override void OnApplyTemplate()
		{
		    // Each part is looked up by name. A missing part, or one that isn't a Button, gives
		    // null, and its handler is skipped.
		    Button minimizeButton = this.GetTemplateChild("minimizeButton") as Button;
		    if (minimizeButton != null)
		    {
		        minimizeButton.Click += this.MinimizeClick;
		    }

		    Button restoreButton = this.GetTemplateChild("restoreButton") as Button;
		    if (restoreButton != null)
		    {
		        restoreButton.Click += this.RestoreClick;
		    }

		    Button closeButton = this.GetTemplateChild("closeButton") as Button;
		    if (closeButton != null)
		    {
		        closeButton.Click += this.CloseClick;
		    }

		    Label moveLabel = this.GetTemplateChild("moveLabel") as Label;
		    if (moveLabel != null)
		    {
		        moveLabel.PreviewMouseDown += this.moveLabel_PreviewMouseDown;
		        // Double-clicking the title label toggles between maximized and normal, the same
		        // as the restore button.
		        moveLabel.PreviewMouseDoubleClick += this.RestoreClick;
		    }

			base.OnApplyTemplate();
		}

        /// <summary>
        /// Make the window draggable
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void moveLabel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
            // PreviewMouseDown fires for every mouse button, and DragMove throws unless the left
            // button is down, so the drag starts only in that case.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
		}
	}
}
