using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs that rest on a service outside the game, in the booted game: the newsletter opt-in
/// and the Google Play sign-in.
/// </summary>
[Collection("Booted game")]
public class OutsideServicesTests
{
    private readonly BootedGame m_game;

    public OutsideServicesTests(BootedGame game)
    {
        m_game = game;
    }

    private void NothingThrewSince(int exceptions)
    {
        Assert.True(m_game.Exceptions.Count == exceptions, string.Join("\n", m_game.Exceptions.Skip(exceptions)));
    }

    [Fact]
    public void TheOptInPopupSignsUpAValidFormAndRefusesOneWithoutAnEmail()
    {
        // Opened as the home screen opens it after a race in a later session.
        m_game.Home();
        int exceptions = m_game.Exceptions.Count;
        ZalnoviaScreenManager.OpenPopup(PopupNames.OptInPopup);
        m_game.RunFramesUntil(() => m_game.Open<UIOptInPopup>() != null);
        var popup = m_game.Open<UIOptInPopup>();
        popup.m_firstName.text = "Ada";
        popup.m_lastName.text = "Racer";
        popup.m_dayDOB.text = "07";
        popup.m_monthDOB.text = "03";
        popup.m_yearDOB.text = "2001";
        m_game.Tap(popup, "OnAgreeToTerms");

        // No email: the error, and nothing sent.
        int signUps = m_game.Newsletter.SignUps.Length;
        m_game.Tap(popup, "Submit");
        m_game.RunFrames(20);
        Assert.True(popup.m_error.activeSelf);
        Assert.Equal(Game.Localise(LocalisationKeys.OPTIN_ERROR_EMAIL), popup.m_errorText.text);
        Assert.Equal(signUps, m_game.Newsletter.SignUps.Length);

        // A valid form: the service holds the sign-up and the popup shows its success layout.
        popup.m_email.text = "ada@example.com";
        m_game.Tap(popup, "Submit");
        m_game.RunFramesUntil(() => popup.m_successLayout.activeSelf);
        Assert.True(popup.m_successLayout.activeSelf);
        Assert.False(popup.m_formLayout.activeSelf);
        JObject form = m_game.Newsletter.SignUps.Last();
        Assert.Equal(("ada@example.com", "Ada", "Racer", "2001-3-7"), ((string)form["EmailAddress"], (string)form["FirstName"], (string)form["LastName"], (string)form["DOB"]));
        Assert.Equal(signUps + 1, m_game.Newsletter.SignUps.Length);
        NothingThrewSince(exceptions);
        m_game.Home();
    }

    [Fact]
    public void AGooglePlaySignInLinksTheAccountAndAnotherDeviceFlipsToIt()
    {
        m_game.Home();
        int exceptions = m_game.Exceptions.Count;
        string code = Guid.NewGuid().ToString();
        PlayGamesPlatform.StandInSignIn("gpg-player", code);
        try
        {
            // A first boot on this device signs in to Google Play and links the account.
            m_game.ClearSave();
            Assert.Null(m_game.Scene.RunUntilBooted(36000));
            string player = Game.LoginManager.UserId;
            m_game.RunFramesUntil(() => ZalnoviaBackend.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices));
            Assert.True(ZalnoviaBackend.Get.CheckAssociation(ZalnoviaSocial.ESocialProvider.k_eGooglePlayGameServices));
            var link = new Dictionary<string, object> { ["socialType"] = "googleplay", ["socialAccessToken"] = code };
            Assert.NotEqual("", (string)m_game.Request("api/user/recover", link, out int failure)["accessToken"]);

            // Another device signs in with the same account: its new player's link gets the
            // server's conflict answer, and the game flips to the linked player without a popup.
            m_game.ClearSave();
            string other = null;
            m_game.RunFramesUntil(() => ZalnoviaBackend.Exists && !string.IsNullOrEmpty(other = ZalnoviaBackend.Get.UserId) && other != player);
            Assert.NotEqual(player, other);
            Assert.Null(m_game.Scene.RunUntilBooted(36000));
            Assert.Equal(player, Game.LoginManager.UserId);
            Assert.False(Game.ScreenManager.IsPopupOpen(PopupNames.SocialLoginPopup));
        }
        finally
        {
            PlayGamesPlatform.StandInSignIn(null, null);
        }
        NothingThrewSince(exceptions);
        m_game.Home();
    }
}

/// <summary>
/// Starts of the host on one data folder.
/// </summary>
public class SecondStartTests
{
    [Fact]
    public void ASecondStartOnTheSameDataFolderIsTheSamePlayerAndResetCleansItsSave()
    {
        string data = Path.Combine(Path.GetTempPath(), "game-second-" + Guid.NewGuid().ToString("N"));
        BootedGame.RunHost(data);
        JObject first = Players(data);
        string player = Assert.Single(first.Properties()).Name;
        Assert.Equal(player, (string)Save(data)["m_zalnoviaId"]);

        // The second start finds the same player, with the same currencies and cards.
        BootedGame.RunHost(data);
        Assert.True(JToken.DeepEquals(first, Players(data)));
        Assert.Equal(player, (string)Save(data)["m_zalnoviaId"]);

        // -reset starts that player from a clean save.
        JObject save = Save(data);
        save["m_leagueRaceCount"] = 7;
        File.WriteAllText(Path.Combine(data, "save.dat"), save.ToString());
        BootedGame.RunHost(data, "-reset");
        Assert.Equal(0, (int)Save(data)["m_leagueRaceCount"]);
        Assert.Equal(player, (string)Save(data)["m_zalnoviaId"]);
    }

    private static JObject Save(string data)
    {
        return JObject.Parse(File.ReadAllText(Path.Combine(data, "save.dat")));
    }

    /// <summary>
    /// The players the REST stand-in keeps in the data folder, each with its currencies and cards.
    /// </summary>
    private static JObject Players(string data)
    {
        var players = new JObject();
        foreach (JProperty user in ((JObject)JObject.Parse(File.ReadAllText(Path.Combine(data, "rest-server.json")))["Users"]).Properties())
        {
            players[user.Name] = new JArray(user.Value["SoftCurrency"], user.Value["HardCurrency"], user.Value["Cards"]);
        }
        return players;
    }
}
