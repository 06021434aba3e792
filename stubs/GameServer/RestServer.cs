// Stand-in for the game's REST server (the backend itself is not here): an HttpListener on
// 127.0.0.1 (LoopbackServer) that answers the paths the client calls with the keys it reads
// (shared gaps doc servers.md), computed from the request and from the state it keeps in memory.
// A server given a state file (KeepStateIn) keeps its players, their tokens and social links there
// too: read when it starts, written as they change (after each request, and at Stop). This file
// holds the requests' handling, the tokens, the state file, the routing and the switches a test
// uses; the endpoints are in the other RestServer.*.cs files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public partial class RestServer : LoopbackServer
    {
        private enum TokenKind
        {
            Registration,
            Login,
            Access
        }

        private class TokenInfo
        {
            public TokenKind Kind;
            public string UserId;
            public string DeviceId;
            public bool Expired;
        }

        /// <summary>A refusal: answered with this status and {errorCode, message}.</summary>
        private class Refusal : Exception
        {
            public readonly int Status;
            public readonly string Reason;

            public Refusal(int status, string message, string reason = null) : base(message)
            {
                Status = status;
                Reason = reason;
            }
        }

        private class ForcedFailure
        {
            public int Status;
            public int Times;
        }

        /// <summary>What the state file holds.</summary>
        private class KeptState
        {
            public Dictionary<string, ServerUser> Users;
            public Dictionary<string, TokenInfo> Tokens;
            public Dictionary<string, string> SocialMappings;
        }

        private static readonly JsonSerializerSettings s_stateSettings = new JsonSerializerSettings
        {
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            DateParseHandling = DateParseHandling.None,
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };

        private readonly object m_lock = new object();
        private readonly Dictionary<string, TokenInfo> m_tokens = new Dictionary<string, TokenInfo>();
        private readonly Dictionary<string, ServerUser> m_users = new Dictionary<string, ServerUser>();
        private readonly Dictionary<string, ForcedFailure> m_forcedFailures = new Dictionary<string, ForcedFailure>();
        private readonly byte[] m_signingKey = new byte[32];
        private readonly Random m_random;
        private TimeSpan m_clockOffset = TimeSpan.Zero;
        private string m_stateFile;
        private string m_keptState;

        /// <summary>
        /// contentJson is the whole content document (content.json's shape); null loads the
        /// content.json embedded beside this file. seed feeds the crate draws and match ids.
        /// </summary>
        public RestServer(string contentJson = null, int seed = 12345)
        {
            m_random = new Random(seed);
            RandomNumberGenerator.Fill(m_signingKey);
            var chars = new char[8];
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)('A' + m_random.Next(26));
            }
            ServiceId = new string(chars);
            LoadContent(contentJson ?? ReadEmbeddedContent());
        }

        /// <summary>The race server id (8 ASCII characters) handed out by matchmaking.</summary>
        public string ServiceId { get; private set; }

        /// <summary>Server time: the machine's UTC clock, moved on by AdvanceClock.</summary>
        public DateTime Now
        {
            get { lock (m_lock) { return NowUnlocked; } }
        }

        private DateTime NowUnlocked
        {
            get { return DateTime.UtcNow + m_clockOffset; }
        }

        /// <summary>
        /// Keeps the players, their tokens and social links in the given file: read now where it
        /// exists (before Start), then written whenever they change.
        /// </summary>
        public void KeepStateIn(string path)
        {
            lock (m_lock)
            {
                m_stateFile = path;
                if (!File.Exists(path))
                {
                    return;
                }
                m_keptState = File.ReadAllText(path);
                var state = JsonConvert.DeserializeObject<KeptState>(m_keptState, s_stateSettings);
                foreach (var user in state.Users)
                {
                    m_users[user.Key] = user.Value;
                }
                foreach (var token in state.Tokens)
                {
                    m_tokens[token.Key] = token.Value;
                }
                foreach (var mapping in state.SocialMappings)
                {
                    m_socialMappings[mapping.Key] = mapping.Value;
                }
            }
        }

        /// <summary>Writes the state file when there is one and the state has changed; under m_lock.</summary>
        private void WriteState()
        {
            if (m_stateFile == null)
            {
                return;
            }
            var state = new KeptState { Users = m_users, Tokens = m_tokens, SocialMappings = m_socialMappings };
            string text = JsonConvert.SerializeObject(state, Formatting.Indented, s_stateSettings);
            if (text != m_keptState)
            {
                File.WriteAllText(m_stateFile + ".new", text);
                File.Move(m_stateFile + ".new", m_stateFile, true);
                m_keptState = text;
            }
        }

        public override void Stop()
        {
            base.Stop();
            lock (m_lock)
            {
                WriteState();
            }
        }

        /// <summary>The next `times` requests to `path` (no leading '/') are answered with `status`.</summary>
        public void FailPath(string path, int status, int times)
        {
            lock (m_lock)
            {
                m_forcedFailures[path.TrimStart('/')] = new ForcedFailure { Status = status, Times = times };
            }
        }

        /// <summary>
        /// Every access token handed out so far expires: requests with one get 401 "Expired token"
        /// until api/refresh swaps it for a new one.
        /// </summary>
        public void ExpireTokens()
        {
            lock (m_lock)
            {
                foreach (var token in m_tokens.Values)
                {
                    if (token.Kind == TokenKind.Access)
                    {
                        token.Expired = true;
                    }
                }
            }
        }

        /// <summary>Moves server time on (crate timers, free crates, weekly events, ad periods).</summary>
        public void AdvanceClock(TimeSpan delta)
        {
            lock (m_lock)
            {
                m_clockOffset += delta;
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            int status = 200;
            string reason = null;
            JObject reply;
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                string text;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    text = reader.ReadToEnd();
                }
                var body = string.IsNullOrEmpty(text) ? new JObject() : ParseObject(text);
                string auth = context.Request.Headers["Authorization"];
                string token = auth != null && auth.StartsWith("Bearer ", StringComparison.Ordinal) ? auth.Substring(7) : null;
                lock (m_lock)
                {
                    ForcedFailure forced;
                    if (m_forcedFailures.TryGetValue(path, out forced) && forced.Times > 0)
                    {
                        forced.Times--;
                        status = forced.Status;
                        reply = new JObject { ["errorCode"] = status, ["message"] = "Forced failure" };
                    }
                    else
                    {
                        reply = Route(path, body, token, context.Request.Headers["Zalnovia-Hash-Version"]);
                    }
                }
            }
            catch (Refusal refusal)
            {
                status = refusal.Status;
                reason = refusal.Reason;
                reply = new JObject { ["errorCode"] = status, ["message"] = refusal.Message };
            }
            catch (JsonException e)
            {
                status = 400;
                reply = new JObject { ["errorCode"] = status, ["message"] = e.Message };
            }
            catch (Exception e)
            {
                status = 500;
                reply = new JObject { ["errorCode"] = status, ["message"] = e.ToString() };
            }
            lock (m_lock)
            {
                WriteState();
            }
            Answer(context, status, reply, reason);
        }

        private JObject Route(string path, JObject body, string token, string hashHeader)
        {
            switch (path)
            {
                case "reg/factory": return Factory(body);
                case "api/game/register": return Register(token);
                case "api/game/login_v2": return Login(token, body);
                case "api/refresh": return Refresh(token);
            }

            var user = Authorize(token);
            switch (path)
            {
                case "api/game/associate": return Associate(user, body);
                case "api/user/recover": return Recover(user, body);
                case "api/game/sync": return Sync(user, hashHeader);
                case "api/content/latest": return LatestContent();
                case "api/user/timesync": return new JObject { ["serverTime"] = Iso(NowUnlocked) };
                case "api/game/storecontent": return StoreContent(user);
                case "api/game/purchasestoreentry": return PurchaseStoreEntry(user, body);
                case "api/game/claimoffer": return ClaimOffer(user, body);
                case "api/content/unlockcrate": return UnlockCrate(user, body);
                case "api/game/opencrate": return OpenCrate(user, body);
                case "api/game/openracecrate": return OpenRaceCrate(user);
                case "api/game/upgradecard": return UpgradeCard(user, body);
                case "api/game/equiplivery": return EquipLivery(user, body);
                case "api/game/unlocklivery": return UnlockLivery(user, body);
                case "api/user/setftueflag": return SetFtueFlag(user, body);
                case "api/game/claimstartercards": return ClaimStarterCards(user);
                case "api/game/startftuematch": return StartFtueMatch(user, body);
                case "api/game/endftuematch": return EndFtueMatch(user, body);
                case "api/user/adprogress": return AdProgress(user);
                case "debug/api/user/adprogress": return DebugAdProgress(user, body);
                case "api/game/claimad": return ClaimAd(user);
                case "api/game/claimsocialloginreward": return ClaimSocialLoginReward(user);
                case "api/game/claimratingreward": return ClaimRatingReward(user);
                case "api/game/matchmake": return Matchmake(user, body);
                case "api/game/raceroundup": return RaceRoundup(user);
                case "api/league/register": return LeagueRegister(user, body);
                case "api/league/pendingprizes": return PendingPrizes(user);
                case "api/league/weeklyleague/current": return CurrentLeague(user);
                case "api/game/claimeventprize": return ClaimEventPrize(user, body);
                case "api/social/flagleaderboard": return SocialLeaderboard(user);
            }
            if (path.StartsWith("api/league/", StringComparison.Ordinal))
            {
                var parts = path.Split('/');
                if (parts.Length == 4)
                {
                    return BucketLeaderboard(user, parts[2], parts[3]);
                }
            }
            throw new Refusal(404, "No such path: " + path);
        }

        #region sign-in

        private JObject Factory(JObject body)
        {
            string deviceId = (string)body["deviceId"] ?? string.Empty;
            return new JObject
            {
                ["registrationToken"] = MintToken(TokenKind.Registration, Guid.NewGuid().ToString(), deviceId),
                ["serverTime"] = Iso(NowUnlocked)
            };
        }

        private JObject Register(string token)
        {
            var info = CheckToken(token, TokenKind.Registration);
            ServerUser user;
            if (!m_users.TryGetValue(info.UserId, out user))
            {
                user = NewUser(info.UserId, info.DeviceId);
                m_users.Add(user.Id, user);
            }
            return new JObject
            {
                ["loginToken"] = MintToken(TokenKind.Login, user.Id, user.DeviceId),
                ["serverTime"] = Iso(NowUnlocked)
            };
        }

        /// <summary>
        /// A login token or an access token gives an access token. With a social payload that is
        /// mapped to an account, the access token is that account's.
        /// </summary>
        private JObject Login(string token, JObject body)
        {
            var info = CheckToken(token, TokenKind.Login, TokenKind.Access);
            var user = m_users[info.UserId];
            string mappedId;
            if (body["socialType"] != null && m_socialMappings.TryGetValue(SocialKey(body), out mappedId))
            {
                user = m_users[mappedId];
            }
            return new JObject
            {
                ["accessToken"] = MintToken(TokenKind.Access, user.Id, user.DeviceId),
                ["userCohortsChanged"] = false,
                ["serverTime"] = Iso(NowUnlocked)
            };
        }

        /// <summary>A known access token, expired or not, is swapped for a new one.</summary>
        private JObject Refresh(string token)
        {
            TokenInfo info;
            if (token == null || !m_tokens.TryGetValue(token, out info) || info.Kind != TokenKind.Access)
            {
                throw new Refusal(401, "Incorrect scope");
            }
            return new JObject
            {
                ["accessToken"] = MintToken(TokenKind.Access, info.UserId, info.DeviceId),
                ["serverTime"] = Iso(NowUnlocked)
            };
        }

        private ServerUser Authorize(string token)
        {
            var info = CheckToken(token, TokenKind.Access);
            return m_users[info.UserId];
        }

        private TokenInfo CheckToken(string token, params TokenKind[] kinds)
        {
            TokenInfo info;
            if (token == null || !m_tokens.TryGetValue(token, out info) || info.Expired)
            {
                throw new Refusal(401, "Expired token");
            }
            if (Array.IndexOf(kinds, info.Kind) < 0)
            {
                throw new Refusal(401, "Incorrect scope");
            }
            return info;
        }

        /// <summary>
        /// header.claims.signature, each part standard base64 without '=' padding; the claims are
        /// {userId, tokenType, deviceId, socialTypes, iat, jti}. tokenType is "registration",
        /// "login", "access", or "associate" for the access token of a social-linked account.
        /// </summary>
        private string MintToken(TokenKind kind, string userId, string deviceId)
        {
            ServerUser user;
            m_users.TryGetValue(userId, out user);
            bool associated = kind == TokenKind.Access && user != null && user.SocialTypes.Count > 0;
            var claims = new JObject
            {
                ["userId"] = userId,
                ["tokenType"] = associated ? "associate" : kind.ToString().ToLowerInvariant(),
                ["deviceId"] = deviceId,
                ["socialTypes"] = user != null ? new JArray(user.SocialTypes) : new JArray(),
                ["iat"] = new DateTimeOffset(NowUnlocked).ToUnixTimeSeconds(),
                ["jti"] = Guid.NewGuid().ToString()
            };
            string head = Base64("{\"alg\":\"HS256\",\"typ\":\"JWT\"}");
            string payload = Base64(claims.ToString(Formatting.None));
            string signature;
            using (var hmac = new HMACSHA256(m_signingKey))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(head + "." + payload))).TrimEnd('=');
            }
            string token = head + "." + payload + "." + signature;
            m_tokens[token] = new TokenInfo { Kind = kind, UserId = userId, DeviceId = deviceId };
            return token;
        }

        private static string Base64(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)).TrimEnd('=');
        }

        #endregion

        #region json helpers

        private static JObject ParseObject(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }

        /// <summary>ISO-8601 UTC with milliseconds, e.g. 2019-05-06T12:00:00.000Z.</summary>
        private static string Iso(DateTime time)
        {
            return time.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
        }

        private static JObject Reward(int type, string itemGuid, int amount, string displayIcon = "")
        {
            return new JObject { ["type"] = type, ["itemGUID"] = itemGuid, ["amount"] = amount, ["displayIcon"] = displayIcon };
        }

        private static string Text(JObject body, string key)
        {
            var token = body[key];
            return token == null || token.Type == JTokenType.Null ? null : (string)token;
        }

        private static string Require(JObject body, string key)
        {
            string value = Text(body, key);
            if (string.IsNullOrEmpty(value))
            {
                throw new Refusal(400, "Missing " + key);
            }
            return value;
        }

        #endregion
    }
}
