/*
 * Lets the user drag a selection over a screenshot and hands on the selected part. A press on the
 * canvas fixes one corner and clears the rectangle's size. Each move while the button is held
 * redraws the rectangle between that corner and the pointer. The release turns the rectangle into
 * a CroppedBitmap of the stored image. Crop then hides the hosting window and passes the cropped
 * bitmap, converted by Screenshot.BitmapFromSource, to Program.GetImageLink. The three handlers
 * share the starting point and the button flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ScreenTaker;

namespace TestPribeTec {
    public partial class CropWindow : UserControl {
        private Point _startingPoint;
        /// <summary>
        /// Set on press and cleared on release, so moves made without a held button leave the
        /// rectangle unchanged.
        /// </summary>
        private bool _leftMouseButtonDown;
        private readonly BitmapSource _image;
        /// <summary>
        /// Set only when a release selects at least one unit in each direction, just before Crop
        /// reads it.
        /// </summary>
        private BitmapSource _croppedImage;

        public CropWindow(BitmapSource image) {
            InitializeComponent();

            Width = image.Width;
            Height = image.Height;

            ImageBox.Source = image;
            _image = image;

            MainCanvas.MouseMove += mainCanvas_MouseMove;
            MainCanvas.MouseLeftButtonDown += mainCanvas_LeftMouseButtonDown;
            MainCanvas.MouseLeftButtonUp += mainCanvas_LeftMouseButtonUp;

            Shadow.Width = SystemParameters.PrimaryScreenWidth;
            Shadow.Height = SystemParameters.PrimaryScreenHeight;
        }

        private void Crop()
        {
            SelectionRectangle.Visibility = Visibility.Hidden;
            // The window is only hidden here; GetImageLink closes all cropping windows when it
            // starts.
            Window.GetWindow(this).Hide();
            Program.GetImageLink(Screenshot.BitmapFromSource(_croppedImage));
        }

        private void mainCanvas_LeftMouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            _leftMouseButtonDown = false;
            // A plain click leaves Width and Height NaN, and a drag of less than a pixel either way
            // selects nothing. Both are taken as a click.
            if (SelectionRectangle.Width >= 1 && SelectionRectangle.Height >= 1) {
                Rect croppedRectangle = new Rect(Canvas.GetLeft(SelectionRectangle), Canvas.GetTop(SelectionRectangle), SelectionRectangle.Width, SelectionRectangle.Height);
                // The rectangle is rounded to whole pixels. A rectangle extending past the image
                // makes CroppedBitmap throw.
                _croppedImage = new CroppedBitmap(_image, new Int32Rect(Convert.ToInt32(croppedRectangle.X),
                                                  Convert.ToInt32(croppedRectangle.Y),
                                                  Convert.ToInt32(croppedRectangle.Width),
                                                  Convert.ToInt32(croppedRectangle.Height)));
                Crop();
            } else { MessageBox.Show("Vypadá to, že jste pouze klikli." + Environment.NewLine + "Správné použití spočívá v kliknutí a držení levého myšítka a tažení."); }
        }

        private void mainCanvas_LeftMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            _leftMouseButtonDown = true;
            // Measured against ImageBox, the same origin MouseMove uses, so both handlers place
            // the rectangle consistently.
            _startingPoint = e.GetPosition(ImageBox);
            // Each press starts a new selection, with no size until the pointer moves.
            SelectionRectangle.Width = double.NaN;
            SelectionRectangle.Height = double.NaN;
            Canvas.SetLeft(SelectionRectangle, _startingPoint.X);
            Canvas.SetTop(SelectionRectangle, _startingPoint.Y);
        }

        private void mainCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_leftMouseButtonDown) {
                Point mousePos = e.GetPosition(ImageBox);
                // Taking the min and max lets the drag go in any direction: start (100,50) and
                // pointer (40,80) give left 40, top 50, width 60, height 30.
                double xOffset = Math.Min(mousePos.X, _startingPoint.X);
                double yOffset = Math.Min(mousePos.Y, _startingPoint.Y);
                double width = Math.Max(mousePos.X, _startingPoint.X) - xOffset;
                double height = Math.Max(mousePos.Y, _startingPoint.Y) - yOffset;
                SelectionRectangle.Width = width;
                SelectionRectangle.Height = height;
                Canvas.SetLeft(SelectionRectangle, xOffset);
                Canvas.SetTop(SelectionRectangle, yOffset);
            }
        }
    }
}
