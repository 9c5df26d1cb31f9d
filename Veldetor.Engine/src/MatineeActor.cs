/*
 * An actor that is never static and, when asked, gives a camera its own location and rotation.
 */
namespace Veldetor.Engine
{
    public class MatineeActor : Actor
    {
        public MatineeActor()
        {
            m_bStatic = false;
        }

        #region Virtual Functions
        public virtual void CalcCamera( Camera camera )
        {
            camera.Location = Location;
            camera.Rotation = Rotation;
        }
        #endregion
    }
}
