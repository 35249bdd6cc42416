using System;
using Microsoft.Xna.Framework;
using UnleashedEngine2D.ScreenManager;

namespace UnleashedEngine2D.Helpers
{
    public static class Util
    {
        /// <summary>
        /// Returns a string representation of Version using the same system used in the game
        /// </summary>
        public static string GetTransformedVersionNumber(Version v)
        {
            // The Build field counts days from 1 January 2000 and Revision counts two-second steps
            // from midnight; rebuilding that time lets the version read as a calendar date and
            // clock time.
            DateTime lastCompileTime = new DateTime(2000, 1, 1, 0, 0, 0, 0);
            lastCompileTime = lastCompileTime.AddDays(v.Build);
            lastCompileTime = lastCompileTime.AddSeconds(v.Revision * 2);

            // Parts are not zero-padded, so 1 January 2010 gives "201011" and 3:05:09 gives "359";
            // different dates can format the same way.
            string build = String.Format("{0}{1}{2}", lastCompileTime.Year, lastCompileTime.Month, lastCompileTime.Day);

            string revision = String.Format("{0}{1}{2}", lastCompileTime.Hour, lastCompileTime.Minute, lastCompileTime.Second);
            return String.Format("v.{0}.{1}.{2}.{3}", v.Major, v.Minor, build, revision);
        }

        /// <summary>
        /// Only X and Z are used, so this gives the signed angle between the two vectors seen from
        /// above, with height ignored.
        /// </summary>
        public static float FindAngleBetweenTwoVectors(Vector3 vOne, Vector3 vTwo)
        {
            return FindAngleBetweenTwoVectors(new Vector2(vOne.X, vOne.Z), new Vector2(vTwo.X, vTwo.Z));
        }


        /// <summary>
        /// Returns the signed angle in radians between the two directions, in the range minus Pi to
        /// Pi; the sign comes from Signal.
        /// </summary>
        public static float FindAngleBetweenTwoVectors(Vector2 v1, Vector2 v2)
        {
            // The parameters are copies, so normalizing here leaves the caller's vectors
            // unchanged.
            v1.Normalize();
            v2.Normalize();
            float angle;
            float dot = Vector2.Dot(v1, v2);
            if (dot < -1)
            {
                // Measurement error can sometimes cause the dot product to be -1.0001 which
                // causes Acos to return NaN so we need to keep the range of dot between -1 and 1.
                dot = -1;
            }
            else if (dot > 1)
            {
                dot = 1;
            }

            angle = (float)Math.Acos((double)dot);



            // Angles below 0.0001 radians count as equal directions and return exactly zero
            // instead of a tiny signed value.
            if (Math.Abs(angle) < 0.0001)
            {
                // Overlapping so angle is 0
                return 0.0f;
            }
            else
            {
                // find cross product between the two normalized vectors to determine
                // which direction we want to turn (CW or CCW).  The Cross product will return
                // a positive number if the target is CW so we'll multiplying by the sign of
                // the XY of the cross product because with our XZ & XY Angles pos is counter clockwise
                // and we want to return the signed angle between the two vectors.
                angle *= Util.Signal(v1, v2);
            }


            return angle;
        }



        /// <summary>
        /// Leaves a zero vector as it is instead of dividing by zero, which would fill it with NaN.
        /// </summary>
        public static void NormalizeSafe(ref Vector3 vec)
        {
            float mag = vec.X * vec.X + vec.Y * vec.Y + vec.Z * vec.Z;
            if (mag != 0)
            {
                float imag = 1.0f / ((float)Math.Sqrt((double)mag));
                vec.X *= imag;
                vec.Y *= imag;
                vec.Z *= imag;

            }
        }

        public static Vector3 NormalizeSafe(Vector3 vec)
        {
            float mag = vec.X * vec.X + vec.Y * vec.Y + vec.Z * vec.Z;
            if (mag != 0)
            {
                float imag = 1.0f / ((float)Math.Sqrt((double)mag));
                vec.X *= imag;
                vec.Y *= imag;
                vec.Z *= imag;

            }

            return vec;
        }

