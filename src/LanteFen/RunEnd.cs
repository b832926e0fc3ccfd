namespace LanteFen;

// True when the run timer has run out and the game will end the run during
// this frame.
internal static class RunEnd
{
    /// <summary>
    /// The timer is spent, and this frame's delta carries the tick to 1, where the game ends the
    /// run.
    /// </summary>
    public static bool WillEndThisFrame(Game game) =>
        game != null && !game._runEnded && !game.paused && game.started
        && game._runTimer <= 0f && game._runTimerTick + UnityEngine.Time.deltaTime >= 1f;
}
