/*
 * Shows captured Unity log messages inside the console and sets the Sauron log level. The log
 * list, the capture flag and the cached display string are static, so every instance of the screen
 * shares one history and one subscription. New messages and option changes clear the cached
 * string, and OnGUI rebuilds it on the next draw.
 */
namespace Rebar.Util.DesignConsole {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Rebar.Sauron;
	using UnityEngine;
	
	public class DesignConsoleLoggingScreen : DesignConsoleScreen {
		#region Log Reading

        /// <summary>
        /// Static so capture keeps running and the history survives after this screen is closed and
        /// reopened.
        /// </summary>
        static private bool ReadingLogs = false;
		static private List<LogMessage> Logs = new List<LogMessage>();
		
        /// <summary>
        /// Subscribes or unsubscribes only when the flag actually changes, so the handler is never
        /// added twice and messages are not duplicated.
        /// </summary>
        private void SetReadingLogs(bool newReadingLogs) {
            if (ReadingLogs != newReadingLogs)
            {
                ReadingLogs = newReadingLogs;
                if (ReadingLogs) {
					Application.logMessageReceived += HandlelogMessageReceived;
				}
				else {
					Application.logMessageReceived -= HandlelogMessageReceived;
				}
			}
		}

        /// <summary>
        /// Null means the joined text is stale and OnGUI must rebuild it.
        /// </summary>
        static private string DisplayedLogs = null;
        static private void RefreshDisplay() {
			DisplayedLogs = null;
		}
        
        private struct LogMessage {
            public readonly string Condition;
            public readonly string StackTrace;
            public readonly LogType LogType;
            
            /// <summary>
            /// Picks a rich-text wrapper by severity. Log and unknown types show the message
            /// unchanged.
            /// </summary>
            public LogMessage(string condition, string stackTrace, LogType type) {
                this.Condition = condition;
                this.StackTrace = stackTrace;
                this.LogType = type;
                switch (type) {
                    case LogType.Log:
                        this.Format = "{0}";
                        break;
                    case LogType.Warning:
                        this.Format = "<color=yellow>{0}</color>";
                        break;
                    case LogType.Error:
                        this.Format = "Error: <color=red>{0}</color>";
                        break;
                    case LogType.Exception:
                        this.Format = "Exception: <color=red>{0}</color>";
                        break;
                    case LogType.Assert:
                        this.Format = "Assertion: <color=red>{0}</color>";
                        break;
                    default:
                        this.Format = "{0}";
                        break;
                }
            }
            
            readonly private string Format;
            
            /// <summary>
            /// With the stack trace on, it goes on the line after the formatted message.
            /// </summary>
            public string ToString(bool includeStackTrace) {
                if (includeStackTrace) {
                    return string.Format(this.Format, this.Condition) + "\n" + this.StackTrace;
                }
                else {
                    return string.Format(this.Format, this.Condition);
                }
            }
        }
        
        /// <summary>
        /// Each message received is appended, and the cached text is invalidated.
        /// </summary>
        static private void HandlelogMessageReceived(string condition, string stackTrace, LogType type) {
			Logs.Add(new LogMessage(condition, stackTrace, type));
			RefreshDisplay();
		}

		/// <summary>
		/// Per instance, so each new screen starts with stack traces hidden, even though the cached
		/// text is shared.
		/// </summary>
		private bool IncludeStackTrace;
		
		public override void OnGUI(DesignConsoleDisplayer displayer) {
			base.OnGUI(displayer);
			
			if (DisplayedLogs == null) {
				// Messages are separated by a blank line. Rebuilding joins the whole history, so
				// cost grows with the log count.
				DisplayedLogs = string.Join("\n\n", Logs.Select(l => l.ToString(this.IncludeStackTrace)).ToArray());
			}
			DesignConsoleTextControl.DisplayOnce(DisplayedLogs, false);
		}

		#endregion

		#region Constructor
		
		public DesignConsoleLoggingScreen() : base("Logging") {
			this.AddEnumSelectionGrid<Sauron.LogLevel>("Sauron Logging", Sauron.DebugMessageLevel, this.SetLogLevel, 2);
			// Starts from the shared flag, so it reflects capture left running by an earlier
			// instance.
			this.AddToggle("Read Logs Here", ReadingLogs, this.SetReadingLogs);
			this.AddToggle("Show Stack Trace", this.IncludeStackTrace, value => {
				IncludeStackTrace = value;
				RefreshDisplay();
			});
			this.AddButton("Clear Logs", () => {
				Logs.Clear();
				RefreshDisplay();
			});
		}

		private void SetLogLevel(Sauron.LogLevel level) {
			Sauron.DebugMessageLevel = level;
			// Stores the level as an int under "SauronLogLevel" in PlayerPrefs.
			PlayerPrefs.SetInt("SauronLogLevel", (int)level);
		}
		
		#endregion
	}
}
