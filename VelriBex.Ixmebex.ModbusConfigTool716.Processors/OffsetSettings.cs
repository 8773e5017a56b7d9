namespace VelriBex.Ixmebex.ModbusConfigTool716.Processors
{
    /// <summary>
    /// Contains offset setting specific values and methods.
    /// </summary>
    public class OffsetSettings
    {
        /// <summary>
        /// Gets the block object count.
        /// </summary>
        /// <remarks>
        /// Also known as the object count per block.
        /// </remarks>
        public int BlockObjectCount
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the block parameter count.
        /// </summary>
        /// <remarks>
        /// Also known as the block length.
        /// </remarks>
        public int BlockParameterCount
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the block whole parameter count.
        /// </summary>
        /// <remarks>
        /// Also known as the block length, including all objects.
        /// </remarks>
        public int BlockWholeParameterCount
        {
            get
            {
                // A block is its own parameters followed by all of its objects. With the common
                // settings this is 217 * 10 + 4 = 2174.
                return (ObjectParameterCount * BlockObjectCount) + BlockParameterCount;
            }
        }
        /// <summary>
        /// Gets the maximum parameter index.
        /// </summary>
        public int MaximumParameterIndex
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the minimum parameter index.
        /// </summary>
        public int MinimumParameterIndex
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the object parameter count.
        /// </summary>
        /// <remarks>
        /// Also known as the object length.
        /// </remarks>
        public int ObjectParameterCount
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        public OffsetSettings(int minimumParameterIndex, int maximumParameterIndex, int objectParameterCount, int blockObjectCount, int blockParameterCount)
        {
            MinimumParameterIndex = minimumParameterIndex;
            MaximumParameterIndex = maximumParameterIndex;
            ObjectParameterCount = objectParameterCount;
            BlockObjectCount = blockObjectCount;
            BlockParameterCount = blockParameterCount;
        }

        /// <summary>
        /// Checks if the specified parameter index is block relative.
        /// </summary>
        /// <param name="parameterIndex"></param>
        public bool CheckIsBlockRelative(int parameterIndex)
        {
            var offset = GetBlockRelativeOffset(parameterIndex);
            // Offsets 0 to BlockParameterCount - 1 at the start of each block belong to the block.
            // With the common settings, index 24 gives offset 0 and is block-relative, while index
            // 30 gives offset 6 and is not.
            return offset >= 0 && offset < BlockParameterCount;
        }

        /// <summary>
        /// Gets the block index for the specified parameter index.
        /// </summary>
        /// <param name="parameterIndex">The parameter index.</param>
        public int GetBlockIndex(int parameterIndex)
        {
            // Integer division from MinimumParameterIndex. Index 2202 gives (2202 - 24) / 2174 =
            // 1.
            return (parameterIndex - MinimumParameterIndex) / BlockWholeParameterCount;
        }

        /// <summary>
        /// Gets the relative offset of the specified parameter index.
        /// </summary>
        /// <param name="parameterIndex">The parameter index.</param>
        public int GetBlockRelativeOffset(int parameterIndex)
        {
            return (parameterIndex - MinimumParameterIndex) % BlockWholeParameterCount;
        }

        /// <summary>
        /// Calculates the objects index for the specified parameter index.
        /// </summary>
        /// <param name="parameterIndex">The parameter index.</param>
        public int GetObjectIndex(int parameterIndex)
        {
            // The object index runs on across blocks. Index 2202 has block offset 4, which is
            // object 0 in block 1, so its global object index is 0 + 1 * 10 = 10.
            return (GetBlockRelativeOffset(parameterIndex) - BlockParameterCount) / ObjectParameterCount + (GetBlockIndex(parameterIndex) * BlockObjectCount);
        }

        /// <summary>
        /// Gets the relative offset to the current object for the specified parameter index.
        /// </summary>
        /// <param name="parameterIndex">The parameter index.</param>
        public int GetObjectRelativeOffset(int parameterIndex)
        {
            var offset = GetBlockRelativeOffset(parameterIndex) - BlockParameterCount;
            // This is the remainder of the offset after the block parameters. Index 30 gives (6 -
            // 4) % 217 = 2.
            return offset - (offset / ObjectParameterCount) * ObjectParameterCount;
        }

        /// <summary>
        /// Gets the parameter index.
        /// </summary>
        /// <param name="blockIndex">Index of the block.</param>
        /// <param name="relativeOffset">The relative offset.</param>
        public int GetParameterIndexForBlock(int blockIndex, int relativeOffset)
        {
            // This inverts GetBlockIndex and GetBlockRelativeOffset. Block 1 at offset 4 gives 24
            // + 2174 + 4 = 2202.
            return MinimumParameterIndex + blockIndex * BlockWholeParameterCount + relativeOffset;
        }

        /// <summary>
        /// Gets the parameter index.
        /// </summary>
        /// <param name="objectIndex">Index of the object.</param>
        /// <param name="relativeOffset">The relative offset.</param>
        public int GetParameterIndexForObject(int objectIndex, int relativeOffset)
        {
            // The + 1 counts the block parameters of the object's own block, which come before its
            // objects. Object 10 at offset 0 gives 24 + 2 * 4 + 10 * 217 + 0 = 2202, matching
            // GetObjectIndex.
            var blockIndex = (objectIndex / BlockObjectCount) + 1;
            return MinimumParameterIndex + (blockIndex * BlockParameterCount) + (objectIndex * ObjectParameterCount) + relativeOffset;
        }
    }
}
