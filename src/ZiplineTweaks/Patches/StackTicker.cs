using System;
using UnityEngine;

namespace ZiplineTweaks.Patches;

/// <summary>
/// MonoBehaviour that calls <see cref="StackSender.SendNext"/> once
/// <see cref="StackSender.NextAt"/> is reached (disabled between sends).
/// </summary>
public class StackTicker : MonoBehaviour
{
    /// <summary>
    /// Il2CppInterop needs this pointer constructor for injected types.
    /// </summary>
    public StackTicker(IntPtr ptr) : base(ptr) { }

    private void Update()
    {
        // Checked every frame, but only while a send is pending.
        if (Time.time >= StackSender.NextAt)
            StackSender.SendNext();
    }
}