        public static void NormalizeSafe(ref Vector2 vec)
        {
            float mag = vec.X * vec.X + vec.Y * vec.Y;
            if (mag != 0)
            {
                float imag = 1.0f / ((float)Math.Sqrt((double)mag));
                vec.X *= imag;
                vec.Y *= imag;
            }
        }

        public static Vector2 NormalizeSafe(Vector2 vec)
        {
            float mag = vec.X * vec.X + vec.Y * vec.Y;
            if (mag != 0)
            {
                float imag = 1.0f / ((float)Math.Sqrt((double)mag));
                vec.X *= imag;
                vec.Y *= imag;
            }

            return vec;
        }

        /// <summary>
        /// Sign of the 2D cross product; a zero cross product, from parallel or opposite vectors,
        /// gives -1.
        /// </summary>
        private static int Signal(Vector2 v1, Vector2 v2)
        {
            float theSignal = (v1.Y) * (v2.X) - (v2.Y) * (v1.X);

            return (theSignal > 0) ? 1 : -1;
        }

        /// <summary>
        /// Measures two angles from the X/Y and Z/Y component pairs, each passed into the XZ
        /// overload with Y placed in the Z slot.
        /// </summary>
        public static Angles FindAngleXZBetweenTwoVectors(Vector3 vOne, Vector3 vTwo)
        {
            Angles angles;
            angles.angleX = FindAngleBetweenTwoVectors(new Vector3(vOne.X, 0.0f, vOne.Y), new Vector3(vTwo.X, 0.0f, vTwo.Y));
            angles.angleZ = FindAngleBetweenTwoVectors(new Vector3(vOne.Z, 0.0f, vOne.Y), new Vector3(vTwo.Z, 0.0f, vTwo.Y));

            return angles;
        }

        /// <summary>
        /// Returns currentAngle turned toward faceThis by at most turnSpeed radians, wrapped into
        /// the range minus Pi to Pi.
        /// </summary>
        public static float TurnToFace(Vector2 position, Vector2 faceThis, float currentAngle, float turnSpeed)
        {
            // Consider this diagram:
            //         C    B
            //         *   *
            //         |  /
            //         | / 
            //         |/ 
            //     *---+
            //     A   D
            // We wish to determine the angle that we need to turn in order to face
            // point B.  To do this, we can use the arctangent function to get the angles
            // for triangles ACB and ADB, and then subtract to find CAD.

            float x = faceThis.X - position.X;
            // Wrapping the difference makes the turn take the short way round, for example from
            // 170 to -170 degrees through 20 degrees, not 340.
            float y = faceThis.Y - position.Y;

            // Calculate the angle to the target.
            float treeAngle = (float)Math.Atan2((double)y, (double)x);

            // Wrap the angle delta around the ±180 degree point.
            float deltaAngle = WrapAngle(treeAngle - currentAngle);

            // Limit amount of turning to turnSpeed.
            deltaAngle = MathHelper.Clamp(deltaAngle, -turnSpeed, +turnSpeed);

            // Return the new angle.
            return (WrapAngle(currentAngle + deltaAngle));
        }

        /// <summary>
        /// Takes an angle between positive and negative PI.
        /// </summary>
        private static float WrapAngle(float radians)
        {
            // Loops instead of doing a single step, so any input several turns out of range is
            // still brought into the range minus Pi to Pi.
            while (radians < -MathHelper.Pi)
            {
                radians += MathHelper.TwoPi;
            }
            while (radians > MathHelper.Pi)
            {
                radians -= MathHelper.TwoPi;
            }
            return radians;
        }


        /// <summary>
        /// On ties the later component wins, so (1, 1, 0) returns Y and (2, 0, 2) returns Z.
        /// </summary>
        public static float MaxComponent(Vector3 vec)
        {
            if (vec.X > vec.Y)
            {
                if (vec.X > vec.Z)
                {
                    return vec.X;
                }
                else
                {
                    return vec.Z;
                }
            }
            else
            {
                if (vec.Y > vec.Z)
                {
                    return vec.Y;
                }
            }

            return vec.Z;

        }

