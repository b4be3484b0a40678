/*
 * Moves a live screen Grid between three places: a slot inside a photo, an animated 3D pose layer,
 * and an expanded slot. A progress value runs from 0 (home) to 1 (front). At each step, every
 * vertex of a gridded photo mesh blends from its scaled position to a homography-warped position,
 * which carries the photo's screen quad onto a centred rectangle. The screen's own affine
 * transform blends the same way. UpdateGeometry must run before Apply, because Apply does nothing
 * until the homography exists. Workspace resizes recompute both, and Dispose detaches the
 * per-frame and resize handlers.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;

namespace BellaZa
{
    public sealed class RegisterView : IDisposable
    {
        /// <summary>
        /// PhotoWidth and PhotoHeight are the photo's size in source pixels and set the mesh
        /// coordinates. HomeWidth and HomeHeight are the pose slot's size when it is not in front.
        /// </summary>
        private const double PhotoWidth = 2312, PhotoHeight = 2196, HomeWidth = 1080, HomeHeight = 640;
        private readonly Grid workspace, homeSlot, poseLayer, poseSlot, expandedSlot, screen;
        private readonly Viewbox photoView;
        private readonly Image sceneHome, sceneFront;
        private readonly Viewport3D viewport;
        private readonly MeshGeometry3D photoMesh = new MeshGeometry3D(), maskMesh = new MeshGeometry3D();
        private readonly OrthographicCamera camera = new OrthographicCamera();
        private readonly Stopwatch timer = new Stopwatch();
        /// <summary>
        /// photoPoints is a 37×37 vertex grid in photo pixels. maskPoints is the screen quad in the
        /// same pixel space.
        /// </summary>
        private readonly Point[] photoPoints, maskPoints;
        private EventHandler rendering;
        /// <summary>
        /// progress 0 means home and 1 means front. animationFrom and animationTo are the ends of
        /// the running animation.
        /// </summary>
        private double progress, animationFrom, animationTo;
        private bool front, disposed;
        private Rect frontRect;
        private Matrix homeMatrix;
        /// <summary>
        /// Holds the eight coefficients h0 to h7 of a projective map; the ninth coefficient is
        /// fixed at 1.
        /// </summary>
        private double[] homography;
        public bool IsExpanded { get; private set; }

        public RegisterView(Window window, Grid liveScreen, BitmapSource photo)
        {
            screen = liveScreen;
            sceneHome = (Image)window.FindName("SceneHome"); sceneFront = (Image)window.FindName("SceneFront");
            workspace = (Grid)window.FindName("Workspace"); homeSlot = (Grid)window.FindName("ScreenSlot");
            poseLayer = (Grid)window.FindName("PoseLayer"); poseSlot = (Grid)window.FindName("PoseScreenSlot");
            expandedSlot = (Grid)window.FindName("ExpandedSlot"); photoView = (Viewbox)window.FindName("PhotoView");
            viewport = (Viewport3D)window.FindName("PoseViewport");
            // A 36×36 cell grid gives 1369 vertices. Each vertex's texture coordinate is its
            // fractional position, so the photo covers the mesh exactly.
            photoPoints = new Point[37 * 37];
            for (int row = 0; row <= 36; row++)
                for (int col = 0; col <= 36; col++)
                {
                    int index = row * 37 + col;
                    photoPoints[index] = new Point(PhotoWidth * col / 36, PhotoHeight * row / 36);
                    photoMesh.TextureCoordinates.Add(new Point(col / 36.0, row / 36.0));
                }
            for (int row = 0; row < 36; row++)
                for (int col = 0; col < 36; col++)
                {
                    // Each cell splits into triangles a-c-b and b-c-d. For row 0, col 0 that is
                    // a=0, b=1, c=37, d=38.
                    int a = row * 37 + col, b = a + 1, c = a + 37, d = c + 1;
                    photoMesh.TriangleIndices.Add(a); photoMesh.TriangleIndices.Add(c); photoMesh.TriangleIndices.Add(b);
                    photoMesh.TriangleIndices.Add(b); photoMesh.TriangleIndices.Add(c); photoMesh.TriangleIndices.Add(d);
                }
            // Corner order is top-left, top-right, bottom-right, bottom-left, matching the target
            // corners passed to Solve. Triangles 0-2-1 and 0-3-2 cover the quad.
            maskPoints = new[] { new Point(352, 325), new Point(2015, 272), new Point(1889, 1386), new Point(201, 1338) };
            maskMesh.TriangleIndices = new Int32Collection(new[] { 0, 2, 1, 0, 3, 2 });
            var photoMaterial = new DiffuseMaterial(new ImageBrush(photo) { Stretch = Stretch.Fill });
            var blackMaterial = new DiffuseMaterial(Brushes.Black);
            var scene = new Model3DGroup();
            scene.Children.Add(new AmbientLight(Colors.White));
            // BackMaterial makes the faces render whichever side faces the camera; Positions
            // negates Y, which reverses the winding.
            scene.Children.Add(new GeometryModel3D(photoMesh, photoMaterial) { BackMaterial = photoMaterial });
            // The black mask sits at z=1, nearer the camera than the photo at z=0, so it hides the
            // photo's screen area.
            scene.Children.Add(new GeometryModel3D(maskMesh, blackMaterial) { BackMaterial = blackMaterial });
            viewport.Children.Add(new ModelVisual3D { Content = scene });
            // An orthographic camera looks down -Z. Its position and width are set per size in
            // UpdateGeometry.
            camera.LookDirection = new Vector3D(0, 0, -1); camera.UpDirection = new Vector3D(0, 1, 0);
            camera.NearPlaneDistance = 1; camera.FarPlaneDistance = 20000;
            viewport.Camera = camera;
            workspace.SizeChanged += Resize;
        }

        private static void Move(Grid child, Grid target)
        {
            // A WPF element can have only one parent, so the child is detached from its current
            // panel before it is added. Moving to the current parent does nothing.
            if (ReferenceEquals(child.Parent, target)) return;
            if (child.Parent is Panel panel) panel.Children.Remove(child);
            target.Children.Add(child);
        }

        public void Front(bool animate = true)
        {
            // Front is skipped only when it is already front and not expanded. From expanded, it
            // animates again from the stored progress.
            if (front && !IsExpanded) return;
            front = true; IsExpanded = false; expandedSlot.Visibility = Visibility.Collapsed;
            Animate(1, animate);
        }

        public void Home(bool animate = true)
        {
            // Returns early only when the view is fully home, meaning not front, progress exactly
            // 0 and not expanded.
            if (!front && progress == 0 && !IsExpanded) return;
            front = false; IsExpanded = false; expandedSlot.Visibility = Visibility.Collapsed;
            Animate(0, animate);
        }

        public void ToggleExpanded()
        {
            // Leaving expanded mode snaps back without animation to the pose the front flag
            // selects.
            if (IsExpanded)
            {
                IsExpanded = false; expandedSlot.Visibility = Visibility.Collapsed;
                if (front) Animate(1, false); else Animate(0, false);
                return;
            }
            // Entering expanded mode stops any animation and leaves progress as it is, so a later
            // toggle resumes from that pose.
            Stop(); IsExpanded = true;
            photoView.Visibility = poseLayer.Visibility = Visibility.Collapsed;
            expandedSlot.Visibility = Visibility.Visible;
            Move(screen, expandedSlot);
        }

        private void Animate(double destination, bool animate)
        {
            // Stop comes first so an old frame handler cannot overwrite progress. UpdateGeometry
            // guarantees a homography before the first Apply.
            Stop(); UpdateGeometry(); Move(screen, poseSlot);
            poseLayer.Visibility = Visibility.Visible; photoView.Visibility = Visibility.Collapsed;
            // Hit testing stays off while the slot is moving and is switched back on in Finish.
            poseSlot.IsHitTestVisible = false;
            animationFrom = progress; animationTo = destination; Apply();
            // The animation snaps instead of running when animation is not requested, when the
            // system turns off client-area animation, or when the distance is under 0.001.
            if (!animate || !SystemParameters.ClientAreaAnimation || Math.Abs(animationTo - animationFrom) < 0.001)
            { progress = destination; Apply(); Finish(); return; }
            timer.Restart();
            rendering = delegate
            {
                // Smoothstep easing over 480 ms. At 120 ms, raw is 0.25 and eased is 0.25²×2.5 =
                // 0.15625. At 240 ms both are 0.5.
                double raw = Math.Min(1, timer.Elapsed.TotalMilliseconds / 480), eased = raw * raw * (3 - 2 * raw);
                progress = animationFrom + (animationTo - animationFrom) * eased; Apply();
                // At raw 1 the eased value is exactly 1, so progress lands exactly on animationTo,
                // and Finish's test against 0 holds for a home animation.
                if (raw >= 1) { Stop(); Finish(); }
            };
            CompositionTarget.Rendering += rendering;
        }
        private void Stop()
        {
            // Nulling the handler after removing it lets Stop be called repeatedly.
            if (rendering != null) { CompositionTarget.Rendering -= rendering; rendering = null; }
            timer.Stop();
        }
        private void Finish()
        {
            poseSlot.IsHitTestVisible = true;
            // Only at home does the screen go back to the photo's slot and the static photo view
            // come back. At front it stays in the pose slot.
            if (progress == 0) { Move(screen, homeSlot); poseLayer.Visibility = Visibility.Collapsed; photoView.Visibility = Visibility.Visible; }
        }
        private void Resize(object sender, SizeChangedEventArgs args)
        {
            // Skipped after Dispose or before the workspace has a real size.
            if (disposed || workspace.ActualWidth < 1 || workspace.ActualHeight < 1) return;
            UpdateGeometry(); if (poseLayer.Visibility == Visibility.Visible) Apply();
        }
        private void UpdateGeometry()
        {
            // Clamped to 1 so the later size calculations never work with a zero or negative size.
            double w = Math.Max(1, workspace.ActualWidth), h = Math.Max(1, workspace.ActualHeight);
            double scale, x, y;
            HomePose(w, h, out scale, out x, out y);
            photoView.Width = PhotoWidth * scale; photoView.Height = PhotoHeight * scale;
            photoView.HorizontalAlignment = HorizontalAlignment.Left; photoView.VerticalAlignment = VerticalAlignment.Top;
            photoView.Margin = new Thickness(x, y, 0, 0);
            // An affine map from a HomeWidth×HomeHeight slot into the photo as placed on screen.
            // Its coefficients and offset scale with the photo, then shift by the photo's top-left
            // corner.
            homeMatrix = new Matrix(1.49 * scale, -0.047 * scale, -0.19 * scale, 1.49 * scale, x + 373 * scale, y + 350 * scale);
            // The front rectangle keeps a 1.6 aspect ratio inside w−120 and h−112 and is at least
            // 100 wide. For 1600×900: min(1480, 788×1.6 = 1260.8) gives 1260.8×788, placed at
            // (169.6, 56).
            double cw = Math.Max(100, Math.Min(w - 120, (h - 112) * 1.6)), ch = cw / 1.6;
            frontRect = new Rect((w - cw) / 2, (h - ch) / 2, cw, ch);
            // The homography carries the mask quad's corners onto the front rectangle's corners.
            homography = Solve(maskPoints, new[] { frontRect.TopLeft, frontRect.TopRight, frontRect.BottomRight, frontRect.BottomLeft });
            // The camera is centred with Y negated to match Positions. Camera width equal to w
            // makes one unit one device-independent pixel.
            camera.Position = new Point3D(w / 2, -h / 2, 10000); camera.Width = w;
        }
        private static void HomePose(double w, double h, out double scale, out double x, out double y)
        {
            // Chooses a cover scale so a 1672×941 box fills the workspace plus 24 px. At 1648×917
            // the cover is 1, giving left = top = −12.
            double cover = Math.Max((w + 24) / 1672, (h + 24) / 941), sw = 1672 * cover, sh = 941 * cover;
            double left = (w - sw) / 2, top = (h - sh) / 2;
            // The photo is 46% of the box width, centred at 49% across. Its point at 96% height
            // sits at 83.5% of the box height.
            scale = sw * .46 / PhotoWidth; x = left + sw * .49 - PhotoWidth * scale / 2;
            y = top + sh * .835 - PhotoHeight * scale * .96;
        }
        private void Apply()
        {
            // Nothing happens until UpdateGeometry has produced a homography.
            if (homography == null) return;
            // The front scene image fades in linearly with progress over the fully opaque home
            // scene.
            sceneHome.Opacity = 1; sceneFront.Opacity = progress;
            double w = workspace.ActualWidth, h = workspace.ActualHeight, scale, x, y;
            HomePose(w, h, out scale, out x, out y);
            photoMesh.Positions = Positions(photoPoints, scale, x, y, 0);
            maskMesh.Positions = Positions(maskPoints, scale, x, y, 1);
            // front changes at the start of an animation, so the slot takes its destination size
            // at once. The matrices below make up for that.
            double width = front ? frontRect.Width : HomeWidth, height = front ? frontRect.Height : HomeHeight;
            poseSlot.Width = width; poseSlot.Height = height;
            // Rescales homeMatrix so that it maps a slot of this size onto the same home area.
            // When the width and height equal HomeWidth and HomeHeight, it is homeMatrix
            // unchanged.
            Matrix home = new Matrix(homeMatrix.M11 * HomeWidth / width, homeMatrix.M12 * HomeWidth / width,
                homeMatrix.M21 * HomeHeight / height, homeMatrix.M22 * HomeHeight / height,
                homeMatrix.OffsetX, homeMatrix.OffsetY);
            // Stretches the slot to frontRect's size and moves it to frontRect's corner. When the
            // slot already has that size, the scale is 1.
            Matrix frontPose = new Matrix(frontRect.Width / width, 0, 0, frontRect.Height / height, frontRect.X, frontRect.Y);
            // Blends each matrix element linearly by progress, rather than interpolating rotation
            // and scale separately.
            Matrix result = new Matrix(Blend(home.M11, frontPose.M11), Blend(home.M12, frontPose.M12),
                Blend(home.M21, frontPose.M21), Blend(home.M22, frontPose.M22), Blend(home.OffsetX, frontPose.OffsetX), Blend(home.OffsetY, frontPose.OffsetY));
            poseSlot.RenderTransform = new MatrixTransform(result);
        }
        /// <summary>
        /// Returns from at progress 0, to at 1, and a linear mix in between.
        /// </summary>
        private double Blend(double from, double to) { return from + (to - from) * progress; }
        private Point3DCollection Positions(Point[] points, double scale, double x, double y, double z)
        {
            Point3DCollection result = new Point3DCollection(points.Length);
            foreach (Point point in points)
            {
                // Projective division with h8 = 1. For a point where the denominator is 1, the
                // result is just the affine part.
                double denominator = homography[6] * point.X + homography[7] * point.Y + 1;
                double screenX = (homography[0] * point.X + homography[1] * point.Y + homography[2]) / denominator;
                double screenY = (homography[3] * point.X + homography[4] * point.Y + homography[5]) / denominator;
                // Each vertex moves from its scaled photo position to its warped screen position.
                // Y is negated because screen Y grows downward while the camera's up is +Y.
                result.Add(new Point3D(Blend(x + point.X * scale, screenX), -Blend(y + point.Y * scale, screenY), z));
            }
            return result;
        }
        /// <summary>
        /// Finds the homography that sends four source points to four target points. It sets up
        /// eight linear equations, one X and one Y row per pair, and solves them by Gauss-Jordan
        /// elimination with partial pivoting on an 8×9 augmented matrix. It throws when a pivot is
        /// below 1e-10, as with degenerate corners such as three collinear points.
        /// </summary>
        private static double[] Solve(Point[] source, Point[] target)
        {
            double[,] m = new double[8, 9];
            for (int i = 0; i < 4; i++)
            {
                double x = source[i].X, y = source[i].Y, X = target[i].X, Y = target[i].Y;
                int row = i * 2;
                // The rows encode h0x + h1y + h2 − X(h6x + h7y) = X, and the same for Y with h3 to
                // h5.
                m[row, 0] = x; m[row, 1] = y; m[row, 2] = 1; m[row, 6] = -X * x; m[row, 7] = -X * y; m[row, 8] = X;
                m[row + 1, 3] = x; m[row + 1, 4] = y; m[row + 1, 5] = 1; m[row + 1, 6] = -Y * x; m[row + 1, 7] = -Y * y; m[row + 1, 8] = Y;
            }
            for (int col = 0; col < 8; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 8; row++) if (Math.Abs(m[row, col]) > Math.Abs(m[pivot, col])) pivot = row;
                if (Math.Abs(m[pivot, col]) < 1e-10) throw new InvalidOperationException("Het kassascherm kan niet worden uitgelijnd.");
                // Swapping from column col onward is enough, because earlier columns are already
                // zero in both rows.
                for (int k = col; k <= 8; k++) { double temp = m[col, k]; m[col, k] = m[pivot, k]; m[pivot, k] = temp; }
                double pivotValue = m[col, col];
                for (int k = col; k <= 8; k++) m[col, k] /= pivotValue;
                // Clears this column in every other row, above and below. Afterwards the left 8×8
                // block is the identity and column 8 holds the solution.
                for (int row = 0; row < 8; row++)
                {
                    if (row == col) continue; double factor = m[row, col];
                    for (int k = col; k <= 8; k++) m[row, k] -= factor * m[col, k];
                }
            }
            double[] result = new double[8]; for (int i = 0; i < 8; i++) result[i] = m[i, 8]; return result;
        }
        public void Dispose()
        {
            // Sets disposed so any later resize event does nothing, then detaches the frame
            // handler and the resize handler.
            disposed = true; Stop(); workspace.SizeChanged -= Resize;
        }
    }
}
