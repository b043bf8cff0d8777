using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Nest.Photon;
using Xunit;

// The handler's wait loops each keep a thread-pool thread busy, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Nest.Photon.Tests
{
    internal static class Handlers
    {
        /// <summary>A version of its own keeps each test's rooms apart on the service.</summary>
        public static PhotonSettings NewSettings()
        {
            return new PhotonSettings { PhotonAppId = "nest-tests", AppVersion = Guid.NewGuid().ToString() };
        }

        public static async Task<PhotonRoomHandler> Connect(PhotonSettings settings, string userId)
        {
            PhotonRoomHandler handler = new PhotonRoomHandler(settings);
            handler.SetAuth(userId);
            Assert.True((await handler.ConnectToMaster()).Success);
            return handler;
        }

        /// <summary>A host and a guest that met through random matchmaking.</summary>
        public static async Task<(PhotonRoomHandler host, PhotonRoomHandler guest)> HostAndGuest()
        {
            PhotonSettings settings = NewSettings();
            PhotonRoomHandler host = await Connect(settings, "host");
            Assert.True((await host.JoinOrCreateRandomRoom(2)).Success);
            PhotonRoomHandler guest = await Connect(settings, "guest");
            Assert.True((await guest.JoinOrCreateRandomRoom(2)).Success);
            return (host, guest);
        }

        public static void WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "Timed out waiting");
                Thread.Sleep(20);
            }
        }
    }
}
