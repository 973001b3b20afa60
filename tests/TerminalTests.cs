/*
 * Drives the game through simulated keys and typed text, checking that code run with ctrl+R wins
 * the tutorial level.
 */
using Xunit;

public class TerminalTests
{
    [Fact]
    public void PlayerWinsALevelFromKeys()
    {
        EnginePlayer player = new EnginePlayer();
        player.frame();
        Assert.Contains("Viewing map: Tutorials basic", player.screen());
        player.command("key Return");
        player.command("type output(\"understood\")");
        player.command("key LeftControl+R");
        Assert.Contains("hacker: Success!", player.screen());
        // The win is also checked in the shared global game state, not only in the rendered screen
        // text.
        Assert.Contains(LevelLoader.LEVEL_ENUM.TUTORIAL_OUTPUT, GameState.Instance.m_wonLevels);
    }
}
