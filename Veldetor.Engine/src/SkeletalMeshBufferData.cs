/*
 * Holds one array of bone matrices, which the constructor leaves null.
 */
using Microsoft.Xna.Framework;

namespace Veldetor.Engine
{
    public class SkeletalMeshBufferData
    {
        public Matrix[] BoneTransforms;

        public SkeletalMeshBufferData()
        {

        }


    } // endclass SkeletalMeshBufferData

} // endns Veldetor.Engine
