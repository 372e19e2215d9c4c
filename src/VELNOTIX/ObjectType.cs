/*
 * Enumerates nine object kinds, mostly Unity asset types, plus Other.
 */
namespace VELNOTIX
{
    public enum ObjectType
    {
        GameObject, Texture, Shader, Material, AudioClip, Font, Other, AnimatorOverrideController, Mesh
    }
}
