/*
 * Static settable arrays of people and collection playlists shared across the process.
 */
namespace WhisperUI;

public static class HomeCache
{
    public static bosxixi.Toolkit14.People[] Peoples { get; set; }
    public static MoviesFinder.CollectionPlaylist[] CollectionPlaylistPlaylists { get; set; }
}
