namespace WhisperUI;

public static class HomeCache
{
    public static dalnefen.Toolkit14.People[] Peoples { get; set; }
    public static MoviesFinder.CollectionPlaylist[] CollectionPlaylistPlaylists { get; set; }
}
