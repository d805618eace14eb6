/*
 * Supplies a login-prompt ticker message only while the player is not signed in to game services.
 * The message rechecks login in IsValid, so one obtained before signing in is dropped afterwards,
 * and clicking it opens the login prompt.
 */
using Rebar;

public class LoginForScoresTickerMessageSource : ITickerMessageSource
{
    private class LoginMessage : SimpleTickerMessage
    {
        public LoginMessage() : base(GameServices.GetGameServicesLoginPrompt("see the great catches of anglers everywhere"))
        {
        }

        public override bool IsValid(SaveGame saveGame)
        {
            return !GameServices.IsLoggedIn();
        }

        public override void OnClicked()
        {
            GameServices.PromptLogin("see the great catches of anglers everywhere", () => { });
        }
    }

    public ITickerMessage NextMessage(SaveGame saveGame)
    {
        if (GameServices.IsLoggedIn())
        {
            return null;
        }
        return new LoginMessage();
    }
}
