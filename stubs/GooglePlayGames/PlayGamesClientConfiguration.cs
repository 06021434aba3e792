// Stand-in for the Google Play Games plugin (GooglePlayGames.BasicApi.PlayGamesClientConfiguration
// and its Builder): the sign-in service is not here, so the configuration carries nothing to it.
namespace GooglePlayGames.BasicApi
{
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder AddOauthScope(string scope)
            {
                return this;
            }

            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}
