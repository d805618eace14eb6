/*
 * Tracks one sign-in provider's authentication as a state machine that concrete subclasses drive.
 * Login, RestorePreviousSession and Logout check the current state under stateLock, move to a
 * transitional state, keep the caller's listener and call the matching abstract method. The
 * subclass reports back through the matching Finished method, which sets the final state and hands
 * the error to the kept listener on the Unity main thread. Each real state change is queued to the
 * main thread, where a PlayerPrefs flag is written and notifications are posted, and that flag
 * seeds PreviouslyAuthenticated on the next construction.
 */
using System;
using System.Diagnostics;
using Rebar.Identity;
using Rebar.Util;

using UnityEngine;


namespace Rebar.Identity
{
	public abstract class IdentityProvider
	{
		public enum State
		{
			NotAuthenticated,
			PreviouslyAuthenticated,
			Authenticated,
			RestoringSession,
			SigningIn,
			SigningOut,
			UnableToAuthenticate,
		}
		
		public delegate void ResultListener(IdentityProvider provider, IdentityProviderError? error);
		
		protected IdentityProvider(string theProviderName, string humanReadableProviderName, string providerKey)
		{
			Rebar.Saving.RecoveryManager.AddIdentityProvider(this);
			
			// providerName must be set before the PlayerPrefs lookup below, because
			// WasAuthenticatedKey is built from it.
			providerName = theProviderName;
			localizedProviderName = humanReadableProviderName;
			ProviderKey = providerKey;
			//if we were previously authenticated but the app wasn't shut down
			//gracefully, then we'll announce that we're not authenticated, which
			//isn't strictly correct. We need to announce that we are not
			//authenticated so that the app (and we) knows what's going on.
			
			//However, we want individual providers to determine for themselves
			//if they're still authenticated.
			if (PlayerPrefs.GetInt(WasAuthenticatedKey) != 0)
				authenticationState = State.PreviouslyAuthenticated;
			else
				authenticationState = State.NotAuthenticated;
		}
		
		/// <summary>
		/// 0 means success and gives null. Values 1 to 7 cast straight to the matching member, so 3
		/// becomes NetworkError. Anything else, such as 42, is logged and reported as
		/// InternalError.
		/// </summary>
		protected static IdentityProviderError? GetErrorFromErrorCode(int code)
		{
			if (code == 0)
				return null;
			if (code >= 1 && code <= 7)
				return (IdentityProviderError)code;
			UnityEngine.Debug.Log("Uknown error code " + code + "; using InternalError");
			return IdentityProviderError.InternalError;
		}
		
		public bool Authenticated { get { return authenticationState == State.Authenticated; } }
		/// <exclude/>
		public State AuthenticationState { get { return authenticationState; } }
		public string ProviderName { get { return providerName; } }
		public string LocalizedProviderName { get { return localizedProviderName; } }
		public string ProviderKey { get; private set;}
		
		protected abstract void Login();
		protected abstract void RestorePreviousSession();
		protected abstract void Logout();
		
		public void RestorePreviousSession(ResultListener resultListener)
		{
			if (ChangeStateIfValid(State.RestoringSession, (s) => s == State.PreviouslyAuthenticated, resultListener))
				RestorePreviousSession();
		}
		
		public void Login(ResultListener resultListener)
		{
			// Login is allowed from PreviouslyAuthenticated too, so a remembered session can be
			// replaced by a fresh sign-in.
			if (ChangeStateIfValid(State.SigningIn, (s) => s == State.NotAuthenticated || s == State.PreviouslyAuthenticated, resultListener))
				Login();
		}
		
		public void Logout(ResultListener resultListener)
		{
			if (ChangeStateIfValid(State.SigningOut, (s) => s == State.Authenticated, resultListener))
				Logout();
		}
		
		public abstract string Identity { get; }
		public abstract string HumanReadableIdentity { get; }
		internal abstract string Token { get; }
		
		public virtual void ValidateToken()
		{
		}
		
		/// <summary>
		/// Passing a null listener also clears currentResultListener.
		/// </summary>
		protected void LogOutDueToError()
		{
			ChangeStateIfValid(State.NotAuthenticated, (s) => s == State.Authenticated, null);
		}
		
