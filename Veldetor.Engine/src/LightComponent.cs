/*
 * Keeps a light's radius, multiplier, enabled and static-lighting flags and its lighting mask, and
 * forwards them to a render-side light proxy through queued render commands. Each setter marks the
 * light data or the mask dirty and calls LightDataUpdated, which sends one command per dirty group
 * only while a proxy id is assigned. Without a proxy the flags stay set, so creating the proxy
 * later flushes all pending values at once. Transform updates and proxy destruction use
 * light-specific commands in place of the base component ones.
 */
using System;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	public class LightComponent : ActorComponent
	{
		#region Members

		protected float				m_fRadius;
		protected float				m_fMultiplier;
		protected bool				m_bEnabled;
		protected bool				m_bStaticLighting;
		protected int				m_iLightingMask;

		/// <summary>
		/// Flags indicating if the visual representation of the light requries an update or not.
		/// </summary>
		protected bool				m_bLightDataDirty;
		protected bool				m_bLightingMaskDirty;

		#endregion

		#region Accessor Methods

		public bool Enabled
		{
			get { return m_bEnabled; }
			set
			{
				// Setting an unchanged value sends nothing; every setter here follows this
				// pattern.
				if( m_bEnabled != value )
				{
					m_bEnabled = value;
					m_bLightDataDirty = true;
					LightDataUpdated();
				}
			}
		}

		public float Radius
		{
			get { return m_fRadius; }
			set
			{
				if( m_fRadius != value )
				{
					m_fRadius = value;
					m_bLightDataDirty = true;
					LightDataUpdated();
				}
			}
		}

		public float Multiplier
		{
			get { return m_fMultiplier; }
			set
			{
				if( m_fMultiplier != value )
				{
					m_fMultiplier = value;
					m_bLightDataDirty = true;
					LightDataUpdated();
				}
			}
		}

		public bool StaticLighting
		{
			get { return m_bStaticLighting; }
			set
			{
				if( m_bStaticLighting != value )
				{
					m_bStaticLighting = value;
					m_bLightDataDirty = true;
					LightDataUpdated();
				}
			}
		}

		/// <summary>
		/// Objects under this mask are effected by it.
		/// </summary>
		public int	LightingMask
		{
			get { return m_iLightingMask; }
			set
			{
				// The mask has its own dirty flag, so changing it queues only a mask command, not
				// the light data.
				if( m_iLightingMask != value )
				{
					m_iLightingMask = value;
					m_bLightingMaskDirty = true;
					LightDataUpdated();
				}
			}
		}

		#endregion

		#region Methods

		public LightComponent()
		{
			m_fRadius		= 256.0f;
			m_fMultiplier	= 1.0f;
			m_bEnabled		= true;
			m_iLightingMask = 1;
			// Both flags start dirty so the first LightDataUpdated after a proxy exists sends
			// every initial value.
			m_bLightDataDirty = true;
			m_bLightingMaskDirty = true;
		}

		public override void UpdateTransform()
		{
			if( m_RenderProxyId != -1 )
			{
				// Sent when either the actor or this component moved; only this component's flag
				// is cleared here.
				if( Owner.TransformDirty || m_bTransformDirty )
				{
					SRenderCommand cmd = new SRenderCommand();
					cmd.CommandType = ERenderCommand.UpdateLightWorldMatrix;
					cmd.Id = m_RenderProxyId;

					cmd.WorldMatrix = WorldMatrix;
					Engine.Instance.AddRenderCommand( cmd );

					m_bTransformDirty = false;
				}
			}
		}

		public override void CreateRenderProxy()
		{
			// call LightDataUpdated to setup the initial light data into the light component.
			LightDataUpdated();

			// The base call is empty in ActorComponent, so a subclass must assign m_RenderProxyId
			// before calling this; otherwise LightDataUpdated sees -1 and sends nothing.
			base.CreateRenderProxy();
		}

		public override void DestroyRenderProxy()
		{
			if( m_RenderProxyId != -1 )
			{
				SRenderCommand destroyLightProxyCommand = new SRenderCommand();
				destroyLightProxyCommand.CommandType = ERenderCommand.DestroyLightProxy;
				destroyLightProxyCommand.Id = m_RenderProxyId;

				Engine.Instance.AddRenderCommand( destroyLightProxyCommand );

				m_RenderProxyId = -1;
			}
		}

		private void LightDataUpdated()
		{
			if( m_RenderProxyId != -1 )
			{
				if( m_bLightDataDirty )
				{
					m_bLightDataDirty = false;

					SRenderCommand cmd = new SRenderCommand();
					cmd.CommandType = ERenderCommand.SetLightData;
					cmd.Id = m_RenderProxyId;

					cmd.Enabled = m_bEnabled;
					cmd.Radius = m_fRadius;
					cmd.Multiplier = m_fMultiplier;
					cmd.StaticLighting = m_bStaticLighting;

					Engine.Instance.AddRenderCommand( cmd );
				}

				if( m_bLightingMaskDirty )
				{
					// update the lighting and culling masks on the light.
					m_bLightingMaskDirty = false;

					SRenderCommand cmd = new SRenderCommand();
					cmd.CommandType = ERenderCommand.SetLightLightingMask;
					cmd.Id = m_RenderProxyId;

					cmd.Mask = m_iLightingMask;

					Engine.Instance.AddRenderCommand( cmd );
				}
			}
		}

		#endregion
	}
}
