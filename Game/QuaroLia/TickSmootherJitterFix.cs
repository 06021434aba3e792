namespace QuaroLia
{
    using System;
    using System.Collections.Generic;
    using QuaroLia.Messages;
    using UnityEngineNetStandard;

    ///<summary>

        /// Shows the race a little behind the server's ticks, blending between the two ticks either
        /// side of the time shown, so ticks that arrive unevenly still move the cars evenly. When no
        /// newer tick has come the client's copy of the race guesses on from the last one.
        ///
        ///</summary>
    public class TickSmootherJitterFix : ITickSmoother
    {
        /// <summary>
        /// How far behind the newest tick the race is shown, in seconds.
        /// </summary>
        public const float Delay = 0.1f;

        /// <summary>
        /// Falling further behind than this skips ahead.
        /// </summary>
        private const float k_maxLag = 0.5f;

        private const int k_maxTicks = 32;

        /// <summary>
        /// The share of its distance from the target the shown clock closes each step.
        /// </summary>
        private const float k_catchUp = 0.1f;

        private readonly LocalPredictionRace m_race;
        private readonly List<RaceTickFast> m_ticks = new List<RaceTickFast>();
        private float m_shownTime;
        private float m_predictedTime;
        private int m_predictions;
        private readonly Dictionary<byte, byte> m_sectorsShown = new Dictionary<byte, byte>();

        public TickSmootherJitterFix(LocalPredictionRace race)
        {
            m_race = race;
        }

        public string DebugString
        {
            get { return string.Format("Jitter fix: {0} ticks, shown {1:0.00}s, {2} predicted", m_ticks.Count, m_shownTime, m_predictions); }
        }

        public void PutTick(RaceTickFast tick)
        {
            RaceTickFast latest = m_ticks.Count > 0 ? m_ticks[m_ticks.Count - 1] : null;
            if (latest != null && tick.RaceTime < latest.RaceTime)
            {
                return;
            }
            if (latest != null && tick.RaceTime == latest.RaceTime)
            {
                m_ticks[m_ticks.Count - 1] = tick;
            }
            else
            {
                m_ticks.Add(tick);
            }
            if (m_ticks.Count > k_maxTicks)
            {
                m_ticks.RemoveAt(0);
            }

            m_race.SyncTo(tick);
            m_predictedTime = tick.RaceTime;
        }

        public RaceTickFast GetTick(float deltaTime)
        {
            if (m_ticks.Count == 0)
            {
                return null;
            }

            RaceTickFast latest = m_ticks[m_ticks.Count - 1];
            if (latest.RaceTime <= 0f)
            {
                m_shownTime = 0f;
                return latest;
            }

            // The clock shown runs with the frames and is drawn towards Delay behind the newest
            // tick; far off, it jumps there. It never goes back: ahead of the ticks, it waits.
            float target = latest.RaceTime - Delay;
            float time = m_shownTime + deltaTime;
            if (Math.Abs(time - target) > k_maxLag)
            {
                time = target;
            }
            else
            {
                time += (target - time) * k_catchUp;
            }
            m_shownTime = Math.Max(m_shownTime, time);

            if (m_shownTime > latest.RaceTime)
            {
                // Out of ticks: the copy of the race runs on from the last one.
                m_predictions++;
                RaceTickFast predicted = m_race.Predict(m_shownTime - m_predictedTime);
                m_predictedTime = m_shownTime;
                RaceTickFast guess = latest.WithPredictionDataFrom(predicted);
                // A guessed car past the line is on the next lap.
                for (int i = 0; i < guess.TickUpdates.Length; i++)
                {
                    guess.TickUpdates[i].ElapsedSectors = predicted.TickUpdates[i].ElapsedSectors;
                }
                return shown(guess);
            }

            int next = m_ticks.FindIndex(t => t.RaceTime >= m_shownTime);
            RaceTickFast after = m_ticks[next];
            if (next == 0 || after.TickUpdates.Length != m_ticks[next - 1].TickUpdates.Length)
            {
                return shown(after.WithAdjustments());
            }

            RaceTickFast before = m_ticks[next - 1];
            float span = after.RaceTime - before.RaceTime;
            float t = span > 0f ? (m_shownTime - before.RaceTime) / span : 1f;

            var positions = new HVector2[before.TickUpdates.Length];
            var yaws = new float[before.TickUpdates.Length];
            for (int i = 0; i < positions.Length; i++)
            {
                CarTickFast a = before.TickUpdates[i];
                CarTickFast b = after.TickUpdates[i];
                positions[i] = new HVector2((b.WorldPosX - a.WorldPosX) * t, (b.WorldPosY - a.WorldPosY) * t);
                yaws[i] = angleBetween(a.Yaw, b.Yaw) * t;
            }

            RaceTickFast blended = before.WithAdjustments(positions, yaws);
            blended.RaceTime = m_shownTime;

            // A car blended past the line is on the lap it is drawn on, as the copy of the race
            // reconciles a position by the line with its sector count.
            TrackLayout layout = m_race.TrackLayout;
            for (int i = 0; i < positions.Length; i++)
            {
                CarTickFast car = blended.TickUpdates[i];
                if (car.ElapsedSectors % layout.NumSectors == layout.NumSectors - 1 && after.TickUpdates[i].ElapsedSectors > car.ElapsedSectors
                    && layout.GetTrackDistanceFromPosition(layout.GetPrevSpan(car.NextSpan, false), car.NextSpan, new HVector2(car.WorldPosX, car.WorldPosY)) < layout.TrackDistance * 0.5f)
                {
                    blended.TickUpdates[i].ElapsedSectors++;
                }
            }
            return shown(blended);
        }

        /// <summary>
        /// A tick of the smoother's own, with no car's sector count below one shown before: a
        /// guess may have passed the line a little before the server did, and the lap shown is
        /// not taken back.
        /// </summary>
        private RaceTickFast shown(RaceTickFast tick)
        {
            for (int i = 0; i < tick.TickUpdates.Length; i++)
            {
                byte before;
                if (m_sectorsShown.TryGetValue(tick.TickUpdates[i].index, out before) && tick.TickUpdates[i].ElapsedSectors < before)
                {
                    tick.TickUpdates[i].ElapsedSectors = before;
                }
                m_sectorsShown[tick.TickUpdates[i].index] = tick.TickUpdates[i].ElapsedSectors;
            }
            return tick;
        }

        /// <summary>
        /// The shortest turn from one yaw to another, in radians.
        /// </summary>
        private static float angleBetween(float from, float to)
        {
            double delta = (to - from) % (2.0 * Math.PI);
            if (delta > Math.PI)
            {
                delta -= 2.0 * Math.PI;
            }
            else if (delta < -Math.PI)
            {
                delta += 2.0 * Math.PI;
            }
            return (float)delta;
        }
    }
}
