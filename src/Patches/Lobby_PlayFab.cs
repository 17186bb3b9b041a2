/*
 * Sets the member cap of PlayFab lobbies created through any public static CreateAndJoinLobby
 * overload that takes a LobbyCreateConfiguration, by editing that configuration in a Prefix before
 * the call runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using PlayFab.Multiplayer;

namespace PlayerLimitMod.Patches
{
    // The lobby's member count is set to the player limit, clamped to the SDK's own limits where it exposes them.
    [HarmonyPatch]
    static class Lobby_PlayFab
    {
        static IEnumerable<MethodBase> TargetMethods() => typeof(PlayFabMultiplayer)
            .GetMethods(BindingFlags.Public | BindingFlags.Static)
            .Where(m => m.Name == "CreateAndJoinLobby" && m.GetParameters().Any(
                p => p.ParameterType == typeof(LobbyCreateConfiguration)));

        static void Prefix(LobbyCreateConfiguration createConfiguration)
        {
            if (createConfiguration == null) return;
            uint want = (uint)PlayerLimitPlugin.MaxPlayers;
            // The bounds come from PlayFabMultiplayer fields when they exist, else 2 and 128; a
            // MaxPlayers of 200 becomes 128, and 1 becomes 2.
            uint lo = ReadLimit("LobbyMaxMemberCountLowerLimit", 2);
            uint hi = ReadLimit("LobbyMaxMemberCountUpperLimit", 128);
            if (want < lo) want = lo;
            if (want > hi) want = hi;
            createConfiguration.MaxMemberCount = want;
            PlayerLimitPlugin.Debug($"PlayFab lobby MaxMemberCount -> {want}");
        }

        static uint ReadLimit(string field, uint fallback)
        {
            try
            {
                var f = AccessTools.Field(typeof(PlayFabMultiplayer), field);
                // A missing field, a non-uint value, zero or any reflection exception all give the
                // fallback.
                if (f != null && f.GetValue(null) is uint v && v > 0) return v;
            }
            catch { }
            return fallback;
        }
    }
}
