using UnityEngine;
using Rendavio.Online;
using WelroLor;

namespace Rendavio
{
	/// <summary>
	/// Both register methods are empty, so LogHandle is never subscribed to Unity's log events from
	/// the code here.
	/// </summary>
	public class LogHandler 
	{
		public static void RegisterLogHandler()
		{
		}

		public static void UnregisterLogHandler()
		{
		}

		static private void LogHandle(string logString, string stackTrace, LogType type)
		{
			switch (type)
			{
				// Any error, assert or exception releases the native UbiServices and quits the
				// application. Warnings and plain logs are ignored.
				case LogType.Error:
				case LogType.Assert:
				case LogType.Exception:
					// The native service is released before Quit, so it is shut down even if
					// quitting is deferred.
					ManualSingleton<Online.UbiServices.Native.NativeUbiService>.Instance.Release();
					Application.Quit();
					break;
				default:
					break;
			}
		}
	}
}
