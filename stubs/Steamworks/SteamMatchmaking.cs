// Stand-in for the Steam SDK's matchmaking: a lobby of the asked size, made at once; no Steam client behind it.
using System.Threading.Tasks;

namespace Steamworks
{
    public class Lobby
    {
        public int MaxMembers { get; set; }
    }

    public static class SteamMatchmaking
    {
        public static Task<Lobby> CreateLobbyAsync(int maxMembers) => Task.FromResult(new Lobby { MaxMembers = maxMembers });
    }
}
