using System;
using System.IO;
using GameServer;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Starts the game as Unity would: the servers it talks to on this machine, the first scene,
    /// then frames until the boot sequence has completed on the home screen.
    /// </summary>
    public static class Program
    {
        private const int k_maxFrames = 36000;

        public static int Main(string[] args)
        {
            var rest = new RestServer();
            rest.NewPlayersHaveFinishedTutorial = true;
            rest.Start(0);
            var race = new RaceServer(rest);
            race.AddTrack(FirstScene.TrackLayoutGuid, FirstScene.Layout());
            race.Start(0);
            Environment.SetEnvironmentVariable("GAME_REST_HOST", rest.BaseUrl);
            Environment.SetEnvironmentVariable("GAME_RACE_SERVER_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("GAME_RACE_SERVER_PORT", race.Port.ToString());
            if (Environment.GetEnvironmentVariable(Application.PersistentDataPathVariable) == null)
            {
                Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N"));
            }

            try
            {
                FirstScene scene = FirstScene.Build();
                EventRouter.Global.Subscribe((code, screen) => Console.WriteLine("[Host] Screen opened: " + screen), ZalnoviaUIEventCode.ScreenOpened);
                string failure = scene.RunUntilBooted(k_maxFrames);
                if (failure != null)
                {
                    Console.Error.WriteLine("[Host] Boot did not complete: " + failure);
                    return 1;
                }
                Console.WriteLine("[Host] Booted to the home screen in " + Time.frameCount + " frames.");
                return 0;
            }
            finally
            {
                race.Stop();
                rest.Stop();
            }
        }
    }
}
