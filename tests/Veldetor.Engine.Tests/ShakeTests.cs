/*
 * Unit tests for the Shake and ContinuosShake camera offsets, run without the engine. Each test
 * builds its expected offset by hand, as an amplitude times the sine of elapsed time × frequency ×
 * taper, times the taper again. The offsets are checked against the camera's forward, right and up
 * axes.
 */
using System;
using Microsoft.Xna.Framework;
using Xunit;

namespace Veldetor.Engine.Tests
{
    public class ShakeTests
    {
        /// <summary>
        /// 3a² - 2a³, a smooth taper from 0 at a = 0 to 1 at a = 1.
        /// </summary>
        private static float Hermite(float a) { return a * a * (3f - 2f * a); }

        [Fact]
        public void ShakeMovesAlongCameraAxesTapersAndEnds()
        {
            Shake shake = new Shake();
            shake.Init(2f);
            shake.RotAmplitude = Vector3.Zero;
            shake.FOVAmplitude = 0f;
            shake.LocAmplitude = new Vector3(3, 7, 5);
            Quaternion rot = Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.PiOver2);
            Vector3 loc = Vector3.Zero;
            float fov = 1f;

            // Update returns false while the shake is still running. After 0.5 s of a 2 s shake,
            // the taper is Hermite(1.5 / 2).
            Assert.False(shake.Update(ref loc, ref rot, ref fov, 0.5f));

            float alpha = Hermite(1.5f / 2f);
            // Rotating a quarter turn about Up gives forward -X, right -Z and up +Y. The X, Y and
            // Z amplitudes 3, 7 and 5 act along these axes at frequencies 1, 10 and 20.
            Vector3 f = new Vector3(-1, 0, 0), r = new Vector3(0, 0, -1), u = Vector3.Up;
            Vector3 expected = 3 * (float)Math.Sin(0.5f * 1 * alpha) * alpha * f
                             + 7 * (float)Math.Sin(0.5f * 10 * alpha) * alpha * r
                             + 5 * (float)Math.Sin(0.5f * 20 * alpha) * alpha * u;
            Assert.True(Vector3.Distance(expected, loc) < 1e-4f, loc + " vs " + expected);
            // With FOVAmplitude at 0, the field of view is left at 1.
            Assert.Equal(1f, fov);

            Assert.False(shake.Update(ref loc, ref rot, ref fov, 1.0f));
            // Elapsed time reaches 0.5 + 1.0 + 0.6 = 2.1 s, past the 2 s set by Init, so Update
            // returns true. Later updates leave the location unchanged.
            Assert.True(shake.Update(ref loc, ref rot, ref fov, 0.6f));
            Vector3 ended = loc;
            Assert.True(shake.Update(ref loc, ref rot, ref fov, 0.1f));
            Assert.Equal(ended, loc);
        }

        [Fact]
        public void ShakeTurnsYawPitchRollAndFov()
        {
            Shake shake = new Shake();
            shake.LocAmplitude = Vector3.Zero;
            shake.RotAmplitude = new Vector3(0.1f, 0.2f, 0.3f);
            shake.RotFrequency = new Vector3(1, 2, 3);
            shake.FOVAmplitude = 0.4f;
            shake.FOVFrequency = 4f;
            Quaternion rot = Quaternion.CreateFromYawPitchRoll(0.3f, 0.2f, 0f);
            Vector3 loc = new Vector3(1, 2, 3);
            float fov = 1f;

            shake.Update(ref loc, ref rot, ref fov, 0.5f);

            // A fresh Shake without Init gives the same taper after 0.5 s as the 2-second shake in
            // the previous test.
            float a = Hermite(0.75f);
            // The rotation offsets are added to the starting yaw 0.3 and pitch 0.2, and to a roll
            // of 0, at frequencies 1, 2 and 3.
            Quaternion expected = Quaternion.CreateFromYawPitchRoll(
                0.3f + 0.1f * (float)Math.Sin(0.5f * 1 * a) * a,
                0.2f + 0.2f * (float)Math.Sin(0.5f * 2 * a) * a,
                0.3f * (float)Math.Sin(0.5f * 3 * a) * a);
            Assert.True(Math.Abs(Quaternion.Dot(expected, rot)) > 0.99999f);
            Assert.Equal(new Vector3(1, 2, 3), loc);
            Assert.Equal(1f + a * 0.4f * (float)Math.Sin(0.5f * 4 * a), fov, 5);
        }

        [Fact]
        public void ContinuosShakeFollowsItsFade()
        {
            ContinuosShake shake = new ContinuosShake();
            shake.RotAmplitude = Vector3.Zero;
            shake.FOVAmplitude = 0f;
            shake.LocAmplitude = new Vector3(0, 0, 4);
            shake.ShakePct = 0f;
            Quaternion rot = Quaternion.Identity;
            Vector3 loc = Vector3.Zero;
            float fov = 1f;

            // With ShakePct at 0, the continuous shake adds no offset and does not report that it
            // has ended.
            Assert.False(shake.Update(ref loc, ref rot, ref fov, 0.25f));
            shake.FadeIn();
            // The first step after FadeIn raises ShakePct to 0.25 but still adds no offset, so
            // each step's offset uses the percentage from before that step.
            shake.Update(ref loc, ref rot, ref fov, 0.25f);
            Assert.Equal(Vector3.Zero, loc);
            Assert.Equal(0.25f, shake.ShakePct, 5);

            shake.Update(ref loc, ref rot, ref fov, 0.25f);
            // The up axis is Y under the identity rotation. The offset is amplitude 4 × sin(0.25 ×
            // 20 × 0.25) × 0.25, using both the time and the percentage from before this step.
            Assert.Equal(4 * (float)Math.Sin(0.25f * 20 * 0.25f) * 0.25f, loc.Y, 4);
            // Over two 0.25 s steps, ShakePct goes 0, 0.25, 0.625.
            Assert.Equal(0.625f, shake.ShakePct, 5);

            for (int i = 0; i < 8; i++)
                shake.Update(ref loc, ref rot, ref fov, 0.25f);
            float settled = shake.ShakePct;
            // After eight more steps, the percentage approaches 1 but stays below it.
            Assert.True(settled > 0.9f && settled < 1f);

            shake.FadeOut();
            shake.Update(ref loc, ref rot, ref fov, 0.5f);
            // A single 0.5 s step after FadeOut halves the percentage.
            Assert.Equal(settled * 0.5f, shake.ShakePct, 5);
        }
    }
}
