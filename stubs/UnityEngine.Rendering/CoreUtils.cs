// Stand-in for Unity's Rendering.CoreUtils (SRP core): helpers of render pipelines.
namespace UnityEngine.Rendering
{
    public static class CoreUtils
    {
        // A material of the shader for the pipeline's own use; none without a shader.
        public static Material CreateEngineMaterial(Shader shader)
        {
            if (shader == null)
            {
                Debug.LogError("Cannot create required material because shader is null");
                return null;
            }
            return new Material(shader);
        }
    }
}
