/*
 * Content pipeline reader that fills a SceneContent from the binary stream, reusing the instance
 * passed in or creating one when it is null.
 */
using Microsoft.Xna.Framework.Content;

namespace Veldetor.Engine
{
    public class SceneContentReader : ContentTypeReader<SceneContent>
    {
        protected override SceneContent Read ( ContentReader input , SceneContent existingInstance )
        {
            if ( existingInstance == null )
                existingInstance = new SceneContent();

            existingInstance.ReadSceneFromBinary ( input );

            return existingInstance;
        }
    }
}
