/*
 * Describes one app build: its owning AppId, an optional custom version and build URLs.
 */
using System.Collections.Generic;

namespace GameLauncher.Models.App;

public class AppBuildDto
{
	public long Id { get; set; }
	public long AppId { get; set; }
	public string? CustomVersion { get; set; }
	public string? BuildUrl { get; set; }
	public List<string>? BuildUrls { get; set; }
}
