/*
 * Patches the method that the Il helper finds for MainMenu's CreateSteamLobby with a transpiler,
 * and leaves all choice and rewriting of instructions to Il.ReplaceSix with the arguments shown.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace PlayerLimitMod.Patches
{
    // The fixed lobby size passed to CreateLobbyAsync and set_MaxMembers -> PlayerLimitPlugin.MaxPlayers
    [HarmonyPatch]
    static class Lobby_Steam
    {
        static MethodBase TargetMethod() => Il.StateMachineMoveNext(typeof(MainMenu), "CreateSteamLobby");
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> code) =>
            Il.ReplaceSix(code, Il.FeedsCall("CreateLobbyAsync", "set_MaxMembers"), 2, "MainMenu.CreateSteamLobby");
    }
}
