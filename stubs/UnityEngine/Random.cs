// Stand-in for the Unity engine: Random.
namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random s_Random = new System.Random();

        // An int in [min, max); min when the range is empty.
        public static int Range(int min, int max) { return max > min ? s_Random.Next(min, max) : min; }
    }
}
