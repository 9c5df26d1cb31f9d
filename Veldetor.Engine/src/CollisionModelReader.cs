using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{    
    /// <summary>
    /// This class will be instantiated by the XNA Framework Content Pipeline
    /// to read the specified data type from binary .xnb format.
    /// 
    /// Unlike the other Content Pipeline support classes, this should
    /// be a part of your main game project, and not the Content Pipeline
    /// Extension Library project.
    /// </summary>
    public class CollisionModelReader : ContentTypeReader<CollisionModel>
    {
        /// <summary>
        /// An existing instance is reused and filled in place, and a new one is created only when
        /// there is none.
        /// </summary>
        protected override CollisionModel Read( ContentReader input, CollisionModel existingInstance )
        {
            if (existingInstance == null)
            {
                existingInstance = new CollisionModel();
            }
            
            existingInstance.ReadData(input);

            return existingInstance;
        }
    }
}
