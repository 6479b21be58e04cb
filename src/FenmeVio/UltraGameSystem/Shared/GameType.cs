namespace FenmeVio.UltraGameSystem.Shared
{
    /// <summary>
    /// The game types a master can run.
    /// </summary>
    public enum GameType
    {
        DeathMatch,
        CTF,
    }
}
