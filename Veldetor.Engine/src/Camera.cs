/*
 * Holds a camera's position, orientation and lens settings, and builds the view and projection
 * matrices lazily. Each setter marks a private dirty flag that makes the next getter rebuild its
 * matrix. It also raises a public Changed flag that this class never clears, so whoever reads that
 * flag must reset it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Veldetor.Engine
{
    public class Camera
    {
        protected   Vector3     m_Location;
        protected   Quaternion  m_Rotation;

        protected   Matrix      m_ProjectionMatrix;
        protected   Matrix      m_ViewMatrix;

        protected   bool        m_bViewMatrixDirty;
        protected   bool        m_bProjMatrixDirty;

        protected   float       m_fNearClipPlane;
        protected   float       m_fFarClipPlane;
        protected   float       m_fFOV;
        protected   float       m_fAspectRatio;


        //
        // Accessors
        //

        // field of view
        public float FOV
        {
            get { return m_fFOV; }
            set
            {
                // Only a real change marks the projection dirty, whereas Location and Rotation
                // mark the view dirty on every set.
                if (m_fFOV != value)
                {
                    m_fFOV = value;
                    m_bProjMatrixDirty = true;
                    ProjectionMatrixChanged = true;
                }
            }
        }

        // get view matrix
        public Matrix ViewMatrix
        {
            get
            {
                // The matrix is rebuilt at most once, however many changes came before the read.
                if (m_bViewMatrixDirty)
                    UpdateViewMatrix();

                return m_ViewMatrix;
            }
        }

        // get projection matrix
        public Matrix ProjectionMatrix
        {
            get
            {
                if (m_bProjMatrixDirty)
                    UpdateProjectionMatrix();

                return m_ProjectionMatrix;
            }
        }

        // location
        public Vector3 Location
        {
            get { return m_Location; }
            set
            {
                m_Location = value;
                m_bViewMatrixDirty = true;

                ViewMatrixChanged = true;
            }
        }

        // rotation
        public Quaternion Rotation
        {
            get { return m_Rotation; }
            set
            {
                m_Rotation = value;
                m_bViewMatrixDirty = true;

                ViewMatrixChanged = true;
            }
        }

        // view matrix has changed
        public bool ViewMatrixChanged { get; set; }

        // projection matrix has changed
        public bool ProjectionMatrixChanged { get; set; }


        //
        // Methods
        //
        public Camera(float fNearClipPlane, float fFarClipPlane, float fFOV, float fAspectRatio)
        {
            m_fFOV = fFOV;
            m_fNearClipPlane = fNearClipPlane;
            m_fFarClipPlane = fFarClipPlane;
            // Aspect ratio and clip planes have no setters, so after construction only FOV can
            // change the projection.
            m_fAspectRatio = fAspectRatio;

            m_Location = Vector3.Zero;
            m_Rotation = Quaternion.Identity;

            // Both dirty flags start set so the first getter builds each matrix, and both Changed
            // flags start set so readers pick up the initial state.
            m_bViewMatrixDirty = true;
            m_bProjMatrixDirty = true;

            ProjectionMatrixChanged = true;
            ViewMatrixChanged = true;
        }


        private void UpdateProjectionMatrix()
        {
            // CreatePerspectiveFieldOfView takes the FOV in radians and rejects a FOV outside zero
            // to pi, a near plane that is not positive, or a near plane that is not less than the
            // far plane.
            m_ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView( m_fFOV, m_fAspectRatio, m_fNearClipPlane, m_fFarClipPlane );
            m_bProjMatrixDirty = false;
        }


        private void UpdateViewMatrix()
        {
            Matrix RotMat = Matrix.CreateFromQuaternion( m_Rotation );
            // The camera looks along the rotated forward axis with the rotated up axis; with
            // identity rotation that means XNA's Forward, negative Z, with positive Y up.
            m_ViewMatrix = Matrix.CreateLookAt( m_Location, m_Location + RotMat.Forward, RotMat.Up );
            m_bViewMatrixDirty = false;
        }
    }
}
