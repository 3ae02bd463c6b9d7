// Stand-in for the game's message line and network, which are not rebuilt here.
using System;
using UnityEngine;

public class HudGui : MonoBehaviour
{
    public static HudGui? _instance;

    public void DisplayGeneralMessage(string text, float seconds, UnityEngine.Object icon) =>
        Console.WriteLine($"[Message line, {seconds} s] {text}");
}

public static class BoltNetwork
{
    // This machine hosts.
    public static bool isClient => false;
}
