/*
 * Plain record of one chunk's id, sizes and byte positions, all starting at zero.
 */
using UnityEngine;

namespace Fenbemex
{
    internal class ChunkInfo
    {
        public int id = 0;
        public int size = 0;
        public int dataSize = 0;
        public int dataPosition = 0;
        public int nextChunkPosition = 0;
    }
}
