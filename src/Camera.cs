/*
 * Holds per-player camera view state plus a shared set of projection matrices and viewports for a
 * 1280x720 screen split into one, two or four regions. The static constructor builds every
 * perspective matrix and viewport once. setOrthographicProjectionMatrices must run before the
 * orthographic matrices are read, since they keep their default value until then. The public
 * static activeCameras count decides which matrix getProjection returns and which screen region
 * getViewport returns. Each instance keeps position, target and up, and rebuilds its view matrix
 * whenever the setView methods change one of them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace AvatarGrandPrix2
{
    public class Camera : GameComponent
    {
        private Game game;

        /// <summary>
        /// getProjection treats only exactly 2 as split screen, so any other value uses the
        /// full-width aspect. getViewport gives the full screen for 1, halves for 2, and quarters
        /// for any other value, including 0 or 3.
        /// </summary>
        public static int activeCameras = 0;// Number of active cameras. This determines the projection matrix and the viewport parameters.

        // Used for split screen (within two- or four-player games)
        public Vector3 position = Vector3.Zero;
        public Vector3 target = Vector3.Forward;
        public Vector3 up = Vector3.Up;
        /// <summary>
        /// Built from the same defaults as the three fields above, so an instance has a consistent
        /// view matrix before any setView call.
        /// </summary>
        public Matrix view = Matrix.CreateLookAt(Vector3.Zero, Vector3.Forward, Vector3.Up);
        public static Matrix wideScreenProjection, twoPlayerSplitScreenProjection;
        public static Matrix wideScreenWideFOVProjection, twoPlayerSplitScreenWideFOVProjection;
        public static Matrix orthographicProjection;
        public static Matrix wideScreenMirrorProjection, twoPlayerSplitScreenMirrorProjection;
        public static Matrix wideScreenWideFOVMirrorProjection, twoPlayerSplitScreenWideFOVMirrorProjection;
        public static Matrix orthographicMirrorProjection;

        public static float orthographicWidth;

        private int index;
        public static Viewport fullScreenViewport, topViewport, bottomViewport, topLeftViewport, topRightViewport, bottomLeftViewport, bottomRightViewport;
        public static Viewport fullScreenViewportSafe, topViewportSafe, bottomViewportSafe, topLeftViewportSafe, topRightViewportSafe, bottomLeftViewportSafe, bottomRightViewportSafe;

        public enum ProjectionMode
        {
            Normal,
            WideFieldOfView,
            Orthographic
        };

        public Camera(Game game, int index)
            : base(game)
        {
            this.game = game;

            this.index = index;
        }

        static Camera()
        {
            // Each matrix uses near plane 0.05 and far plane 100. The two-player aspect is
            // 1280/360 ≈ 3.56 rather than 1280/720 ≈ 1.78, because each two-player viewport is
            // full width but half height.
            wideScreenProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1280f / 720f, 0.05f, 100f);
            twoPlayerSplitScreenProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1280f / 360f, 0.05f, 100f);
            wideScreenWideFOVProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1280f / 720f, 0.05f, 100f);
            twoPlayerSplitScreenWideFOVProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1280f / 360f, 0.05f, 100f);

            // A negative aspect ratio negates the horizontal scale of the matrix, so these render
            // a left-right mirrored image. For example, 1280/-720 ≈ -1.78.
            wideScreenMirrorProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1280f / -720f, 0.05f, 100f);
            twoPlayerSplitScreenMirrorProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver4, 1280f / -360f, 0.05f, 100f);
            wideScreenWideFOVMirrorProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1280f / -720f, 0.05f, 100f);
            twoPlayerSplitScreenWideFOVMirrorProjection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1280f / -360f, 0.05f, 100f);

            fullScreenViewport.X = 0;
            fullScreenViewport.Y = 0;
            fullScreenViewport.Width = 1280;
            fullScreenViewport.Height = 720;
            fullScreenViewport.MinDepth = 0f;
            fullScreenViewport.MaxDepth = 1f;

            // Halving 720 gives 360, so the top region covers rows 0–359 and the bottom region
            // starts at Y 360.
            topViewport = fullScreenViewport;
            topViewport.Height /= 2;
            bottomViewport = topViewport;
            bottomViewport.Y = topViewport.Height;

            // Quarters are 640x360. The right-hand ones start at X 640, and the bottom ones take Y
            // from their own height, which is 360.
            topLeftViewport = topViewport;
            topLeftViewport.Width /= 2;
            topRightViewport = topViewport;
            topRightViewport.X = 640;
            topRightViewport.Width /= 2;

            bottomLeftViewport = topLeftViewport;
            bottomLeftViewport.Y = bottomLeftViewport.Height;
            bottomRightViewport = topRightViewport;
            bottomRightViewport.Y = bottomRightViewport.Height;

            // Inset by 10% on every side: 128 is a tenth of 1280 and 72 a tenth of 720, leaving an
            // 80% area of 1024x576.
            fullScreenViewportSafe.X = 128;
            fullScreenViewportSafe.Y = 72;
            fullScreenViewportSafe.Width = 1024;
            fullScreenViewportSafe.Height = 576;
            fullScreenViewportSafe.MinDepth = 0f;
            fullScreenViewportSafe.MaxDepth = 1f;

            topViewportSafe = fullScreenViewportSafe;
            topViewportSafe.Height /= 2;
            bottomViewportSafe = topViewportSafe;
            // The top safe half is 1024x288 at Y 72. Placing the bottom one at Y 360 makes it end
            // at 648, which is the safe area's bottom edge (72 + 576).
            bottomViewportSafe.Y = 360;

            topLeftViewportSafe = topViewportSafe;
            topLeftViewportSafe.Width /= 2;
            topRightViewportSafe = topViewportSafe;
            // Half of 1024 is 512, so the right safe quarter spans X 640–1151 and ends at the safe
            // area's right edge (128 + 1024).
            topRightViewportSafe.X = 640;
            topRightViewportSafe.Width /= 2;

            bottomLeftViewportSafe = topLeftViewportSafe;
            bottomLeftViewportSafe.Y = 360;
            bottomRightViewportSafe = topRightViewportSafe;
            bottomRightViewportSafe.Y = 360;
        }
        public static void setOrthographicProjectionMatrices(float width)
        {
            orthographicWidth = width;
            // The height is 0.5625 (720/1280) times the width, so the volume keeps a 16:9 shape.
            // For example, width 32 gives height 18.
            orthographicProjection = Matrix.CreateOrthographic(width, 0.5625f * width, 0.1f, 100f);
            // The negative height flips the vertical axis, unlike the perspective mirrors, which
            // flip the horizontal axis.
            orthographicMirrorProjection = Matrix.CreateOrthographic(width, 0.5625f * -width, 0.1f, 100f);
        }

        /// <summary>
        /// The mirror flag picks the matrix family first, then the mode. Any mode other than
        /// Orthographic or WideFieldOfView falls through to the Normal matrices.
        /// </summary>
        public static Matrix getProjection(ProjectionMode projectionMode, bool mirror)
        {
            if (!mirror)
            {
                if (projectionMode == ProjectionMode.Orthographic) return orthographicProjection;
                else if (projectionMode == ProjectionMode.WideFieldOfView)
                {
                    if (activeCameras != 2) return wideScreenWideFOVProjection;
                    else return twoPlayerSplitScreenWideFOVProjection;
                }
                else
                {
                    if (activeCameras != 2) return wideScreenProjection;
                    else return twoPlayerSplitScreenProjection;
                }
            }
            else
            {
                if (projectionMode == ProjectionMode.Orthographic) return orthographicMirrorProjection;
                else if (projectionMode == ProjectionMode.WideFieldOfView)
                {
                    if (activeCameras != 2) return wideScreenWideFOVMirrorProjection;
                    else return twoPlayerSplitScreenWideFOVMirrorProjection;
                }
                else
                {
                    if (activeCameras != 2) return wideScreenMirrorProjection;
                    else return twoPlayerSplitScreenMirrorProjection;
                }
            }
        }

        /// <summary>
        /// Index 0 always maps to the top or top-left region. With two cameras any other index
        /// gives the bottom half, and with four any index of 3 or more gives the bottom-right
        /// quarter.
        /// </summary>
        public static Viewport getViewport(int index)
        {
            if (activeCameras == 1) return fullScreenViewport;
            else if (activeCameras == 2)
            {
                if (index == 0) return topViewport;
                else return bottomViewport;
            }
            else
            {
                if (index == 0) return topLeftViewport;
                else if (index == 1) return topRightViewport;
                else if (index == 2) return bottomLeftViewport;
                else return bottomRightViewport;
            }
        }

        // Used for split screen (within two- or four-player games)
        public void setView(Vector3 position, Vector3 target)
        {
            setView(position, target, Vector3.Up);
        }

        // Used for split screen (within two- or four-player games)
        public void setView(Vector3 position, Vector3 target, Vector3 up)
        {
            // All three parts are stored so the single-field setters below can rebuild the view
            // from the current values.
            this.position = position;
            this.target = target;
            this.up = up;

            view = Matrix.CreateLookAt(position, target, up);
        }

        public void setViewPosition(Vector3 position)
        {
            this.position = position;

            // Target and up stay as they were. The look-at matrix is only well formed while
            // position differs from target and the viewing direction is not parallel to up.
            view = Matrix.CreateLookAt(position, target, up);
        }

        public void setViewTarget(Vector3 target)
        {
            this.target = target;

            // The same rebuild as setViewPosition, keeping the current position and up.
            view = Matrix.CreateLookAt(position, target, up);
        }
    }
}