        /// <summary>
        /// Reads the int as packed ARGB, alpha in the top byte; 0x80FF0000 gives red at half alpha.
        /// </summary>
        public static Color Int32ToColor(int color)
        {
            byte a = (byte)((color & 0xFF000000L) >> 24);
            byte r = (byte)((color & 0x00FF0000) >> 16);
            byte g = (byte)((color & 0x0000FF00) >> 8);
            byte b = (byte)(color & 0x000000FF);

            Color c = new Color(r, g, b, a);

            return c;
        }

        public static int CountStringOccurrences(string text, string pattern)
        {
            // Loop through all instances of the string 'text'.
            int count = 0;
            int i = 0;
            // Each match is skipped whole, so overlapping matches are not counted: "aaaa" holds
            // "aa" twice. An empty pattern makes the index stop moving, so the loop never ends.
            while ((i = text.IndexOf(pattern, i)) != -1)
            {
                i += pattern.Length;
                count++;
            }
            return count;
        }

        public static Vector2 ConvertViewportToScreenPosition(Vector2 input)
        {
            // Moves viewport coordinates into scene space and then scales from virtual to real
            // resolution.
            return new Vector2((input.X + UnleashedEngine.Instance.GetSceneManager().ViewportPosition.X) * UeScreenManager.RealVirtualResolutionRatio.X,
                (input.Y + UnleashedEngine.Instance.GetSceneManager().ViewportPosition.Y) * UeScreenManager.RealVirtualResolutionRatio.Y);
        }


        /// <summary>
        /// One shared generator, so calls made close together don't repeat the same time-seeded
        /// sequence.
        /// </summary>
        private static readonly Random mRandom = new Random();

        /// <summary>
        /// Returns a int random value between the specified range. An wrapped version of a Random object.
        /// </summary>
        public static int RandomBetween(int v1, int v2)
        {
            // The upper bound v2 is exclusive: RandomBetween(0, 3) returns 0, 1 or 2.
            return mRandom.Next(v1, v2);
        }

        /// <summary>
        /// Returns a float random value between the specified range.
        /// </summary>
        public static float RandomBetweenF(float min, float max)
        {
            // Uniform in [min, max); if max is less than min the range is simply reversed.
            return(min + (float)mRandom.NextDouble() * (max - min));
        }


        /// <summary>
        /// Rotates this vector around origin
        /// </summary>
        /// <param name="point">point to rotate</param>
        /// <param name="origin">rotation point</param>
        /// <param name="rotation">rotation angle (radians)</param>
        /// <returns>rotated vector</returns>
        public static Vector2 RotateAboutOrigin(Vector2 point, Vector2 origin, float rotation)
        {
            Vector2 rotatedVector;
            RotateAboutOrigin(ref point, ref origin, rotation, out rotatedVector);
            return rotatedVector;
        }


        /// <summary>
        /// Rotates this vector around origin
        /// </summary>
        /// <param name="point">point to rotate</param>
        /// <param name="origin">rotation point vector</param>
        /// <param name="rotation">rotation angle (radians)</param>
        /// <param name="rotatedVector">rotated vector</param>
        public static void RotateAboutOrigin(ref Vector2 point, ref Vector2 origin, float rotation, out Vector2 rotatedVector)
        {
            // Rotates the offset from origin by changing its polar angle while keeping its length.
            Vector2 dir = point - origin;
            if (dir == Vector2.Zero) { rotatedVector = point; }
            float theta = (float)Math.Atan2(dir.Y, dir.X);
            theta += rotation;
            dir = dir.Length() * new Vector2((float)Math.Cos(theta), (float)Math.Sin(theta));
            Vector2.Add(ref dir, ref origin, out rotatedVector);
        }
    }
}
