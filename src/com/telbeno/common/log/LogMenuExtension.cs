/*
 * Builds the platform-specific path of a logs folder inside Unity's persistent data directory.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace com.telbeno.common.log
{
	public static class LogMenuExtension
	{
		private static string logdirectory()
		{
			return (UnityEngine.Application.persistentDataPath + "/logs").Replace('/', Path.DirectorySeparatorChar);
		}
	}
}
