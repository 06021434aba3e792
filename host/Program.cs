using System;
using System.IO;
using GameServer;
using Newsletter;
using UnityEngine;
using UnityEngine.Networking;

namespace Host
{
    /// <summary>
    /// Starts the game as Unity would: the servers it talks to on this machine, the first scene,
    /// then frames until the boot sequence has completed on the home screen. The REST server keeps
    /// its players in the data folder, so a start on the same folder finds the same player.
    /// </summary>
    public static class Program
    {
        private const int k_maxFrames = 36000;

        /// <summary>The newsletter service's address, as the opt-in popup names it.</summary>
        public const string NewsletterAddress = "https://newsletter-api.example/";

        public static int Main(string[] args)
        {
            if (Environment.GetEnvironmentVariable(Application.PersistentDataPathVariable) == null)
            {
                Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "game-host-" + Guid.NewGuid().ToString("N"));
            }
            var rest = new RestServer();
            rest.NewPlayersHaveFinishedTutorial = true;
            rest.KeepStateIn(Path.Combine(Application.persistentDataPath, "rest-server.json"));
            rest.Start(0);
            var newsletter = new NewsletterServer();
            newsletter.Start(0);
            UnityWebRequest.StandInRedirect(NewsletterAddress, newsletter.BaseUrl);
            var race = new RaceServer(rest);
            race.AddTrack(FirstScene.TrackLayoutGuid, FirstScene.Layout());
            race.Start(0);
            Environment.SetEnvironmentVariable("GAME_REST_HOST", rest.BaseUrl);
            Environment.SetEnvironmentVariable("GAME_RACE_SERVER_HOST", "127.0.0.1");
            Environment.SetEnvironmentVariable("GAME_RACE_SERVER_PORT", race.Port.ToString());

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
                newsletter.Stop();
                rest.Stop();
            }
        }
    }
}