		/// <summary>
		/// Check and assignment share one lock, so of two Login calls from NotAuthenticated only
		/// the first passes, because the second sees SigningIn. A rejected call keeps the stored
		/// listener and reports InvalidStateError synchronously on the caller's thread.
		/// </summary>
		private bool ChangeStateIfValid(State newState, Func<State, bool> checker, ResultListener resultListener)
		{
			State oldState;
			bool isValid;
			lock (stateLock) {
				oldState = authenticationState;
				isValid = checker(oldState);
				if (isValid)
				{
					QueueChangedState(oldState, newState);
					authenticationState = newState;
				}
			}
			if (!isValid)
			{
				if (resultListener != null)
					resultListener(this, IdentityProviderError.InvalidStateError);
			}
			else
				currentResultListener = resultListener;
			return isValid;
		}
		
		private void QueueChangedState(State oldState, State newState)
		{
			if (oldState != newState)
				ThreadingUtil.Instance.RunOnUnityMainThread(() => ChangedState(oldState, newState));
		}
		
		private string WasAuthenticatedKey { get { return "IdentityProvider" + providerName + "WasAuthenticated"; } }			

		/// <summary>
		/// Transitional states leave the persisted flag as it was. The authentication notification
		/// fires only when crossing the Authenticated boundary: Authenticated to SigningOut posts
		/// it, but SigningOut to NotAuthenticated does not.
		/// </summary>
		private void ChangedState(State oldState, State newState)
		{
			//announce changes
			if (newState == State.Authenticated)
				PlayerPrefs.SetInt(WasAuthenticatedKey, 1);
			else if (newState == State.NotAuthenticated)
			{
				PlayerPrefs.SetInt(WasAuthenticatedKey, 0);
			}
			
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AuthenticationStateChangedNotification, this);
			if ((oldState == State.Authenticated) != (newState == State.Authenticated))
				NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AuthenticationChangedNotification, this);
		}
		
		protected void LoginFinished(IdentityProviderError? error)
		{
			FinishedOperation(error, State.Authenticated, State.NotAuthenticated);
		}
		
		protected void RestorePreviousSessionFinished(IdentityProviderError? error)
		{
			//transient errors (NetworkError) during RestorePreviousSession should
			//not result in being marked as NotAuthenticated, as we want to 
			//restore this state later
			FinishedOperation(error, State.Authenticated, (error == IdentityProviderError.NetworkError) ? State.PreviouslyAuthenticated : State.NotAuthenticated);
		}
		
		protected void LogoutFinished(IdentityProviderError? error)
		{
			// A failed sign-out falls back to Authenticated.
			FinishedOperation(error, State.NotAuthenticated, State.Authenticated);
		}
		
		/// <summary>
		/// The listener is taken and cleared before anything else, so it fires at most once and an
		/// operation started inside the callback can keep its own. Only whether error is null picks
		/// the final state.
		/// </summary>
		private void FinishedOperation(IdentityProviderError? error, State successState, State failureState)
		{
			ResultListener resultListener = currentResultListener;
			currentResultListener = null;
			State oldState = authenticationState;
			State newState = error == null ? successState : failureState;
			lock (stateLock) {
				authenticationState = newState;
				QueueChangedState(oldState, newState);
			}
			if (resultListener != null)
			{
				Action callListener = (() => resultListener(this, error));
				if (ThreadingUtil.Instance.IsMainThread)
					callListener();
				else
					ThreadingUtil.Instance.RunOnUnityMainThread(callListener);
			}
		}
		
		private object stateLock = new object();
		private string providerName;
		private string localizedProviderName;
		
		/// <summary>
		/// Set by ChangeStateIfValid, consumed by FinishedOperation.
		/// </summary>
		private ResultListener currentResultListener;

		public const string AuthenticationChangedNotification = "IdentityProviderAuthenticationChangedNotification";
		public const string AuthenticationStateChangedNotification = "IdentityProviderLoginStateChangedNotification";
		
		private State authenticationState;
	}
}
