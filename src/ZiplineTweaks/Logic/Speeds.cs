using System;

namespace ZiplineTweaks.Logic;

/// <summary>
/// The speed rules of the patches: a setting's multiplier, the cap before the end of the line
/// and how the speed comes down to it, and the time between items sent by one press.
/// </summary>
internal static class Speeds
{
    /// <summary>A multiplier of 0 or less stands for "the game's value".</summary>
    internal static bool IsUsable(float multiplier) => multiplier > 0f;

    internal static float Scaled(float value, float multiplier) => IsUsable(multiplier) ? value * multiplier : value;

    /// <summary>
    /// The highest speed allowed <paramref name="distance"/> metres before the let-go point, on a
    /// constant braking from <paramref name="speed"/> at the slow-down distance to the game's
    /// speed at 0. A slower rider meets this curve later, so it starts braking later on its own.
    /// </summary>
    internal static float BrakeCap(float speed, float gameSpeed, float distance, float slowDownDistance)
    {
        if (slowDownDistance <= 0f || speed <= gameSpeed) return speed;
        var d = Math.Clamp(distance, 0f, slowDownDistance);
        var cap = MathF.Sqrt(gameSpeed * gameSpeed + (speed * speed - gameSpeed * gameSpeed) * d / slowDownDistance);
        // Held in range against rounding: never slower than the game, never above the top speed.
        return Math.Clamp(cap, gameSpeed, speed);
    }

    /// <summary>The braking of <see cref="BrakeCap"/>, in m/s².</summary>
    internal static float Deceleration(float speed, float gameSpeed, float slowDownDistance) =>
        slowDownDistance <= 0f || speed <= gameSpeed ? 0f : (speed * speed - gameSpeed * gameSpeed) / (2f * slowDownDistance);

    /// <summary>
    /// The top speed to write in this update: a target below the current speed is reached at the
    /// braking rate, so a cap that drops comes in smoothly instead of at once.
    /// </summary>
    internal static float Eased(float target, float current, float braking, float deltaTime) =>
        current <= target || braking <= 0f ? target : Math.Max(target, current - braking * deltaTime);

    /// <summary>Seconds an item needs, from rest under <paramref name="pull"/> m/s², to cover <paramref name="spacing"/> metres.</summary>
    internal static float SendDelay(float spacing, float pull) =>
        spacing <= 0f || pull <= 0f ? 0f : MathF.Sqrt(2f * spacing / pull);

    /// <summary>Fixed cases through the rules, so a broken build stops at load with one clear error.</summary>
    internal static void SelfCheck()
    {
        Check("BrakeCap at the let-go point", BrakeCap(45f, 15f, 0f, 30f), 15f);
        Check("BrakeCap where braking starts", BrakeCap(45f, 15f, 30f, 30f), 45f);
        Check("Scaled by 0", Scaled(15f, 0f), 15f);
        Check("Eased step", Eased(15f, 45f, 30f, 0.5f), 30f);
        Check("Eased floor", Eased(15f, 16f, 30f, 0.5f), 15f);
    }

    private static void Check(string name, float actual, float expected)
    {
        if (Math.Abs(actual - expected) > 0.001f)
            throw new InvalidOperationException($"Speeds self-check failed: {name} gave {actual}, not {expected}.");
    }
}
