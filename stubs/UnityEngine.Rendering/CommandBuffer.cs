// Stand-in for Unity's Rendering.CommandBuffer: a named list of rendering commands; run, they keep the temporary render textures asked for and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class CommandBuffer : IDisposable
    {
        readonly List<Action> commands = new List<Action>();
        readonly Dictionary<int, RenderTexture> temporaries = new Dictionary<int, RenderTexture>();

        public string name { get; set; } = "";

        public void GetTemporaryRT(int nameID, RenderTextureDescriptor desc)
        {
            commands.Add(() =>
            {
                if (!temporaries.ContainsKey(nameID))
                    temporaries[nameID] = RenderTexture.GetTemporary(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat);
            });
        }

        public void ReleaseTemporaryRT(int nameID)
        {
            commands.Add(() =>
            {
                if (temporaries.TryGetValue(nameID, out RenderTexture rt)) RenderTexture.ReleaseTemporary(rt);
                temporaries.Remove(nameID);
            });
        }

        /// <summary>
        /// Each Blit overload records nothing in this stub, unlike Unity, where it adds a command
        /// that copies source into dest (through the material, if one is given); dest keeps its
        /// pixels.
        /// </summary>
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest)
        {
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Vector2 scale, Vector2 offset)
        {
        }

        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass = -1)
        {
        }

        public void Clear()
        {
            commands.Clear();
        }

        internal void Execute()
        {
            foreach (Action command in commands) command();
        }

        public void Release()
        {
            Clear();
        }

        public void Dispose()
        {
            Release();
        }
    }
}
