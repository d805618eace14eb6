using System;
using System.Collections.Generic;

namespace Rebar.Sauron.TeamPlay
{
    public class LocalPlayer : Player
    {
        private List<string> friendIDs;

        public LocalPlayer(TeamPlaySession session, ulong playerID) : base(session, playerID)
        {
            if (TestDevice.IsTestDevice())
            {
                TestPlayer = true;
            }
        }

        #region Properties

        public string PlayerKey { get; internal set; }

        public LocalPlayerRegistrationState RegistrationState { get; internal set; }
      
        public new string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        public string ProfileData
        {
            get { return RawProfileData; }
            set
            {
                if (RawProfileData != value)
                {
                    RawProfileData = value;
                    ProfileDataDirty = true;
                }
            }
        }

        /// <summary>
        /// Specifies the player ID of this player on a social network that we are currently signed into.
        /// </summary>
        /// <param name="network">The network of the social id</param>
        /// <param name="id">User's ID on the network</param>
        /// <param name="isMain">Whether this is the user's main network</param>
        public new void SetSocialNetworkID(SocialNetwork network, string id, bool isMain)
        {
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Social network ID must not be empty", "id");
            }
            base.SetSocialNetworkID(network, id, isMain);
        }

        public bool TestPlayer { get; set; }

        internal bool ProfileDataDirty { get; set; }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Updates the player's metadata. The player must already be registered with the server.
        /// </summary>
        /// <param name="callback">A callback that will be invoked with the updated profile data
        /// </param>
        public void UpdateProfile(TeamPlayCallback<LocalPlayer> callback)
        {
            if (SocialNetworkIDCount == 0)
            {
                throw new System.InvalidOperationException();
            }
            Session.UpdateProfile(callback);
        }

        /// <summary>
        /// Registers the signed in player with the given ID.</summary>
        /// <remarks>
        /// The player must already be signed in and have a name set in order to call this.
        /// </remarks>
        /// <param name="playerKey">The ID given to this player by the calling game. For example,
        /// this could be the player's e-mail address or some number that you store in your user account
        /// database.
        /// </param>
        /// <param name="callback">A callback that will be invoked when the player has been registered
        /// or registration fails.</param>
        public void Register(string playerKey, TeamPlayCallback<LocalPlayer> callback)
        {
            if (SocialNetworkIDCount == 0)
            {
                throw new System.InvalidOperationException();
            }

            if (!MainSocialNetwork.HasValue)
            {
                throw new System.InvalidOperationException();
            }

            if (string.IsNullOrEmpty(Name))
            {
                throw new System.InvalidOperationException();
            }

            if (string.IsNullOrEmpty(playerKey))
            {
                throw new ArgumentException("playerKey must be set");
            }

            ProfileDataDirty = false;

            Session.Register(playerKey, callback);
        }

        #endregion Public methods
    }
}
