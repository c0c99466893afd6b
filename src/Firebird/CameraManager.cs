/*
 * Keeps a 3D camera that looks straight down the Z axis at the game plane and builds the matrices
 * for drawing and for mapping world points to the screen. Three positions cooperate: rootPosition
 * is the rest point, targetPosition is where the camera heads, and position steps toward the
 * target each Update. Shaking picks a new random target around the root each time the camera
 * reaches the old one. Zooming adds an eased offset toward a chosen point. Update advances both
 * timers, moves the camera, blends the zoom, then rebuilds every matrix.
 */
using Microsoft.Xna.Framework;
using System;

namespace Firebird
{
    public class CameraManager
    {
        /// <summary>
        /// Distance moved per Update toward targetPosition. Any gap under 100 is crossed in one
        /// step, and the overshoot check then snaps the camera onto the target.
        /// </summary>
        const float speed = 100;
        private Vector3 position;
        private Vector3 rootPosition;
        float depth = 50;
        public float aspectRatio;
        public Matrix Projection;
        public Matrix MouseUnprojection;
        public Matrix View;
        public Matrix ViewProjection;
        public Vector2 cameraSize;

        private Vector3 targetPosition;
        private float shakeIntensity;
        private TimeSpan shakeTime;
        private TimeSpan shakeTotal;

        private Vector3 zoomOffset;
        private Vector3 zoomTarget;
        private TimeSpan zoomDuration;
        private TimeSpan nextDuration;
        private TimeSpan zoomTimeLeft;

        /// <summary>
        /// Setting the position also resets root and target, which ends any movement in progress
        /// and recentres the shake.
        /// </summary>
        public Vector3 Position
        {
            get { return position; }
            set
            {
                position = value;
                rootPosition = value;
                targetPosition = value;
                SetDefaultMatrices();
            }
        }

        public CameraManager(int width, int height)
        {
            position = new Vector3(0, 0, depth);
            rootPosition = targetPosition = position;
            // The cast keeps the division in floating point; for example, 1280 by 720 gives about
            // 1.78.
            aspectRatio = (float)width / height;
            cameraSize = new Vector2(width, height);
            SetDefaultMatrices();
        }

        /// <summary>
        /// The signature matches EventHandler so the method can be subscribed to an event. Position
        /// and target are left alone, but with shakeTime zero the next snap sends the target back
        /// to the root.
        /// </summary>
        public void Reset(object sender, EventArgs args)
        {
            zoomDuration = TimeSpan.Zero;
            zoomTimeLeft = TimeSpan.Zero;
            zoomTarget = Vector3.Zero;
            zoomOffset = Vector3.Zero;
            shakeTime = TimeSpan.Zero;
            SetDefaultMatrices();
        }

