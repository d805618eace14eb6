/*
 * Describes a save-system failure as a code plus an optional dictionary of extra details, and maps
 * codes to short phrases for users. The constants name the detail keys. The exception constructor
 * stores the exception under ExceptionKey, and the Exception property reads it back from there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ICSharpCode.SharpZipLib.GZip;

using Rebar.Util;

namespace Rebar.Saving
{
	public struct Error
	{
		public const string RequiredUserKey = "requiredUser";
		public const string RecordVersionKey = "recordVersion";
		public const string AppVersionKey = "appVersion";
		public const string ExceptionKey = "exception";

		public readonly ErrorCode Code;
		public readonly Dictionary<string, object> UserInfo;

		public Error(ErrorCode code, Dictionary<string, object> userInfo = null)
		{
			this.Code = code;
			this.UserInfo = userInfo;
		}

		/// <summary>
		/// A null exception leaves UserInfo null rather than holding an empty dictionary.
		/// </summary>
		public Error(ErrorCode code, Exception ex)
		{
			this.Code = code;
			this.UserInfo = (ex == null ? null : new Dictionary<string, object>{{ExceptionKey, ex}});
		}

		public Exception Exception
		{
			get
			{
				return UserInfo.Get<Exception, string, object>(ExceptionKey, null);
			}
		}
	}

	public static class ErrorCodeExtensions
	{
		public static string ToUserFriendlyString(this ErrorCode code)
		{
			switch (code)
			{
				case ErrorCode.NoError:
					return "no error";
				case ErrorCode.NoData:
					return "no data";
				case ErrorCode.IncomprehensibleData:
					return "incomprehensible data";
				case ErrorCode.BadChecksum:
					return "corrupt data";
				case ErrorCode.DeserializationError:
					return "deserialization error";
				case ErrorCode.ValidationError:
					return "validation error";
				case ErrorCode.IncompatibleData:
					return "data incompatible with this version";
				case ErrorCode.ForbiddenData:
					return "bad data";
				case ErrorCode.InvalidUser:
					return "wrong user signed in";
				// Any code not listed above, including values cast from unknown integers, becomes
				// unknown error.
				default:
					return "unknown error";
			}
		}
	}
}
