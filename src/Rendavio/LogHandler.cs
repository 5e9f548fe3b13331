using UnityEngine;
using Rendavio.Online;
using WelroLor;

namespace Rendavio
{
	/// <summary>
	/// Subscribes LogHandle to Unity's log events (once, however often MainProcess registers it).
	/// </summary>
	public class LogHandler 
	{
		public static void RegisterLogHandler()
		{
			Application.logMessageReceived -= LogHandle;
			Application.logMessageReceived += LogHandle;
		}

		public static void UnregisterLogHandler()
		{
			Application.logMessageReceived -= LogHandle;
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
					// The app is quitting: what the release logs is not handled again.
					UnregisterLogHandler();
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
