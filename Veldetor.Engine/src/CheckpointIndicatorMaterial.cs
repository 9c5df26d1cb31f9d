/*
 * Sets up a material that draws with a CheckpointIndicatorShader, fed by one ramp texture, two
 * noise textures and an accumulated time value. Init creates the shader and gets the textures from
 * the engine. Tick adds each frame's seconds to the time. SetupParameters then pushes the current
 * transform and time before drawing, and it relies on Init having set m_Shader. Dispose gives the
 * three textures back to the engine.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Veldetor.Engine
{
	public class CheckpointIndicatorMaterial : Material
	{
		/// <summary>
		/// Seconds added up by Tick since the material was constructed. SetupParameters passes this
		/// value to the shader as Time.
		/// </summary>
		protected float m_fTime;
		protected TextureResource m_Texture;
		protected TextureResource m_Noise;
		protected TextureResource m_Noise2;

		public CheckpointIndicatorMaterial()
		{
			// Marks the material tickable in the base class; Tick is the only place m_fTime
			// advances.
			m_bTickable = true;
		}

		protected override void  Dispose(bool disposing)
		{
			if (disposing == true)
			{
				if (m_Texture != null)
				{
					Engine.Instance.ReleaseTexture(m_Texture);
					m_Texture = null;
				}
				if (m_Noise != null)
				{
					Engine.Instance.ReleaseTexture(m_Noise);
					m_Noise = null;
				}
				if (m_Noise2 != null)
				{
					Engine.Instance.ReleaseTexture(m_Noise2);
					m_Noise2 = null;
				}
			}
			base.Dispose(disposing);
		}

		public override void Init()
		{
			CheckpointIndicatorShader indicatorShader = new CheckpointIndicatorShader();
			indicatorShader.InitShader();
			indicatorShader.Technique = "Default";

			indicatorShader.UnlitColor = new Vector3(1.0f, 0.2f, 0.15f);

			// Any texture kept from an earlier Init is released first, so calling Init again does
			// not hold an extra one. Both noise maps below follow the same pattern.
			if (m_Texture != null)
			{
				Engine.Instance.ReleaseTexture(m_Texture);
				m_Texture = null;
			}
			m_Texture = Engine.Instance.GetTexture(new Name("textures/rampbars"));
			indicatorShader.TextureMap = m_Texture.Texture;

			if (m_Noise != null)
			{
				Engine.Instance.ReleaseTexture(m_Noise);
				m_Noise = null;
			}
			m_Noise = Engine.Instance.GetTexture(new Name("textures/noise"));
			indicatorShader.NoiseMap = m_Noise.Texture;

			if (m_Noise2 != null)
			{
				Engine.Instance.ReleaseTexture(m_Noise2);
				m_Noise2 = null;
			}
			m_Noise2 = Engine.Instance.GetTexture(new Name("textures/noise2"));
			indicatorShader.Noise2Map = m_Noise2.Texture;

			m_Shader = indicatorShader;
		}

		public override void SetupParameters(bool bSkinned, TextureResource lightmap)
		{
			base.SetupParameters(bSkinned, lightmap);

			// This cast holds only after Init has stored a CheckpointIndicatorShader in m_Shader.
			CheckpointIndicatorShader indicatorShader = (CheckpointIndicatorShader)m_Shader;
			indicatorShader.WorldViewProj = Engine.Instance.WorldViewProjectionMatrix;
			indicatorShader.Time = m_fTime;
			// Turns off face culling on the device so both sides of the indicator geometry are
			// drawn.
			Engine.Instance.Device.RasterizerState = RasterizerState.CullNone;
		}

		public override void Tick(float fDeltaSeconds)
		{
			m_fTime += fDeltaSeconds;
		}
	}
}
