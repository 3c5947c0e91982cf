/*
 * Maps a progress value t through one of several named curves chosen by string in easing; Door
 * uses the SinInOut curve for its panels.
 */
using UnityEngine;

public class Easing
{

    public const string ElasticIn = "elasticIn";
    public const string CubicOut = "cubicOut";
    public const string CubicIn = "cubicIn";
    public const string Linear = "linear";
    public const string SinInOut = "sinInOut";

    static float quadIn(float t)
    {
        return Mathf.Sqrt(t);
    }

    static float cubicIn(float t)
    {
        // Raises t to the power 0.3, so early progress is fast: 0.5 maps to about 0.81.
        return Mathf.Pow(t, 0.3f);
    }

    static float cubicOut(float t)
    {
        return Mathf.Pow(t, 2f);
    }

    static float elasticIn(float t)
    {
        var p = 0.5f;
        return (Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - p / 4f) * (2f * Mathf.PI) / p) + 1);
    }

    static float elasticOut(float t)
    {
        var p = 0.5f;
        return (Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - p / 4f) * (2f * Mathf.PI) / p) + 1);
    }

    static float linear(float t)
    {
        return t;
    }

    static float sinInOut(float t)
    {
        // The argument is t divided by 0.2π, so t=1 gives about 1.59 radians and a result near
        // 0.9996, and t=0.5 gives about 0.51.
        return Mathf.Pow(Mathf.Sin(t / (0.2f * Mathf.PI)), 2);
    }

    public static float easing(string function, float t) 
    {
        if (function == ElasticIn)
        {
            return elasticIn(t);
        }
        else if (function == CubicOut) 
        {
            return cubicOut(t);
        }
        else if (function == CubicIn) 
        {
            return cubicIn(t);
        }
        else if (function == Linear) 
        {
            return linear(t);
        }
        else if (function == SinInOut) 
        {
            return sinInOut(t);
        }

        // Unknown names fall through to linear behaviour, returning t unchanged.
        return t;
    }
}
