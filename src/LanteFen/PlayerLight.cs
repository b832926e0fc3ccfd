using System.Collections.Generic;
using UnityEngine;

namespace LanteFen;

// Scales every renderer and mask of a light emitter. Emitters owned by a
// Build are left alone.

internal static class PlayerLight
{
    /// <summary>
    /// Keyed by native pointer, so the parent Build lookup runs only once per emitter.
    /// </summary>
    private static readonly Dictionary<nint, bool> IsPlayerEmitter = new();
    private static readonly List<nint> Scaled = new(8);

    public static void Scale(LightEmitter emitter, float multiplier)
    {
        if (!IsPlayerEmitter.TryGetValue(emitter.Pointer, out var isPlayer))
        {
            isPlayer = emitter.GetComponentInParent<Build>() == null;
            IsPlayerEmitter[emitter.Pointer] = isPlayer;
        }

        if (!isPlayer)
        {
            return;
        }

        // Cleared on each call, so the duplicate check covers one emitter only.
        Scaled.Clear();
        Apply(emitter.lightRenderer, multiplier);
        Apply(emitter.smallLightRenderer, multiplier);
        Apply(emitter.smallMask, multiplier);
        Apply(emitter.bigMask, multiplier);
        Apply(emitter.shadowMask, multiplier);
        Apply(emitter.backgroundMask, multiplier);
    }

    // A given transform can be shared by several components, handle it only once.
    private static void Apply(Component component, float multiplier)
    {
        if (component == null)
        {
            return;
        }

        var transform = component.transform;
        if (Scaled.Contains(transform.Pointer))
        {
            return;
        }

        Scaled.Add(transform.Pointer);
        // Multiplies the current scale, so repeated calls compound: two calls with 2 give 4.
        transform.localScale *= multiplier;
    }
}
