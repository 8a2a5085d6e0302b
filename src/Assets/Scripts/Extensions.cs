/*
 * Extension methods that map a float linearly from one range onto another, destroy every child of
 * a Transform, and test a JsonData object for a key.
 */
using UnityEngine;
using LitJson;

namespace Extensions
{
    public static class Extensions
    {
        // Maps value from the range inMin..inMax linearly onto outMin..outMax
        public static float ScaleInRange(this float value, float inMin, float inMax, float outMin, float outMax)
        {
            // No clamping is applied. For example, 5 in 0..10 onto 100..200 gives 100 + 5 * 100 /
            // 10 = 150, and 15 gives 250.
            return outMin + (value - inMin) * (outMax - outMin) / (inMax - inMin);
        }

        public static void DestroyAllChildren(this Transform transform)
        {
            foreach (Transform child in transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        public static bool HasKey(this JsonData data, string key)
        {
            return data.ContainsKey(key);
        }
    }
}
