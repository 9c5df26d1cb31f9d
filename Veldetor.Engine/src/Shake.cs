/*
 * Procedural camera shake: each Update adds sine-wave offsets to a camera location, rotation and
 * field of view passed by reference. Shake runs for a fixed duration, tapers with a smoothstep of
 * the remaining time and reports true once done. ContinuosShake never finishes; it scales by
 * ShakePct, which FadeIn and FadeOut move toward 1 or 0 over one second. Each axis keeps its own
 * phase, advanced by time times frequency times the current scale, so the oscillation also slows
 * as it weakens. Offsets are added to the values given, not stored, so each call shifts whatever
 * the caller passes in.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;

namespace Veldetor.Engine
{
    public class Shake
    {
        /// <summary>
        /// Total length and remaining time in seconds; their ratio drives the taper.
        /// </summary>
        protected float m_fTimeDuration;
        protected float m_fTimeToGo;

        protected Vector3 m_LocAmplitude;
        protected Vector3 m_LocFrequency;
        protected Vector3 m_RotAmplitude;
        protected Vector3 m_RotFrequency;
        protected float m_fFOVAmplitude;
        protected float m_fFOVFrequency;

        /// <summary>
        /// Accumulated sine phases in radians, one per channel, carried between Update calls.
        /// </summary>
        protected Vector3 m_LocSinOffset;
        protected Vector3 m_RotSinOffset;
        protected float m_FOVSinOffset;

        public Vector3 LocAmplitude { get { return m_LocAmplitude; } set { m_LocAmplitude = value; } }
        public Vector3 LocFrequency { get { return m_LocFrequency; } set { m_LocFrequency = value; } }
        public Vector3 RotAmplitude { get { return m_RotAmplitude; } set { m_RotAmplitude = value; } }
        public Vector3 RotFrequency { get { return m_RotFrequency; } set { m_RotFrequency = value; } }
        public float FOVAmplitude { get { return m_fFOVAmplitude; } set { m_fFOVAmplitude = value; } }
        public float FOVFrequency { get { return m_fFOVFrequency; } set { m_fFOVFrequency = value; } }

        public Shake()
        {
            Init(2.0f);
        }

        /// <summary>
        /// Resets the duration and restarts the clock, but also restores every amplitude and
        /// frequency to the defaults below and zeroes the phases, so custom values must be set
        /// after calling it.
        /// </summary>
        public void Init(float fDuration)
        {
            m_fTimeDuration = fDuration;
            m_fTimeToGo = m_fTimeDuration;

            // Location amplitude is in world units along the camera axes; frequencies are phase
            // speeds in radians per second, so Y at 10 completes a cycle in about 0.63 seconds at
            // full strength.
            m_LocAmplitude = new Vector3(0, 7, 9);
            m_LocFrequency = new Vector3(1, 10, 20);
            // Rotation and FOV amplitudes are given in degrees and stored in radians; the rotation
            // frequencies of 150 and 300 degrees per second become about 2.62 and 5.24 radians of
            // phase per second.
            m_RotAmplitude = new Vector3(Microsoft.Xna.Framework.MathHelper.ToRadians(2), Microsoft.Xna.Framework.MathHelper.ToRadians(2), Microsoft.Xna.Framework.MathHelper.ToRadians(3));
            m_RotFrequency = new Vector3(Microsoft.Xna.Framework.MathHelper.ToRadians(150), Microsoft.Xna.Framework.MathHelper.ToRadians(150), Microsoft.Xna.Framework.MathHelper.ToRadians(300));
            m_fFOVAmplitude = Microsoft.Xna.Framework.MathHelper.ToRadians(5);
            m_fFOVFrequency = Microsoft.Xna.Framework.MathHelper.ToRadians(10);

            m_LocSinOffset = Vector3.Zero;
            m_RotSinOffset = Vector3.Zero;
            m_FOVSinOffset = 0.0f;
        }

        /// <summary>
        /// Call with the elapsed seconds since the last call; returns true when the shake has run
        /// out, in which case the camera values are left unchanged.
        /// </summary>
        public bool Update(ref Vector3 CamLoc, ref Quaternion CamRot, ref float CamFOV, float fDeltaSeconds)
        {
            m_fTimeToGo -= fDeltaSeconds;
            if(m_fTimeToGo <= 0.0f)
            {
                return true;
            }

            // Time into the shake...used for scaling the shake so that it tapers off at the end.
            float ShakeAlpha = MathHelper.Clamp(m_fTimeToGo / m_fTimeDuration, 0.0f, 1.0f);

            // Hermite t interpolation:  p(t) = 3t^2 - 2t^3
            ShakeAlpha = ShakeAlpha * ShakeAlpha * (3.0f - 2.0f * ShakeAlpha);

            // A zero alpha leaves nothing to apply, so the shake counts as finished. For scale,
            // with a duration of 2: 1 second left gives ratio 0.5 and alpha 0.5, while 0.5 seconds
            // left gives ratio 0.25 and alpha 0.0625 × 2.5 = 0.15625, so the fade is gentle at
            // both ends.
            if(ShakeAlpha <= 0.0f)
            {
                return true;
            }

            // The whole location block is skipped when all three amplitudes are zero; inside it,
            // an axis with zero amplitude keeps its phase frozen and contributes nothing.
            if (m_LocAmplitude.LengthSquared() > 0.0f)
            {
                Vector3 vAdjust = Vector3.Zero;
                // x position
                if (m_LocAmplitude.X != 0.0f)
                {
                    m_LocSinOffset.X += fDeltaSeconds * m_LocFrequency.X * ShakeAlpha;
                    // Alpha scales both the phase step and the amplitude, so position offsets
                    // shrink and slow together.
                    vAdjust.X = m_LocAmplitude.X * (float)System.Math.Sin(m_LocSinOffset.X) * ShakeAlpha;
                }
                // y position
                if (m_LocAmplitude.Y != 0.0f)
                {
                    m_LocSinOffset.Y += fDeltaSeconds * m_LocFrequency.Y * ShakeAlpha;
                    vAdjust.Y = m_LocAmplitude.Y * (float)System.Math.Sin(m_LocSinOffset.Y) * ShakeAlpha;
                }
                // z position
                if (m_LocAmplitude.Z != 0.0f)
                {
                    m_LocSinOffset.Z += fDeltaSeconds * m_LocFrequency.Z * ShakeAlpha;
                    vAdjust.Z = m_LocAmplitude.Z * (float)System.Math.Sin(m_LocSinOffset.Z) * ShakeAlpha;
                }

                // Update Camera Location
                Vector3 CamX = Vector3.Zero;
                Vector3 CamY = Vector3.Zero;
                Vector3 CamZ = Vector3.Up;
                // Utils.GetAxes must assign all three out axes, so the initial values above are
                // overwritten; the offset is then applied along the camera's own axes.
                Utils.GetAxes(CamRot, out CamX, out CamY, out CamZ);

                CamLoc += (vAdjust.X * CamX + vAdjust.Y * CamY + vAdjust.Z * CamZ);
            }

            if (m_RotAmplitude.LengthSquared() > 0.0f)
            {
                Vector3 vAdjust = Vector3.Zero;
                // x roll
                if (m_RotAmplitude.X != 0.0f)
                {
                    m_RotSinOffset.X += fDeltaSeconds * m_RotFrequency.X * ShakeAlpha;
                    // Rotation offsets are not scaled per axis; the whole vector is scaled by
                    // alpha once after all three axes.
                    vAdjust.X = m_RotAmplitude.X * (float)System.Math.Sin(m_RotSinOffset.X);
                }
                // y roll
                if (m_RotAmplitude.Y != 0.0f)
                {
                    m_RotSinOffset.Y += fDeltaSeconds * m_RotFrequency.Y * ShakeAlpha;
                    vAdjust.Y = m_RotAmplitude.Y * (float)System.Math.Sin(m_RotSinOffset.Y);
                }
                // z roll
                if (m_RotAmplitude.Z != 0.0f)
                {
                    m_RotSinOffset.Z += fDeltaSeconds * m_RotFrequency.Z * ShakeAlpha;
                    vAdjust.Z = m_RotAmplitude.Z * (float)System.Math.Sin(m_RotSinOffset.Z);
                }
                vAdjust *= ShakeAlpha;

                float y = 0.0f;
                float p = 0.0f;
                float r = 0.0f;
                // The X, Y and Z offsets are added to yaw, pitch and roll respectively, and the
                // rotation is rebuilt from those angles rather than multiplied onto the
                // quaternion.
                Utils.GetEulerAngles(CamRot, out y, out p, out r);

                CamRot = Quaternion.CreateFromYawPitchRoll(vAdjust.X + y, vAdjust.Y + p, vAdjust.Z + r);
            }

            if (m_fFOVAmplitude != 0.0f)
            {
                m_FOVSinOffset += fDeltaSeconds * m_fFOVFrequency * ShakeAlpha;
                // The FOV offset is in radians, at most 5 degrees either way at full strength with
                // the default amplitude.
                CamFOV = CamFOV + ShakeAlpha * m_fFOVAmplitude * (float)System.Math.Sin(m_FOVSinOffset);
            }

            return false;
        }
    }

    /// <summary>
    /// Same channels and defaults as Shake, but with no duration: the strength is ShakePct, used
    /// directly without smoothing, and Update always returns false, so the caller decides when to
    /// stop calling it.
    /// </summary>
    public class ContinuosShake
    {
        protected Vector3 m_LocAmplitude;
        protected Vector3 m_LocFrequency;
        protected Vector3 m_RotAmplitude;
        protected Vector3 m_RotFrequency;
        protected float m_fFOVAmplitude;
        protected float m_fFOVFrequency;

        protected float m_ShakePct = 1.0f;
        /// <summary>
        /// Setting the percentage directly cancels any fade in progress.
        /// </summary>
        public float ShakePct { get { return m_ShakePct; } set { m_ShakePct = value; m_bFadeIn = false; m_bFadeOut = false; } }

        protected bool m_bFadeOut;
        protected bool m_bFadeIn;
        /// <summary>
        /// Fade length and remaining fade time in seconds; both are reset to one second whenever a
        /// fade starts.
        /// </summary>
        protected float m_fFadeTime;
        protected float m_fFadeTimeToGo;

        protected Vector3 m_LocSinOffset;
        protected Vector3 m_RotSinOffset;
        protected float m_FOVSinOffset;

        public Vector3 LocAmplitude { get { return m_LocAmplitude; } set { m_LocAmplitude = value; } }
        public Vector3 LocFrequency { get { return m_LocFrequency; } set { m_LocFrequency = value; } }
        public Vector3 RotAmplitude { get { return m_RotAmplitude; } set { m_RotAmplitude = value; } }
        public Vector3 RotFrequency { get { return m_RotFrequency; } set { m_RotFrequency = value; } }
        public float FOVAmplitude { get { return m_fFOVAmplitude; } set { m_fFOVAmplitude = value; } }
        public float FOVFrequency { get { return m_fFOVFrequency; } set { m_fFOVFrequency = value; } }

        public ContinuosShake()
        {
            m_LocAmplitude = new Vector3(0, 7, 9);
            m_LocFrequency = new Vector3(1, 10, 20);
            m_RotAmplitude = new Vector3(Microsoft.Xna.Framework.MathHelper.ToRadians(2), Microsoft.Xna.Framework.MathHelper.ToRadians(2), Microsoft.Xna.Framework.MathHelper.ToRadians(3));
            m_RotFrequency = new Vector3(Microsoft.Xna.Framework.MathHelper.ToRadians(150), Microsoft.Xna.Framework.MathHelper.ToRadians(150), Microsoft.Xna.Framework.MathHelper.ToRadians(300));
            m_fFOVAmplitude = Microsoft.Xna.Framework.MathHelper.ToRadians(5);
            m_fFOVFrequency = Microsoft.Xna.Framework.MathHelper.ToRadians(10);

            m_LocSinOffset = Vector3.Zero;
            m_RotSinOffset = Vector3.Zero;
            m_FOVSinOffset = 0.0f;
        }

        public bool Update(ref Vector3 CamLoc, ref Quaternion CamRot, ref float CamFOV, float fDeltaSeconds)
        {
            // ShakePct is used as is, so values above 1 amplify the shake, and 0 freezes every
            // phase and removes every offset.
            float ShakeAlpha = m_ShakePct;

            if (m_LocAmplitude.LengthSquared() > 0.0f)
            {
                Vector3 vAdjust = Vector3.Zero;
                // x position
                if (m_LocAmplitude.X != 0.0f)
                {
                    m_LocSinOffset.X += fDeltaSeconds * m_LocFrequency.X * ShakeAlpha;
                    vAdjust.X = m_LocAmplitude.X * (float)System.Math.Sin(m_LocSinOffset.X) * ShakeAlpha;
                }
                // y position
                if (m_LocAmplitude.Y != 0.0f)
                {
                    m_LocSinOffset.Y += fDeltaSeconds * m_LocFrequency.Y * ShakeAlpha;
                    vAdjust.Y = m_LocAmplitude.Y * (float)System.Math.Sin(m_LocSinOffset.Y) * ShakeAlpha;
                }
                // z position
                if (m_LocAmplitude.Z != 0.0f)
                {
                    m_LocSinOffset.Z += fDeltaSeconds * m_LocFrequency.Z * ShakeAlpha;
                    vAdjust.Z = m_LocAmplitude.Z * (float)System.Math.Sin(m_LocSinOffset.Z) * ShakeAlpha;
                }

                // Update Camera Location
                Vector3 CamX = Vector3.Zero;
                Vector3 CamY = Vector3.Zero;
                Vector3 CamZ = Vector3.Up;
                Utils.GetAxes(CamRot, out CamX, out CamY, out CamZ);

                CamLoc += (vAdjust.X * CamX + vAdjust.Y * CamY + vAdjust.Z * CamZ);
            }

            if (m_RotAmplitude.LengthSquared() > 0.0f)
            {
                Vector3 vAdjust = Vector3.Zero;
                // x roll
                if (m_RotAmplitude.X != 0.0f)
                {
                    m_RotSinOffset.X += fDeltaSeconds * m_RotFrequency.X * ShakeAlpha;
                    vAdjust.X = m_RotAmplitude.X * (float)System.Math.Sin(m_RotSinOffset.X);
                }
                // y roll
                if (m_RotAmplitude.Y != 0.0f)
                {
                    m_RotSinOffset.Y += fDeltaSeconds * m_RotFrequency.Y * ShakeAlpha;
                    vAdjust.Y = m_RotAmplitude.Y * (float)System.Math.Sin(m_RotSinOffset.Y);
                }
                // z roll
                if (m_RotAmplitude.Z != 0.0f)
                {
                    m_RotSinOffset.Z += fDeltaSeconds * m_RotFrequency.Z * ShakeAlpha;
                    vAdjust.Z = m_RotAmplitude.Z * (float)System.Math.Sin(m_RotSinOffset.Z);
                }
                vAdjust *= ShakeAlpha;

                float y = 0.0f;
                float p = 0.0f;
                float r = 0.0f;
                Utils.GetEulerAngles(CamRot, out y, out p, out r);

                CamRot = Quaternion.CreateFromYawPitchRoll(vAdjust.X + y, vAdjust.Y + p, vAdjust.Z + r);
            }

            if (m_fFOVAmplitude != 0.0f)
            {
                m_FOVSinOffset += fDeltaSeconds * m_fFOVFrequency * ShakeAlpha;
                CamFOV = CamFOV + ShakeAlpha * m_fFOVAmplitude * (float)System.Math.Sin(m_FOVSinOffset);
            }


            // The fade runs after the offsets, so a new percentage takes effect on the next call.
            // Each step lerps from the current value by the elapsed fraction of the fade. Fading
            // out from 1 in 0.1-second steps gives 0.9, then 0.72, then 0.504, and so on. Once the
            // remaining time reaches zero, the value stays where the last step put it and the fade
            // flag stays set.
            if (m_bFadeIn)
            {
                m_fFadeTimeToGo -= fDeltaSeconds;
                if (m_fFadeTimeToGo > 0.0f)
                {
                    m_ShakePct = MathHelper.Lerp(m_ShakePct, 1.0f, 1.0f - (m_fFadeTimeToGo / m_fFadeTime));
                }
            }
            else if (m_bFadeOut)
            {
                m_fFadeTimeToGo -= fDeltaSeconds;
                if (m_fFadeTimeToGo > 0.0f)
                {
                    m_ShakePct = MathHelper.Lerp(m_ShakePct, 0.0f, 1.0f - (m_fFadeTimeToGo / m_fFadeTime));
                }
            }

            return false;
        }

        /// <summary>
        /// Starts a one-second fade toward 1 from the current percentage; calling it again while
        /// already fading in does not restart the timer.
        /// </summary>
        public void FadeIn()
        {
            if (m_bFadeIn == false)
            {
                m_bFadeOut = false;
                m_bFadeIn = true;

                m_fFadeTime = 1.0f;
                m_fFadeTimeToGo = m_fFadeTime;
            }
        }

        /// <summary>
        /// Mirror of FadeIn toward 0; it cancels a fade-in, and a repeated call during a fade-out
        /// is ignored.
        /// </summary>
        public void FadeOut()
        {
            if (m_bFadeOut == false)
            {
                m_bFadeIn = false;
                m_bFadeOut = true;

                m_fFadeTime = 1.0f;
                m_fFadeTimeToGo = m_fFadeTime;
            }
        }
    }
}
