// Stand-in for the PlayFab Multiplayer SDK's lobby calls: makes a lobby of the asked size; no service behind it.
namespace PlayFab.Multiplayer
{
    public class LobbyCreateConfiguration
    {
        public uint MaxMemberCount;
    }

    public class Lobby
    {
        public uint MaxMemberCount { get; }

        internal Lobby(uint maxMemberCount) { MaxMemberCount = maxMemberCount; }
    }

    public static class PlayFabMultiplayer
    {
        public static uint LobbyMaxMemberCountLowerLimit = 2;
        public static uint LobbyMaxMemberCountUpperLimit = 128;

        public static Lobby CreateAndJoinLobby(LobbyCreateConfiguration createConfiguration) =>
            new Lobby(createConfiguration.MaxMemberCount);
    }
}
