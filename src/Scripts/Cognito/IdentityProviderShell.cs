using Rebar.Saving;
using Rebar;
using Rebar.Sauron;
using Rebar.Identity;

namespace Cognito {
	public class IdentityProviderShell : IdentityProvider {
		public static IdentityProviderShell Instance {
			get;
			private set;
		}
		
		static IdentityProviderShell() {
			Instance = new IdentityProviderShell();	
		}
		
		IdentityProviderShell() : base("Shell", "Shell", "shell.provider.example.this.isnt.used.yet") {

		}
		
		protected override void Login() {
			IdentityProviderError? error = null;
			if (DeviceUID.GetCachedDeviceUID().OptedOut) {
				// Device says it can't play the game so return error which will prevent login
				error = IdentityProviderError.AuthenticationError;
			}
			LoginFinished(error);
		}
		
		protected override void RestorePreviousSession() {
			// There is no previous session to recover in Shell so call the very last method 
			RestorePreviousSessionFinished(null);
		}
		
		protected override void Logout() {
			LogoutFinished(null);
		}
				
		public override string Identity {
			get {
				return DeviceUID.GetCachedDeviceUID().ID;
			}
		}
		
		public override string HumanReadableIdentity {
			get {
				// We don't actually know who this person is so just put some generic text
				return "Your Name Here";
			}
		}
		
		internal override string Token {
			get {
				return "Doesn't matter";
			}
		}
	}
}
