/*
 * Runs an image viewer window with its own title bar buttons. The constructor starts a title
 * counter and shows an icon, and the window-state handlers swap the maximize and restore buttons.
 * A File menu loads an image into the view. Mouse handlers share one stored press record: a left
 * or right press starts a pan or a roll, each move applies its delta to a single matrix transform
 * and updates the record, and a release clears it; the wheel scales the same matrix. Actions log
 * to a text box holding the newest 100 lines, newest first.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;

namespace WpfApplication4
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Holds the drag kind and the last pointer position; null when no drag is active, which
        /// makes MouseEventMoving return at once.
        /// </summary>
        private PointContiner mousePositionBuf;

        public MainWindow()
        {
            InitializeComponent();

            // Captured once so each tick appends its digit to the original title rather than to
            // the previous tick's result.
            string baseTitle = Title;
            int counter = 0;
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += (sender, e) =>
            {
                Title = string.Format("{0}{1}", baseTitle, counter);
                counter++;
                // Keeps the counter in 0..9, so the title cycles through base0 to base9 and starts
                // over.
                counter %= 10;
            };
            timer.Start();

            ImageSource appIcon;
            // With no icon set, the system default application icon is written into a stream as an
            // icon file and decoded into a frame for display.
            if (Icon == null)
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    System.Drawing.SystemIcons.Application.Save(stream);
                    // Save leaves the position at the end; the decoder reads from the current position.
                    stream.Position = 0;
                    appIcon = BitmapFrame.Create(stream);
                }
            }
            else
            {
                appIcon = Icon;
            }
            imageAppIcon.Source = appIcon;
        }

        private void fixStateStyle()
        {
            // Maximized gets a 6-unit border and shows the restore button instead of maximize;
            // every other state reverses both.
            if (WindowState == WindowState.Maximized)
            {
                BorderThickness = new Thickness(6);
                buttonNormalize.Visibility = Visibility.Visible;
                buttonMaximize.Visibility = Visibility.Collapsed;
                return;
            }
            BorderThickness = new Thickness(0);
            buttonNormalize.Visibility = Visibility.Collapsed;
            buttonMaximize.Visibility = Visibility.Visible;
        }

        private void OpenImageFile(string path)
        {
            BitmapImage bitmap = new BitmapImage();
            // FileShare.ReadWrite lets the file open even while another process holds it open for
            // writing.
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                bitmap.BeginInit();
                // OnLoad makes EndInit read all pixel data at once, so the bitmap stays usable
                // after the using block closes the file.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                image.Source = bitmap;
            }
        }

        private void Message(string s)
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(s);
            using (StringReader reader = new StringReader(textBox.Text))
            {
                // At most 99 earlier lines are copied after the new one, so the box holds 100
                // lines at most and the oldest are dropped.
                for (int i = 0; i < 99; i++)
                {
                    string line = reader.ReadLine();
                    if (line == null)
                    {
                        break;
                    }
                    builder.AppendLine(line);
                }
            }
            textBox.Text = builder.ToString();
        }

        /// <summary>
        /// Applies the border and button state once at startup, before any StateChanged event has
        /// fired.
        /// </summary>
        private void window_Initialized(object sender, EventArgs e)
        {
            fixStateStyle();
        }

        private void window_StateChanged(object sender, EventArgs e)
        {
            fixStateStyle();
        }

        private void CommandCloseCommand(object sender, RoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        private void CommandMaximizeWindow(object sender, RoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void CommandMinimizeWindow(object sender, RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void CommandRestoreWindow(object sender, RoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        private void FileMenuOpen(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = "all file|*|all images|*.bmp;*.jpg;*.jpeg;*.png;*.gif;|BMP|*.bmp|JPEG|*.jpg;*.jpeg|PNG|*.png;*.png|GIF|*.gif";
            // FilterIndex is 1-based, so 2 preselects the "all images" entry.
            dialog.FilterIndex = 2;
            if (dialog.ShowDialog() == true)
            {
                string path = dialog.FileName;
                // A failure in opening or decoding is logged with its exception; image.Source is
                // assigned only after EndInit, so the previous image stays shown.
                try
                {
                    OpenImageFile(path);
                    Message(string.Format("[MainWindow.FileMenuOpen()] loaded({0})", path));
                }
                catch (Exception ex)
                {
                    Message(string.Format("[MainWindow.FileMenuOpen()] {0}", ex.ToString()));
                    Message(string.Format("[MainWindow.FileMenuOpen()] faild...({0})", path));
                }
            }
        }

        private void WindowMenuTopMost(object sender, RoutedEventArgs e)
        {
            Topmost = !Topmost;
            // Keeps the menu checkmark in step with the toggled Topmost value.
            menuItemTopMost.IsChecked = Topmost;
        }

        private void HelpMenuVersion(object sender, RoutedEventArgs e)
        {
            AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
            MessageBox.Show(this, string.Format("{0} {1}", assemblyName.Name, assemblyName.Version), "Version");
        }

        private void MouseEventZoomWheel(object sender, MouseWheelEventArgs e)
        {
            // One wheel notch of 120 gives step 1/3 and scale 4/3; a notch of -120 gives scale 3/4.
            double step = e.Delta / 360.0;
            double scale;
            // Negative steps use a reciprocal so a notch down undoes a notch up: 4/3 then 3/4
            // gives exactly 1.
            if (step > 0)
            {
                scale = 1.0 + step;
            }
            else if (step < 0)
            {
                scale = 1.0 / (1.0 + Math.Abs(step));
            }
            else
            {
                scale = 1.0;
            }
            Matrix matrix = matrixTransform.Matrix;
            Matrix scaleMatrix = new Matrix();
            scaleMatrix.Scale(scale, scale);
            // The scale is applied after the existing transform, so earlier pan offsets are scaled
            // too and the zoom centers on the origin of the parent space, not on the pointer.
            matrix = Matrix.Multiply(matrix, scaleMatrix);
            matrixTransform.Matrix = matrix;
            Message(string.Format("[MainWindow.MouseEventZoomWheel()] delta({0}) s({1}({2}))", e.Delta, step, scale));
        }

        private void MouseEventStart(object sender, MouseButtonEventArgs e)
        {
            // Presses of other buttons leave any stored record unchanged.
            if (e.ChangedButton == MouseButton.Left)
            {
                mousePositionBuf = new PointContiner { PointType = PointContiner.PointTypes.Translation, Value = e.GetPosition(this) };
                Mouse.OverrideCursor = Cursors.ScrollAll;
                Message(string.Format("[MainWindow.MouseEventStart()] mousePositionBuf({0}, {1})", mousePositionBuf.Value.X, mousePositionBuf.Value.Y));
                return;
            }
            if (e.ChangedButton == MouseButton.Right)
            {
                mousePositionBuf = new PointContiner { PointType = PointContiner.PointTypes.RotationRoll, Value = e.GetPosition(this) };
                Mouse.OverrideCursor = Cursors.SizeWE;
                Message(string.Format("[MainWindow.MouseEventStart()] mousePositionBuf({0}, {1})", mousePositionBuf.Value.X, mousePositionBuf.Value.Y));
            }
        }

        private void MouseEventMoving(object sender, MouseEventArgs e)
        {
            if (mousePositionBuf == null)
            {
                return;
            }
            Point position = e.GetPosition(this);
            switch (mousePositionBuf.PointType)
            {
                case PointContiner.PointTypes.Translation:
                    {
                        // The delta is measured from the last handled position, because Value is
                        // updated after each move; press at (10,10) then move to (15,12) pans by
                        // (5,2).
                        Point delta = new Point(position.X - mousePositionBuf.Value.X, position.Y - mousePositionBuf.Value.Y);
                        Matrix matrix = matrixTransform.Matrix;
                        TranslateTransform translate = new TranslateTransform();
                        translate.X = delta.X;
                        translate.Y = delta.Y;
                        matrix = Matrix.Multiply(matrix, translate.Value);
                        matrixTransform.Matrix = matrix;
                        mousePositionBuf.Value = position;
                        Message(string.Format("[MainWindow.MouseEventMoving()] TR mousePositionBuf({0}, {1})", mousePositionBuf.Value.X, mousePositionBuf.Value.Y));
                        return;
                    }
                case PointContiner.PointTypes.RotationRoll:
                    {
                        // Horizontal travel maps one-to-one to degrees, and RotateTransform turns
                        // about (0,0) by default; moving 30 units right adds a 30-degree rotation.
                        double angle = position.X - mousePositionBuf.Value.X;
                        Matrix matrix = matrixTransform.Matrix;
                        RotateTransform rotate = new RotateTransform();
                        rotate.Angle = angle;
                        matrix = Matrix.Multiply(matrix, rotate.Value);
                        matrixTransform.Matrix = matrix;
                        mousePositionBuf.Value = position;
                        Message(string.Format("[MainWindow.MouseEventMoving()] RL mousePositionBuf({0}, {1})", mousePositionBuf.Value.X, mousePositionBuf.Value.Y));
                        return;
                    }
            }
            // Reached only when PointType matches neither case, which ends the drag.
            mousePositionBuf = null;
        }

        private void MouseEventEnd(object sender, MouseButtonEventArgs e)
        {
            // A release of any button ends the drag and restores the normal cursor.
            mousePositionBuf = null;
            Mouse.OverrideCursor = null;
            Message(string.Format("[MainWindow.MouseEventEnd()]"));
        }

        /// <summary>
        /// Pairs the drag kind with the last pointer position; Value is settable so each move can
        /// update it in place.
        /// </summary>
        private class PointContiner
        {
            public PointTypes PointType { get; set; }

            public Point Value { get; set; }

            public enum PointTypes
            {
                Translation = 0,
                RotationRoll = 1,
            }
        }
    }
}
