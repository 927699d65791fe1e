using System.Collections.Generic;
using UnityEngine;

public static class RandomUtils
{
    // elements.Value is weight
    public static T GetRandomElementWeighted<T>(Dictionary<T, int> elements)
    {
        // Keys are running weight sums: A=1, B=3 give keys 1 and 4. A zero weight adds no key, as
        // it would repeat a sum and can never be picked.
        Dictionary<int, T> weightElementPairs = new Dictionary<int, T>();
        
        int weightSum = 0;
        foreach (KeyValuePair<T, int> pair in elements)
        {
            weightSum += pair.Value;
            if (pair.Value != 0)
            {
                weightElementPairs.Add(weightSum, pair.Key);
            }
        }
        
        // Range excludes the max, so results are 0..3: 0 picks A and 1–3 pick B. Empty input
        // returns default(T).
        int randomResult = UnityEngine.Random.Range(0, weightSum);
        foreach (KeyValuePair<int, T> pair in weightElementPairs)
        {
            if (randomResult < pair.Key)
            {
                return pair.Value;
            }
        }

        return default(T);
    }

    public static float Gaussian(float mu = 0, float sigma = 1)
    {
        // u1 starts above 0, since the log of 0 is infinite.
        var u1 = UnityEngine.Random.Range(float.Epsilon, 1f);
        var u2 = UnityEngine.Random.Range(0f, 1f);

        // Box–Muller transform: two uniform values give one standard normal sample.
        var randStdNormal = System.Math.Sqrt(-2.0 * System.Math.Log(u1)) * System.Math.Sin(2.0 * System.Math.PI * u2);
        // Example: mu = 10 and sigma = 2 turn 1.5 into 13.
        var randNormal = mu + sigma * randStdNormal;

        return (float)randNormal;
    }
}
