// Stands in for the GLSharp library (on OpenTK): a look-at camera with an orthographic projection.
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace GLSharp
{
    public enum ProjectionMode { Orthographic }

    public class Camera
    {
        public float[] position = { 0, 0, 1 };
        public float[] center = { 0, 0, 0 };
        public float[] up = { 0, 1, 0 };
        // Height of the orthographic view volume; its width is orthoHeight * aspect.
        public float orthoHeight = 1;
        public float aspect = 1;
        public float near = 0.01f;
        public float far = 1000;

        public ProjectionMode ProjectionMode { get; set; } = ProjectionMode.Orthographic;

        public float[] GetPosition()
        {
            return (float[])position.Clone();
        }

        // Moves the eye and the centre together.
        public void TranslateWithCenter(float x, float y, float z)
        {
            position[0] += x; position[1] += y; position[2] += z;
            center[0] += x; center[1] += y; center[2] += z;
        }

        // Multiplies the current matrix by the projection.
        public void ApplyProjection()
        {
            float h = orthoHeight * 0.5f, w = h * aspect;
            Matrix4 m = Matrix4.CreateOrthographicOffCenter(-w, w, -h, h, near, far);
            GL.MultMatrix(ref m);
        }

        // Multiplies the current matrix by the view from position towards center.
        public void ApplyView()
        {
            Matrix4 m = Matrix4.LookAt(V(position), V(center), V(up));
            GL.MultMatrix(ref m);
        }

        static Vector3 V(float[] a)
        {
            return new Vector3(a[0], a[1], a[2]);
        }
    }
}
