using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinemachine;
using QuaroLia;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngineNetStandard;

namespace Host
{
    // The race's scene data: the track and its prefab, the cars, the teams' loadouts, the series.
    public partial class FirstScene
    {
        private F1TrackData m_track;

        private F1TrackData Track()
        {
            return m_track ?? (m_track = Asset<F1TrackData>(track =>
            {
                track.name = "Track";
                track.PrefabName = "Track";
                track.TrackLayoutGUID = TrackLayoutGuid;
                track.TrackDataGUID = TrackDataGuid;
                track.NumberOfLaps = 3;
                track.Weather = new FixedWeather(WeatherType.Dry);
                UnityEngine.Resources.Add("Tracks/Track", TrackPrefab());
            }));
        }

        /// <summary>
        /// The track's prefab: its race manager, the client track with its camera rig, and the
        /// layout; the client track's optional pieces (renderers, effects, audio) are left out. The
        /// pit crew the client track puts at the pit box is in Resources.
        /// </summary>
        private GameObject TrackPrefab()
        {
            GameObject prefab = Child(m_assets, "Track", typeof(RaceManager));
            GameObject track = Child(prefab, nameof(ClientTrack), typeof(ClientTrack));
            Child(track, nameof(AITrack), typeof(AITrack)).GetComponent<AITrack>().layout = Layout();
            Set(track.GetComponent<ClientTrack>(), "m_cameraController", Cameras(Child(track, nameof(CameraController), typeof(CameraController))));
            UnityEngine.Resources.Add("PitStopAnimation", Prefab("PitStopAnimation", typeof(Animator), typeof(PitStopAnimationController)));
            return prefab;
        }

        /// <summary>
        /// The race's cameras, each from a prefab: the brain, the aerial and whole-track cameras,
        /// and the finish, pit stop and start shots (the start with one camera on a timeline).
        /// </summary>
        private CameraController Cameras(GameObject owner)
        {
            var cameras = owner.GetComponent<CameraController>();
            Set(cameras, "m_raceCameraPrefab", Prefab("RaceCamera", typeof(Camera), typeof(CinemachineBrain)).GetComponent<CinemachineBrain>());
            Set(cameras, "m_aerialCameraPrefab", Prefab("AerialCamera", typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>());
            Set(cameras, "m_entireTrackCameraPrefab", Prefab("EntireTrackCamera", typeof(CinemachineVirtualCamera)).GetComponent<CinemachineVirtualCamera>());
            Set(cameras, "m_raceFinishCamerasPrefab", Prefab("RaceFinishCameras", typeof(TrackDistanceCameras)));
            Set(cameras, "m_pitStopCamerasPrefab", Prefab("PitStopCameras", typeof(PitStopCameraController)));
            GameObject start = Prefab("StartCameras", typeof(StartCameraController));
            var shot = Child(start, "Shot", typeof(CinemachineVirtualCamera), typeof(PlayableDirector)).GetComponent<CinemachineVirtualCamera>();
            start.GetComponent<StartCameraController>().m_establishingCameras = new[] { shot };
            start.GetComponent<StartCameraController>().m_startCameras = new[] { shot };
            Set(cameras, "m_startCamerasPrefab", start);
            return cameras;
        }

        /// <summary>
        /// The track's layout: a rounded oval, two 300 m straights joined by half circles of 80 m,
        /// 12 m wide, points about 10 m apart, the pit box halfway down the start straight.
        /// </summary>
        public static TrackLayout Layout()
        {
            var centre = new List<HVector3>();
            for (float z = 0f; z < 300f; z += 10f)
            {
                centre.Add(new HVector3(0f, 0f, z));
            }
            for (int i = 0; i < 25; i++)
            {
                double a = Math.PI * i / 25;
                centre.Add(new HVector3(80f - 80f * (float)Math.Cos(a), 0f, 300f + 80f * (float)Math.Sin(a)));
            }
            for (float z = 300f; z > 0f; z -= 10f)
            {
                centre.Add(new HVector3(160f, 0f, z));
            }
            for (int i = 0; i < 25; i++)
            {
                double a = Math.PI * i / 25;
                centre.Add(new HVector3(80f + 80f * (float)Math.Cos(a), 0f, -80f * (float)Math.Sin(a)));
            }

            var layout = new TrackLayout();
            for (int i = 0; i < centre.Count; i++)
            {
                HVector3 dir = (centre[(i + 1) % centre.Count] - centre[i]).Normalized();
                var left = new HVector3(-dir.z, 0f, dir.x);
                layout.TrackPoints.Add(new AITrackPoint
                {
                    Type = i == 15 ? AITrackPoint.EType.PitStop : AITrackPoint.EType.Normal,
                    PositionLeft = centre[i] + left * 6f,
                    PositionRight = centre[i] - left * 6f,
                    KerbWidthLeft = 1f,
                    KerbWidthRight = 1f
                });
            }
            return layout;
        }

        /// <summary>
        /// A car prefab: the car in the game's liveries, with its marker (on a canvas of its own)
        /// and effects.
        /// </summary>
        private ClientCar Car(string name)
        {
            GameObject prefab = Prefab(name, typeof(ClientCar), typeof(CarSprite), typeof(CarEffects));
            Child(prefab, nameof(Canvas), typeof(Canvas));
            Set(prefab.GetComponent<ClientCar>(), "m_playerLivery", Game.PlayerLivery);
            Set(prefab.GetComponent<ClientCar>(), "m_rivalLivery", Game.RivalLivery);
            return prefab.GetComponent<ClientCar>();
        }

        /// <summary>
        /// A livery of the given catalogue.
        /// </summary>
        private CarLivery Livery(LiveriesDatabase liveries)
        {
            return Asset<CarLivery>(livery => Set(livery, "m_database", liveries));
        }

        /// <summary>
        /// A team's loadout: the starter cards at level 1.
        /// </summary>
        private TeamLoadout Loadout()
        {
            return Asset<TeamLoadout>(loadout =>
            {
                CardIdentifier[] cards = loadout.Data.Cards();
                for (int i = 0; i < cards.Length; i++)
                {
                    cards[i].Guid = s_starterCards[i];
                    cards[i].Level = 1;
                }
            });
        }

        /// <summary>
        /// An easy race: the track, the player's and the rival's teams and ten more.
        /// </summary>
        private LocalRaceConfig RaceConfig()
        {
            return Asset<LocalRaceConfig>(config =>
            {
                config.Tracks = new[] { Track() };
                config.HasRival = true;
                config.m_loadouts = Enumerable.Range(0, 12).Select(i => Loadout()).ToArray();
            });
        }

        private SeriesList SeriesList()
        {
            return Asset<SeriesList>(list =>
            {
                var series = new Series { m_seriesTitle = "Series", m_showInList = true, m_trackDatas = new[] { Track() } };
                foreach (FieldInfo team in typeof(Series).GetFields().Where(field => field.FieldType == typeof(TeamLoadout)))
                {
                    team.SetValue(series, Loadout());
                }
                Set(list, "m_series", new[] { series });
            });
        }
    }
}
