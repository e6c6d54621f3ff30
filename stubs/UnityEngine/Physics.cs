// Part of the stand-in for the UnityEngine engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Physics over the colliders of the scene, each taken as a box placed by its object's transform
    // (Collider.LocalBox). Rays hit the boxes, nearest first; character controllers are stopped by
    // solid (non-trigger) colliders of layers that collide with theirs; each frame after FixedUpdate a
    // moving body (a character controller, or a collider with a rigidbody on it or above it) that came
    // into or went out of a trigger makes both objects' scripts hear OnTriggerEnter or OnTriggerExit
    // with the other collider.
    // Nothing falls or bounces.
    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        const float Skin = 0.001f;

        static readonly HashSet<(Collider, Collider)> s_ignored = new HashSet<(Collider, Collider)>();
        static readonly HashSet<(int, int)> s_ignoredLayers = new HashSet<(int, int)>();
        static readonly HashSet<(Collider body, Collider trigger)> s_inside = new HashSet<(Collider, Collider)>();

        // A collider's box in world space: center, rotation and half size.
        struct Box
        {
            public Vector3 center;
            public Quaternion rotation;
            public Vector3 half;

            // The axis-aligned box holding it.
            public void Aabb(out Vector3 min, out Vector3 max)
            {
                Vector3 ax = rotation * new Vector3(half.x, 0f, 0f), ay = rotation * new Vector3(0f, half.y, 0f), az = rotation * new Vector3(0f, 0f, half.z);
                var e = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                min = center - e;
                max = center + e;
            }
        }

        static bool WorldBox(Collider c, out Box box)
        {
            box = default;
            if (!c.LocalBox(out Vector3 center, out Vector3 half)) return false;
            Transform t = c.transform;
            Vector3 s = t.lossyScale;
            box.center = t.TransformPoint(center);
            box.rotation = t.rotation;
            box.half = new Vector3(Math.Abs(half.x * s.x), Math.Abs(half.y * s.y), Math.Abs(half.z * s.z));
            return true;
        }

        // The enabled colliders of active objects.
        static IEnumerable<Collider> Colliders()
        {
            foreach (Object o in Engine.FindObjects(typeof(Collider)))
            {
                var c = (Collider)o;
                if (c.enabled) yield return c;
            }
        }

        // --- ray casts ---

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) =>
            Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
        {
            List<(float distance, RaycastHit hit)> hits = Cast(new Ray(origin, direction), distance, layerMask);
            hitInfo = hits.Count > 0 ? hits[0].hit : default;
            return hits.Count > 0;
        }

        public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask) =>
            Cast(ray, distance, layerMask).ConvertAll(h => h.Item2).ToArray();

        // Every box the ray enters within the distance (not those it starts inside), nearest first.
        static List<(float, RaycastHit)> Cast(Ray ray, float distance, int layerMask)
        {
            var hits = new List<(float, RaycastHit)>();
            if (ray.direction == Vector3.zero) return hits;
            foreach (Collider c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || !WorldBox(c, out Box box)) continue;
                if (box.half == Vector3.zero) continue;
                Quaternion back = Quaternion.Inverse(box.rotation);
                Vector3 o = back * (ray.origin - box.center), d = back * ray.direction;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                int nearAxis = -1;
                bool missed = false;
                for (int axis = 0; axis < 3 && !missed; axis++)
                {
                    float oa = Get(o, axis), da = Get(d, axis), h = Get(box.half, axis);
                    if (Math.Abs(da) < 1e-9f)
                    {
                        missed = oa < -h || oa > h;
                        continue;
                    }
                    float t1 = (-h - oa) / da, t2 = (h - oa) / da;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > near) { near = t1; nearAxis = axis; }
                    if (t2 < far) far = t2;
                    missed = near > far;
                }
                if (missed || nearAxis < 0 || near < 0f || near > distance) continue;
                Vector3 normal = Set(Vector3.zero, nearAxis, Get(d, nearAxis) > 0f ? -1f : 1f);
                hits.Add((near, new RaycastHit { collider = c, point = ray.origin + ray.direction * near, normal = box.rotation * normal }));
            }
            hits.Sort((a, b) => a.Item1.CompareTo(b.Item1));
            return hits;
        }

        // --- collisions ---

        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
            if (collider1 == null || collider2 == null) return;
            s_ignored.Add((collider1, collider2));
            s_ignored.Add((collider2, collider1));
        }

        // The project's layer collision matrix: all layers collide unless set otherwise.
        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            s_ignoredLayers.Add((layer1, layer2));
            s_ignoredLayers.Add((layer2, layer1));
        }

        static bool Below(Transform t, Transform root)
        {
            for (; t != null; t = t.parent)
                if (t == root) return true;
            return false;
        }

        // How far (up to the asked distance, signed) the controller's box can go along the axis before
        // it meets a solid collider, and that collider. Colliders of the controller's own object or
        // below it, ignored ones or ones of a layer its own ignores, and those it already overlaps do
        // not stop it.
        internal static Collider Sweep(CharacterController controller, int axis, ref float distance)
        {
            if (!WorldBox(controller, out Box me)) return null;
            me.Aabb(out Vector3 min, out Vector3 max);
            float allowed = Math.Abs(distance);
            Collider hit = null;
            foreach (Collider c in Colliders())
            {
                if (c == controller || c.isTrigger || Below(c.transform, controller.transform) || s_ignored.Contains((controller, c))
                    || s_ignoredLayers.Contains((controller.gameObject.layer, c.gameObject.layer))) continue;
                if (!WorldBox(c, out Box box)) continue;
                box.Aabb(out Vector3 omin, out Vector3 omax);
                bool across = true;
                for (int other = 0; other < 3; other++)
                    if (other != axis && (Get(max, other) - Get(omin, other) <= Skin || Get(omax, other) - Get(min, other) <= Skin)) across = false;
                if (!across) continue;
                float gap = distance > 0f ? Get(omin, axis) - Get(max, axis) : Get(min, axis) - Get(omax, axis);
                if (gap < -Skin || gap >= allowed) continue;
                allowed = Math.Max(gap, 0f);
                hit = c;
            }
            distance = distance > 0f ? allowed : -allowed;
            return hit;
        }

        // --- triggers ---

        static bool Moves(Collider c)
        {
            if (c is CharacterController) return true;
            for (Transform t = c.transform; t != null; t = t.parent)
                if (t.gameObject.GetComponents<Rigidbody>().Length > 0) return true;
            return false;
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (!WorldBox(a, out Box ba) || !WorldBox(b, out Box bb)) return false;
            ba.Aabb(out Vector3 amin, out Vector3 amax);
            bb.Aabb(out Vector3 bmin, out Vector3 bmax);
            return amin.x <= bmax.x && bmin.x <= amax.x && amin.y <= bmax.y && bmin.y <= amax.y && amin.z <= bmax.z && bmin.z <= amax.z;
        }

        // The frame's trigger step.
        internal static void Simulate()
        {
            var bodies = new List<Collider>();
            var triggers = new List<Collider>();
            foreach (Collider c in Colliders())
            {
                if (c.isTrigger) triggers.Add(c);
                else if (Moves(c)) bodies.Add(c);
            }
            var now = new HashSet<(Collider, Collider)>();
            foreach (Collider body in bodies)
                foreach (Collider trigger in triggers)
                    if (trigger.gameObject != body.gameObject && !s_ignored.Contains((body, trigger)) && Overlap(body, trigger))
                        now.Add((body, trigger));
            foreach (var pair in now)
                if (s_inside.Add(pair)) Tell(pair, "OnTriggerEnter");
            foreach (var pair in new List<(Collider, Collider)>(s_inside))
            {
                if (now.Contains(pair)) continue;
                s_inside.Remove(pair);
                // A collider destroyed or switched off leaves without a message.
                if (pair.Item1 && pair.Item2 && bodies.Contains(pair.Item1) && triggers.Contains(pair.Item2)) Tell(pair, "OnTriggerExit");
            }
        }

        static void Tell((Collider body, Collider trigger) pair, string message)
        {
            pair.trigger.gameObject.SendMessage(message, pair.body, SendMessageOptions.DontRequireReceiver);
            if (pair.body && pair.trigger) pair.body.gameObject.SendMessage(message, pair.trigger, SendMessageOptions.DontRequireReceiver);
        }

        internal static void Reset()
        {
            s_ignored.Clear();
            s_ignoredLayers.Clear();
            s_inside.Clear();
        }

        static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;

        static Vector3 Set(Vector3 v, int axis, float value)
        {
            if (axis == 0) v.x = value; else if (axis == 1) v.y = value; else v.z = value;
            return v;
        }
    }
}
