/*
 * Holds per-build settings as a ScriptableObject asset created from the editor's asset menu: debug
 * flags, server and bundle URLs, a version string, and game lists.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New GameBuildSettings", menuName = "GameBuildSettings Data", order = 51)]
public class GameBuildSettings : ScriptableObject {
	public bool developmentLogsEnabled;
	public bool checksumEnabled;
	public bool hacksEnabled;
	public bool reimportGraphs;
	public string serverURL;
	public string deploy;
	public string uploadBundlesURL;
	public string version;
	public string[] bundlesBaseURLs;
	public string[] supportedGamesInThisVersion;
    public string[] allowedGamesInBuild;
}