        public void SetDefaultMatrices()
        {

            Vector3 eye = position + zoomOffset;
            Projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1, 800);
            // Looking at the point with the same X and Y on z = 0 keeps the view pointing straight
            // down -Z.
            View = Matrix.CreateLookAt(eye, new Vector3(eye.X, eye.Y, 0), Vector3.Up);
            ViewProjection = View * Projection;
            // A far plane at distance eye.Z lies exactly on the z = 0 plane. A screen point at
            // depth 1 unprojected with MouseUnprojection therefore lands on the game plane.
            Matrix Billboard = View * Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, 1, eye.Z);
            Matrix.Invert(ref Billboard, out MouseUnprojection);
        }

        public void Project(Vector2 coord, out Vector2 position)
        {
            Vector4 result;
            ProjectToScreen(new Vector4(coord, 0, 1), out result);
            position = new Vector2(result.X, result.Y);
        }
        public void Project(Vector3 coord, out Vector2 position)
        {
            Vector4 result;
            ProjectToScreen(new Vector4(coord, 1), out result);
            position = new Vector2(result.X, result.Y);
        }
        public void Project(Vector4 coord, out Vector2 position)
        {
            Vector4 result;
            ProjectToScreen(coord, out result);
            position = new Vector2(result.X, result.Y);
        }
        public void Project(Vector2 coord, out Vector3 position)
        {
            Vector4 result;
            ProjectToScreen(new Vector4(coord, 0, 1), out result);
            position = new Vector3(result.X, result.Y, result.Z);
        }
        public void Project(Vector3 coord, out Vector3 position)
        {
            Vector4 result;
            ProjectToScreen(new Vector4(coord, 1), out result);
            position = new Vector3(result.X, result.Y, result.Z);
        }
        /// <summary>
        /// Maps a world point to screen pixels. It transforms by ViewProjection and divides by W.
        /// It then scales X from -1..1 to 0..width and flips Y so +1 is the top. For example, (0,0)
        /// after the divide lands at the screen centre.
        /// </summary>
        public void ProjectToScreen(Vector4 coord, out Vector4 position)
        {
            Vector4.Transform(ref coord, ref ViewProjection, out position);
            position /= position.W;
            position.X = (position.X + 1) / 2 * cameraSize.X;
            position.Y = (-position.Y + 1) / 2 * cameraSize.Y;
        }

        public void Update(GameTime gameTime)
        {
            if (shakeTime > TimeSpan.Zero)
            {
                shakeTime -= gameTime.ElapsedGameTime;
                if (shakeTime < TimeSpan.Zero)
                {
                    shakeTime = TimeSpan.Zero;
                }
            }

            if (zoomTimeLeft > TimeSpan.Zero)
            {
                zoomTimeLeft -= gameTime.ElapsedGameTime;
                if (zoomTimeLeft < TimeSpan.Zero)
                {
                    zoomTimeLeft = TimeSpan.Zero;
                }
            }

            if (position != targetPosition)
            {
                float oldX = Math.Sign(targetPosition.X - this.position.X);
                float oldY = Math.Sign(targetPosition.Y - this.position.Y);
                float oldZ = Math.Sign(targetPosition.Z - this.position.Z);
                position += Vector3.Normalize(targetPosition - this.position) * speed;
                // A sign change on any axis means the step passed the target. The camera then
                // snaps to the target and picks the next shake point.
                if (oldX != Math.Sign(targetPosition.X - this.position.X) || oldY != Math.Sign(targetPosition.Y - this.position.Y) || oldZ != Math.Sign(targetPosition.Z - this.position.Z))
                {
                    position = targetPosition;
                    ShakeTarget();
                }
            }

            if (zoomTimeLeft > TimeSpan.Zero)
            {
                // t is the elapsed fraction and tNext the remaining one, so they always sum to 1.
                float t = (float)((zoomDuration - zoomTimeLeft).TotalSeconds / zoomDuration.TotalSeconds);

                float tNext = (float)(zoomTimeLeft.TotalSeconds / zoomDuration.TotalSeconds);

                float rootMix, zoomMix;

                // Piecewise quadratic ease: zoomMix is 2t² in the first half and 1 − 2(1−t)² in
                // the second. For example, t 0.25 gives 0.125, t 0.5 gives 0.5, and t 0.75 gives
                // 0.875.
                if (t > tNext)
                {
                    rootMix = (4 * tNext * tNext) / 2;
                    zoomMix = 1 - rootMix;
                }
                else
                {
                    zoomMix = (4 * t * t) / 2;
                    rootMix = 1 - zoomMix;
                }

                // Stored relative to the root so SetDefaultMatrices can add it to position. Once
                // the timer reaches zero this block stops running, and the last offset stays until
                // Reset.
                zoomOffset = zoomTarget * zoomMix + rootPosition * rootMix - rootPosition;
            }

            SetDefaultMatrices();
        }

        private void ShakeTarget()
        {
            float angle = (float)(Game1.random.NextDouble() * Math.PI * 2);
            // The radius shrinks linearly with the remaining shake time. For example, intensity 10
            // halfway through gives 5. Once shakeTime is zero the target is the root itself, which
            // ends the shake.
            float time = (float)(shakeTime.TotalSeconds / shakeTotal.TotalSeconds);
            targetPosition = new Vector3(rootPosition.X + (float)Math.Cos(angle) * shakeIntensity * time,
                                        rootPosition.Y + (float)Math.Sin(angle) * shakeIntensity * time, rootPosition.Z);
        }

        public void Shake(float intensity, TimeSpan duration)
        {
            shakeIntensity = intensity;
            shakeTime = duration;
            shakeTotal = duration;
            ShakeTarget();
        }

        public void ZoomIn(Vector3 target, TimeSpan duration, TimeSpan nextduration)
        {
            if (!target.Equals(Vector3.Zero))
            {
                // The camera stops 25 units in front of the target along Z. A zero target is
                // ignored, leaving any current zoom unchanged.
                zoomTarget = target + new Vector3(0, 0, 25);
                zoomDuration = duration;
                zoomTimeLeft = zoomDuration;
                this.nextDuration = nextduration;
            }
        }

        public bool ZoomNext
        {
            // Becomes true once the elapsed zoom time reaches nextduration.
            get { return zoomDuration - zoomTimeLeft >= nextDuration; }
        }

        public bool ZoomDone
        {
            // Also true before any zoom starts, since the timer begins at zero.
            get { return zoomTimeLeft == TimeSpan.Zero; }
        }
    }
}
