using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
    /// <summary>
    /// This class will be instantiated by the XNA Framework Content Pipeline
    /// to read a StaticMesh from binary .xnb format (Engine.GetStaticMesh loads it).
    /// </summary>
    public class StaticMeshReader : ContentTypeReader<StaticMesh>
    {
        /// <summary>
        /// An existing instance is reused and filled in place, and a new one is created only when
        /// there is none.
        /// </summary>
        protected override StaticMesh Read( ContentReader input, StaticMesh existingInstance )
        {
            if (existingInstance == null)
            {
                existingInstance = new StaticMesh();
            }

            existingInstance.ReadData(input);

            return existingInstance;
        }
    }
}
