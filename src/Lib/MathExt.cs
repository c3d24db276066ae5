/*
 * Distance, range and angle helpers for GameObjects, MonoBehaviours and Vector3 positions. Most
 * overloads take transform positions and forward to the Vector3 form. Range checks compare squared
 * distance with the squared range and so skip a square root. It also has small Vector3 utilities
 * and Cantor IDs that MathLib builds from integer grid coordinates.
 */
using UnityEngine;
using Bravetix.Extensions.Tools;

namespace Bravetix.Lib
{
    public static class MathExt
    {
        public static bool InRange(this GameObject self, GameObject target, float range)
        {
            // The test is strictly less than, so a distance of 5 with a range of 5 gives 25 < 25,
            // which is out of range.
            return Vector3.SqrMagnitude(self.transform.position - target.transform.position) < range * range;
        }

        public static bool InRange(this GameObject self, Vector3 target, float range)
        {
            return Vector3.SqrMagnitude(self.transform.position - target) < range * range;
        }

        public static bool InRange(this MonoBehaviour self, Vector3 target, float range)
        {
            return Vector3.SqrMagnitude(self.transform.position - target) < range * range;
        }

        public static bool InRange(this MonoBehaviour self, MonoBehaviour target, float range)
        {
            return Vector3.SqrMagnitude(self.transform.position - target.transform.position) < range * range;
        }

        public static bool InRange(this MonoBehaviour self, GameObject target, float range)
        {
            return Vector3.SqrMagnitude(self.transform.position - target.transform.position) < range * range;
        }

        public static float DistanceToSqr(this GameObject self, Vector3 target)
        {
            return Vector3.SqrMagnitude(self.transform.position - target);
        }

        public static float DistanceToSqr(this MonoBehaviour self, MonoBehaviour target)
        {
            return Vector3.SqrMagnitude(self.transform.position - target.transform.position);
        }

        public static float DistanceToSqr(this MonoBehaviour self, Vector3 target)
        {
            return Vector3.SqrMagnitude(self.transform.position - target);
        }

        public static float DistanceToSqr(this Vector3 source, Vector3 target)
        {
            return Vector3.SqrMagnitude(source - target);
        }

        public static float DistanceToXZ(this GameObject self, GameObject target)
        {
            return DistanceToXZ(self.transform.position, target.transform.position);
        }

        public static float DistanceToXZ(this MonoBehaviour self, MonoBehaviour target)
        {
            return DistanceToXZ(self.transform.position, target.transform.position);
        }

        public static float DistanceToXZ(this MonoBehaviour self, Vector3 target)
        {
            return DistanceToXZ(self.transform.position, target);
        }

        /// <summary>
        /// Zeroing y ignores height, so (0, 10, 0) to (3, 0, 4) gives 5.
        /// </summary>
        public static float DistanceToXZ(this Vector3 source, Vector3 target)
        {
            Vector3 flatSource = source;
            flatSource.y = 0;

            Vector3 flatTarget = target;
            flatTarget.y = 0;

            return Vector3.Distance(flatSource, flatTarget);
        }

        public static float DistanceTo(this GameObject self, GameObject target)
        {
            return DistanceTo(self.transform.position, target.transform.position);
        }

        public static float DistanceTo(this MonoBehaviour self, MonoBehaviour target)
        {
            return DistanceTo(self.transform.position, target.transform.position);
        }

        public static float DistanceTo(this MonoBehaviour self, Vector3 target)
        {
            return DistanceTo(self.transform.position, target);
        }

        public static float DistanceTo(this Vector3 source, Vector3 target)
        {
            return Vector3.Distance(source, target);
        }

        public static bool Approximately(this Vector3 self, Vector3 other)
        {
            // A squared distance below 0.0001 means the points are less than 0.01 units apart.
            return Vector3.SqrMagnitude(self - other) < 0.0001f;
        }

        public static Vector3 XZY(this Vector3 self)
        {
            // Swaps y and z, so (1, 2, 3) becomes (1, 3, 2).
            return new Vector3(self.x, self.z, self.y);
        }

        public static float DistanceToPlayer(this Vector3 position)
        {
            // Measured to the local player's transform.
            return position.DistanceToCharacter(Player.m_localPlayer);
        }

        public static float DistanceToCharacter(this Vector3 position, Character c)
        {
            // Square root of the squared form, for callers that need the real distance.
            return Mathf.Sqrt(position.DistanceToCharacterSqr(c));
        }

        public static float DistanceToCharacterSqr(this Vector3 position, Character c)
        {
            return Vector3.SqrMagnitude(c.transform.position - position);
        }

        public static float AngleFromPlayer(this Vector3 position)
        {
            return position.AngleFromCharacter(Player.m_localPlayer);
        }

        public static float AngleFromCharacter(this Vector3 position, Character c)
        {
            var transform = c.transform;
            var forward = (position - transform.position).normalized;
            // Signed angle in degrees, from -180 to 180, about the up axis from the character's
            // forward to the target direction. The direction is not flattened, so height affects
            // it.
            return Vector3.SignedAngle(transform.forward, forward, Vector3.up);
        }

        public static float AngleFromCamera(this Vector3 position)
        {
            var cameraTransform = GameCamera.instance.m_camera.transform;
            var forward = (position - cameraTransform.position).normalized;
            // Same measure as AngleFromCharacter, but from the camera's position and forward.
            return Vector3.SignedAngle(cameraTransform.forward, forward, Vector3.up);
        }

        public static float AlignmentRatioTo(this Transform transform, Vector3 destPosition)
        {
            var normalized = (destPosition - transform.position).normalized;
            // Dot product of forward with the unit direction: 1 when facing the target, 0 when it
            // is to one side, -1 when it is directly behind.
            return Vector3.Dot(transform.forward, normalized);
        }

        public static Vector3 Abs(this Vector3 self)
        {
            return new Vector3(Mathf.Abs(self.x), Mathf.Abs(self.y), Mathf.Abs(self.z));
        }

        public static float Max(this Vector3 self)
        {
            return Mathf.Max(self.x, self.y, self.z);
        }

        public static float Min(this Vector3 self)
        {
            return Mathf.Min(self.x, self.y, self.z);
        }

        /// <summary>
        /// MathLib turns the two coordinates into one ulong that can serve as a single key.
        /// </summary>
        public static ulong GetCantorID(this Vector2i coord)
        {
            return MathLib.GetCantorID(coord.x, coord.y);
        }

        public static ulong GetCantorID(this Vector2s coord)
        {
            return MathLib.GetCantorID(coord.x, coord.y);
        }

        public static Vector2i FromCantorID(this ulong id)
        {
            // MathLib.FromCantorID gives back a coordinate pair, which is copied into a Vector2i.
            var coord = MathLib.FromCantorID(id);
            return new Vector2i(coord.x, coord.y);
        }
    }
}
