// Stand-in for Matcha.Unity's random numbers.
namespace Matcha.Unity
{
    public static class Rand
    {
        /// <summary>An int from min to max, both included (BattlePanel draws its ad reward, items 31 to 33, with it).</summary>
        public static int Range(int min, int max)
        {
            return UnityEngine.Random.Range(min, max + 1);
        }
    }
}
