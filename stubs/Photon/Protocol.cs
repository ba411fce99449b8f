// The wire protocol between the PUN stand-in and the server stand-in (stubs/PhotonServer), which
// links this file. Not Photon's protocol: one byte of Op, then the fields each side writes.
namespace Photon
{
    internal enum Op : byte { Join, Open, Event, Drop, Ping, RoomList, Joined, JoinFailed, Entered, Left }

    /// <summary>Who an Event goes to.</summary>
    internal static class Target
    {
        public const byte Others = 0, All = 1, Master = 2;
    }
}
