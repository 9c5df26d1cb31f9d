/*
 * Wraps an Effect loaded through the content manager and caches its "Bones" parameter for
 * skinning. Clone builds a new instance of the same runtime type, which therefore needs a public
 * parameterless constructor, around a clone of the effect so parameter changes on one do not reach
 * the other.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
	public class Shader
	{
		#region Members

		protected Effect			m_Effect;

		protected EffectParameter	m_Bones;

		#endregion

		#region Accessor Methods

		public Effect Effect
		{
			get { return m_Effect; }
		}

		public string Technique
		{
			set
			{
				if( m_Effect != null )
				{
					var newTechnique = m_Effect.Techniques[value];
					if( newTechnique != m_Effect.CurrentTechnique )
					{
						m_Effect.CurrentTechnique = newTechnique;
					}
				}
			}
		}

		#endregion

		#region Methods

		protected void Load( string effect )
		{
			m_Effect = Engine.Instance.Content.Load<Effect>( effect );

			GetParameters();
		}

		protected virtual void GetParameters( )
		{
			if( m_Effect != null )
			{
				// Effects without a "Bones" parameter leave m_Bones null, which makes SetBones do
				// nothing.
				m_Bones = m_Effect.Parameters["Bones"];
			}
		}

		public virtual bool InitShader()
		{
			return false;
		}

		/// <summary>
		/// Clone this shader.
		/// </summary>
		public Shader Clone()
		{
			Shader newShader = ( Shader )Activator.CreateInstance( this.GetType( ) );
			newShader.SetEffect( m_Effect );
			return newShader;
		}

		protected void SetEffect( Effect effect )
		{
			m_Effect = effect.Clone();

			GetParameters();
		}

		public virtual void	ApplyLightParameters()
		{

		}

		public void SetBones( Matrix[] bones )
		{
			if( m_Bones != null )
			{
				m_Bones.SetValue( bones );
			}
		}

		public void	BeginPass( EffectPass pass )
		{
			// Only the pass is applied; EndPass has no matching work.
			pass.Apply();
		}

		public void EndPass()
		{
		}

		#endregion
	}
}
