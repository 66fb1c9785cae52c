/*
 * Stands in for the Unity engine's camera, screen, layers and raycasts. The camera is
 * orthographic: a screen point maps to a ray parallel to its view direction. Raycasts test box
 * colliders on active objects whose layer is in the mask and report the nearest hit.
 */
using System;

namespace UnityEngine
{
    /// <summary>
    /// The screen the game is shown on, of a fixed size in pixels.
    /// </summary>
    public static class Screen
    {
        public static int width => 1280;
        public static int height => 720;
    }

    /// <summary>
    /// An orthographic camera.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        [SerializeField] private float _orthographicSize = 5;

        public float orthographicSize
        {
            get => _orthographicSize;
            set => _orthographicSize = value;
        }

        /// <summary>
        /// The first active camera tagged MainCamera.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Camera camera in Engine.FindAll<Camera>())
                {
                    if (camera.tag == "MainCamera")
                    {
                        return camera;
                    }
                }

                return null;
            }
        }

        private float HalfWidth => _orthographicSize * Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Quaternion rotation = transform.rotation;
            Vector3 offset = rotation * Vector3.right * ((pos.x / Screen.width * 2 - 1) * HalfWidth) + rotation * Vector3.up * ((pos.y / Screen.height * 2 - 1) * _orthographicSize);
            return new Ray(transform.position + offset, rotation * Vector3.forward);
        }

        /// <summary>
        /// Pixel coordinates of a world point, with z its depth in front of the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((local.x / HalfWidth + 1) / 2 * Screen.width, (local.y / _orthographicSize + 1) / 2 * Screen.height, local.z);
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Collider : Component
    {
    }

    /// <summary>
    /// An axis-aligned box around its object's position.
    /// </summary>
    public sealed class BoxCollider : Collider
    {
        [SerializeField] private Vector3 _center;
        [SerializeField] private Vector3 _size = new Vector3(1, 1, 1);

        public Vector3 center
        {
            get => _center;
            set => _center = value;
        }

        public Vector3 size
        {
            get => _size;
            set => _size = value;
        }

        /// <summary>
        /// Distance along the ray to where it enters the box, or infinity for a miss.
        /// </summary>
        internal float Intersect(Ray ray)
        {
            Vector3 middle = transform.position + _center;
            float[] origin = { ray.origin.x - middle.x, ray.origin.y - middle.y, ray.origin.z - middle.z };
            float[] direction = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] half = { _size.x / 2, _size.y / 2, _size.z / 2 };
            float near = 0;
            float far = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(direction[axis]) < 1e-6f)
                {
                    if (Math.Abs(origin[axis]) > half[axis])
                    {
                        return float.PositiveInfinity;
                    }

                    continue;
                }

                float t1 = (-half[axis] - origin[axis]) / direction[axis];
                float t2 = (half[axis] - origin[axis]) / direction[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }

            return near <= far ? near : float.PositiveInfinity;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Finds the nearest box collider within maxDistance whose layer is in layerMask.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float nearest = float.PositiveInfinity;
            foreach (BoxCollider collider in Engine.FindAll<BoxCollider>())
            {
                float distance = collider.Intersect(ray);
                if ((layerMask & (1 << collider.gameObject.layer)) != 0 && distance <= maxDistance && distance < nearest)
                {
                    nearest = distance;
                    hitInfo = new RaycastHit { collider = collider, point = ray.origin + ray.direction * distance, distance = distance };
                }
            }

            return hitInfo.collider != null;
        }
    }

    public struct LayerMask
    {
        /// <summary>
        /// The names of the 32 layers, as the project's tag manager settings give them.
        /// </summary>
        public static string[] layerNames { get; } = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "" };

        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;

        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => Array.IndexOf(layerNames, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
            {
                int layer = NameToLayer(layerName);
                mask |= layer >= 0 ? 1 << layer : 0;
            }

            return mask;
        }
    }
}
