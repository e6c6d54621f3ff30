/// <summary>
/// Enum of resource kinds, from TEXTURE_RESOURCE at 0 to PARTICLE_TEMPLATE at 6.
/// </summary>
public enum RESOURCE_TYPE
{
	TEXTURE_RESOURCE = 0,
	MESH_RESOURCE,
	ANIM_RESOURCE,
	MODEL3DS_RESOURCE,
	RIG_RESOURCE,
	TEXTURE_RESOURCE_CLAMPED,
	PARTICLE_TEMPLATE
}
