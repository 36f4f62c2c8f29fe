// Stand-in for the Unity engine: a perspective Camera looking along its transform's +Z with +Y up.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float fov = 60f;

        // Vertical field of view in degrees.
        public float fieldOfView
        {
            get { return fov; }
            set { fov = value; }
        }

        public float aspect
        {
            get { return Screen.height == 0 ? 1f : (float)Screen.width / Screen.height; }
        }

        private float TanHalf()
        {
            return (float)System.Math.Tan(fov * Mathf.Deg2Rad * 0.5f);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = 2f * pos.x / Screen.width - 1f;
            float ny = 2f * pos.y / Screen.height - 1f;
            float tan = TanHalf();
            Vector3 local = new Vector3(nx * tan * aspect, ny * tan, 1f);
            Transform t = transform;
            // The ray starts at the camera's position here, unlike Unity, whose ScreenPointToRay
            // starts the ray on the near clip plane.
            return new Ray(t.position, t.rotation * local);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float tan = TanHalf();
            float nx = local.x / (local.z * tan * aspect);
            float ny = local.y / (local.z * tan);
            return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }
}
