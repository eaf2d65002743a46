/*
 * Appends the taming time left, read from the creature's ZDO, to the hover text of an animal whose
 * taming is under way.
 */
using HarmonyLib;
using UnityEngine;

namespace ObdeVex
{
    /// <summary>
    /// Adds the taming time that is left to an untamed animal's hover text while
    /// taming is under way.
    /// </summary>
    [HarmonyPatch(typeof(Tameable), "GetHoverText")]
    internal static class TameTimer
    {
        private static void Postfix(Tameable __instance, ref string __result)
        {
            if (string.IsNullOrEmpty(__result) || __instance.IsTamed()) return;

            var nview = __instance.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) return;
            ZDO zdo = nview.GetZDO();
            if (zdo == null) return;

            // An unset value defaults to the full taming time, which the next check rejects. So an
            // animal with no recorded progress shows no timer.
            float left = zdo.GetFloat(ZDOVars.s_tameTimeLeft, __instance.m_tamingTime);
            if (left <= 0f || left >= __instance.m_tamingTime) return;

            __result = __result + "\n" + Format(left) + " left";
        }

        private static string Format(float seconds)
        {
            // Seconds round up: 125.3 becomes 126 and shows as 2m 6s, while 42 shows as 42s.
            int total = Mathf.CeilToInt(seconds);
            int minutes = total / 60;
            int secs = total % 60;
            return minutes > 0 ? $"{minutes}m {secs}s" : $"{secs}s";
        }
    }
}
