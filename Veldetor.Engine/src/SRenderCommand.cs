/*
 * One render command laid out as a union. The command type sits at offset 0, the target id at 4,
 * and a payload from offset 8 whose meaning depends on the type; for example, SetPointLightColor
 * reads Color. Fields that share bytes overwrite each other, so only the fields for the command's
 * type are meaningful.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
	[StructLayout(LayoutKind.Explicit)]
	public struct SRenderCommand
	{
		[FieldOffset( 0)] public ERenderCommand	CommandType;
		[FieldOffset( 4)] public int			Id;
		[FieldOffset( 8)] public Matrix			WorldMatrix;
		[FieldOffset( 8)] public Matrix			ProjectionMatrix;
		[FieldOffset( 8)] public Matrix			ViewMatrix;
		[FieldOffset( 8)] public int			WorldId;
		[FieldOffset( 8)] public Color			Color;
		[FieldOffset( 8)] public float			Radius;
		[FieldOffset( 8)] public float			Scale;
		[FieldOffset( 8)] public Rectangle		ViewBounds;
		[FieldOffset( 8)] public bool			Hidden;
		[FieldOffset( 8)] public int			Mask;
		[FieldOffset( 8)] public int			ViewId;
		[FieldOffset( 8)] public int			MaterialIndex;
		[FieldOffset( 8)] public bool			RagdollActive;
		[FieldOffset(12)] public float			Multiplier;
		[FieldOffset(12)] public Vector2		Range;
		[FieldOffset(16)] public bool			Enabled;
		[FieldOffset(17)] public bool			StaticLighting;
		/// <summary>
		/// Sits at 72, just past a 64-byte matrix that starts at 8, so it can be sent together with
		/// WorldMatrix.
		/// </summary>
		[FieldOffset(72)] public int			ResourceName;
		[FieldOffset(80)] public Material		Material;
	};
}
