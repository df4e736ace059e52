// A stand-in for Unity's engine: box colliders, rays, sphere casts and a character controller
// that stops at the faces of boxes. No renderer: Camera only gives the ray it looks along.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray (Vector3 origin, Vector3 direction) {
            this.origin = origin;
            this.direction = direction * (1 / Vector3.Distance (direction, Vector3.zero));
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 normal;
    }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3 (1, 1, 1);
    }

    public class Rigidbody : Component { }

    public class RectTransform : Component
    {
        public Rect rect;
        public Vector2 anchoredPosition;
    }

    public class Camera : Component
    {
        /// <summary>
        /// The screen position is ignored here. The ray always starts at the camera and runs along
        /// its forward axis, whereas Unity's ray passes through that screen point.
        /// </summary>
        public Ray ScreenPointToRay (Vector3 position) {
            return new Ray (transform.position, transform.rotation * Vector3.forward);
        }
    }

    public class CharacterController : Collider
    {
        public float height = 2, radius = 0.5f;
        public Vector3 center;
        public CollisionFlags collisionFlags;

        /// <summary>
        /// Unlike Unity's capsule, this moves a box of radius by height by radius. It goes one axis
        /// at a time in slices of at most 0.25 and snaps to box faces. There is no slope limit,
        /// step offset or skin width.
        /// </summary>
        public CollisionFlags Move (Vector3 motion) {
            collisionFlags = CollisionFlags.None;
            var half = new Vector3 (radius, height / 2, radius);
            int steps = (int) Math.Ceiling (Math.Max (Math.Abs (motion.x), Math.Max (Math.Abs (motion.y), Math.Abs (motion.z))) / 0.25f);
            for (int step = 0; step < steps; step ++) {
                for (int axis = 0; axis < 3; axis ++) {
                    if (motion[axis] == 0) {
                        continue;
                    }
                    Vector3 position = transform.position;
                    position[axis] += motion[axis] / steps;
                    foreach (BoxCollider box in Physics.Live ()) {
                        Vector3 boxHalf = box.size * 0.5f, boxCenter = box.transform.position + box.center, own = position + center;
                        bool overlaps = true;
                        for (int i = 0; i < 3; i ++) {
                            overlaps &= Math.Abs (own[i] - boxCenter[i]) < half[i] + boxHalf[i] - 0.001f;
                        }
                        if (overlaps) {
                            float sign = Math.Sign (motion[axis]);
                            position[axis] = boxCenter[axis] - sign * (half[axis] + boxHalf[axis]) - center[axis];
                            collisionFlags |= axis != 1 ? CollisionFlags.Sides : sign < 0 ? CollisionFlags.Below : CollisionFlags.Above;
                        }
                    }
                    transform.position = position;
                }
            }
            return collisionFlags;
        }
    }

    public static class Physics
    {
        internal static readonly List<BoxCollider> colliders = new List<BoxCollider> ();

        internal static IEnumerable<BoxCollider> Live () {
            return colliders.FindAll (c => c.gameObject.activeInHierarchy);
        }

        /// <summary>
        /// Only BoxColliders are tested, so unlike Unity a ray here never hits a
        /// CharacterController.
        /// </summary>
        public static bool Raycast (Ray ray, out RaycastHit hitInfo, float maxDistance) {
            return Cast (ray, 0, maxDistance, out hitInfo);
        }

        public static bool SphereCast (Ray ray, float radius, float maxDistance) {
            return Cast (ray, radius, maxDistance, out _);
        }

        // The nearest box that the ray, widened by radius, enters within maxDistance; boxes it
        // starts inside are passed over, as the engine does.
        static bool Cast (Ray ray, float radius, float maxDistance, out RaycastHit hitInfo) {
            hitInfo = new RaycastHit ();
            float nearest = maxDistance;
            foreach (BoxCollider box in Live ()) {
                float enter = 0, exit = maxDistance;
                int face = -1;
                for (int i = 0; i < 3; i ++) {
                    float center = box.transform.position[i] + box.center[i], half = box.size[i] / 2 + radius;
                    float near = (center - Math.Sign (ray.direction[i]) * half - ray.origin[i]) / ray.direction[i];
                    float far = (center + Math.Sign (ray.direction[i]) * half - ray.origin[i]) / ray.direction[i];
                    if (ray.direction[i] == 0) {
                        near = Math.Abs (ray.origin[i] - center) < half ? float.NegativeInfinity : float.PositiveInfinity;
                        far = -near;
                    }
                    if (near > enter) {
                        enter = near;
                        face = i;
                    }
                    exit = Math.Min (exit, far);
                }
                if (face >= 0 && enter <= exit && enter <= nearest) {
                    nearest = enter;
                    hitInfo.collider = box;
                    hitInfo.normal = Vector3.zero;
                    hitInfo.normal[face] = -Math.Sign (ray.direction[face]);
                }
            }
            return hitInfo.collider != null;
        }
    }
}
