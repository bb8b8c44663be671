/*
 * Holds fixed build metadata: a version string, release type, target platform, architecture and
 * distribution, each typed by a nested enum, plus a build timestamp.
 */
using System;


public static class BuildConstants
{
	public const string version = "1.0.2048.2157";

	public const ReleaseType releaseType = ReleaseType.Game;
	public const Platform platform = Platform.Linux;
	public const Architecture architecture = Architecture.Linux_Universal;
	public const Distribution distribution = Distribution.None; 

	/// <summary>
	/// Built from a raw tick count; DateTime cannot be const, so this is static readonly.
	/// </summary>
	public static readonly DateTime buildDate = new DateTime(637326467550147480L);


	public enum ReleaseType
	{
		None = 0,
		Game = 1,
	}


	public enum Platform
	{
		None = 0,
		OSX = 1,
		Linux = 2,
		PC = 3,
	}


	public enum Architecture
	{
		None = 0,
		OSX_Universal = 1,
		Linux_Universal = 2,
		Windows_x86 = 3,
	}


	public enum Distribution
	{
		None = 0,
	}
}
