// Stand-in for Unity's Rendering.CommandBufferPool (SRP core): command buffers handed out and taken back for reuse.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public static class CommandBufferPool
    {
        static readonly Stack<CommandBuffer> free = new Stack<CommandBuffer>();

        public static CommandBuffer Get(string name)
        {
            CommandBuffer cmd;
            lock (free) cmd = free.Count > 0 ? free.Pop() : new CommandBuffer();
            cmd.name = name;
            return cmd;
        }

        public static void Release(CommandBuffer buffer)
        {
            buffer.Clear();
            lock (free) free.Push(buffer);
        }
    }
}
