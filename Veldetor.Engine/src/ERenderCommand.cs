/*
 * Lists the operations a render command can carry. General world, view and proxy changes come
 * first, then the static mesh, light, avatar and skeletal mesh commands. Invalid is the zero
 * value, so it is what a default SRenderCommand holds.
 */
namespace Veldetor.Engine
{
	public enum ERenderCommand
	{
		Invalid,
		SetCurrentWorld,
		ClearWorld,
		SetViewProjectionMatrix,
		SetViewViewMatrix,
		SetViewWorld,
		SetViewBounds,
		SetWorldAmbientLight,
		SetWorldFog,
		SetHidden,
		SetScale,
		UpdateWorldMatrix,
		UpdateLightWorldMatrix,
		SetPrimitiveLightmap,
		SetPrimitiveLightingMask,
		SetLightLightingMask,
		SetPrimitiveOwnerView,
		DestroyProxy,
		DestroyLightProxy,

		//Static Mesh
		CreateStaticMeshProxy,
		SetStaticMeshMesh,

		// Light
		SetLightData,
		CreateDirectionalLightProxy,
		SetDirectionalLightColor,
		CreatePointLightProxy,
		SetPointLightColor,

		// Avatar
		CreateAvatarProxy,
		SetAvatarDescription,
		SetAvatarRagdollActive,

		// Skeletal Mesh
		CreateSkeletalMeshProxy,
		SetSkeletalMeshMesh,
		SetMaterialOverride
	}
}
