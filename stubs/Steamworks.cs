// Stand-in for Steamworks.NET: the chat room enter responses the lobby reports.
namespace Steamworks
{
    public enum EChatRoomEnterResponse
    {
        k_EChatRoomEnterResponseSuccess = 1,
        k_EChatRoomEnterResponseDoesntExist = 2
    }
}
