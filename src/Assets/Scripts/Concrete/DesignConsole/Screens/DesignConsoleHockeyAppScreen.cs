/*
 * Buttons that raise test exceptions. Three of them throw on a new background thread, where
 * nothing catches the exception. The fourth only passes an unthrown exception to
 * Debug.LogException.
 */
namespace Rebar.Util.DesignConsole {
	using System;
	using System.Threading;
	
	using UnityEngine;
	
	public class DesignConsoleHockeyAppScreen : DesignConsoleScreen {
		class ExceptionSubclass : Exception {
			public ExceptionSubclass(string message) : base(message) {}
		}
		
		public DesignConsoleHockeyAppScreen() : base("HockeyApp") {
			this.AddButton("Throw uncaught exception", this.ThrowException);
			this.AddButton("Throw uncaught exception subclass", this.ThrowExceptionSubclass);
			this.AddButton("Log Exception", this.LogException);
			this.AddButton("Null Reference", this.NullReference);
		}
		
		private void ThrowException() {
			// Throwing on a separate thread means no caller can catch the exception.
			new Thread(() => {
				throw new Exception("Test Exception For HockeyApp");
			}).Start();
		}

		private void ThrowExceptionSubclass() {
			new Thread(() => {
				throw new ExceptionSubclass("Test Throwing Exception Subclass For HockeyApp");
			}).Start();
		}
		
		private void LogException() {
			Debug.LogException(new ExceptionSubclass("This exception was never actually thrown."));
		}
		
		private void NullReference() {
			new Thread(() => {
				// GetRandomNumber returns 4 here, so o is null and the Equals call raises a
				// NullReferenceException.
				var o = this.GetRandomNumber() == 1 ? new System.Object() : null;
				o.Equals(o);
			}).Start();
		}

		protected virtual int GetRandomNumber() {
			return 4;
		}
	}
}
