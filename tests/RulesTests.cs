/*
 * Checks game rules outside the language. These cover the verdicts a level gives for wrong output,
 * the cap on execution cycles, and which programming-map nodes won levels unlock. They also cover
 * what Storage keeps for scripts, game state and settings. The tests change the shared GameState
 * and GameSettings instances.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

public class RulesTests
{
    [Fact]
    public void LevelSaysWhyItIsNotWon()
    {
        List<string> messages = TestUtil.play(LevelLoader.LEVEL_ENUM.TUTORIAL_INPUT_OUTPUT, "print(1)").m_userMachine.getTerminalMessages();
        // print(1) reads none of the input, so the verdict follows the printed 1.
        Assert.Equal(new List<string> { "1", "All of input was not read." }, messages);

        messages = TestUtil.play(LevelLoader.LEVEL_ENUM.TUTORIAL_INPUT_OUTPUT, "output(input())").m_userMachine.getTerminalMessages();
        // The level wants its input output twice; one output gives length 1 against 2.
        Assert.Equal(new List<string> { "Wrong output length, expected: 2, got: 1" }, messages);

        Level level = TestUtil.play(LevelLoader.LEVEL_ENUM.TUTORIAL_INPUT_OUTPUT, "output(input())\noutput(\"x\")");
        // The first output matches, so the mismatch is reported at the second, whose expected
        // value is the level's first original input again.
        Assert.Equal(new List<string> { "Mismatched output, expected: " + level.m_originalInput[0] + ", got: x" },
            level.m_userMachine.getTerminalMessages());
    }

    [Fact]
    public void RunStopsAtTheExecutionLimit()
    {
        SystemException e = Assert.Throws<SystemException>(() => TestUtil.printed("while(true)\nendwhile"));
        // An endless loop is stopped after 10000 cycles with a SystemException instead of hanging
        // the test.
        Assert.Equal("Number of maximum system execution cycles broken: 10000 (program ran for too long).", e.m_msg);
    }

    [Fact]
    public void NodeUnlocksFromAWonNodeGrantingItsAccessLevel()
    {
        NodeMap map = new NodeMap(NodeMap.NODE_MAP_MODE.PROGRAMMING);
        GameState.Instance.m_wonLevels.Clear();
        Assert.Equal(NodeMap.NODE_STATE.UNLOCKED, map.getNodeState(0, 1));
        Assert.Equal(NodeMap.NODE_STATE.LOCKED, map.getNodeState(1, 0));

        // PROGRAMMING_IS_ODD grants 1: it opens the access-1 node next to it, not the access-2 one.
        GameState.Instance.m_wonLevels.Add(LevelLoader.LEVEL_ENUM.PROGRAMMING_IS_ODD);
        // With PROGRAMMING_IS_ODD won, node (0, 0) shows DONE, so that node is this level.
        Assert.Equal(NodeMap.NODE_STATE.DONE, map.getNodeState(0, 0));
        Assert.Equal(NodeMap.NODE_STATE.UNLOCKED, map.getNodeState(1, 0));
        Assert.Equal(NodeMap.NODE_STATE.LOCKED, map.getNodeState(1, 1));

        GameState.Instance.m_wonLevels.Add(LevelLoader.LEVEL_ENUM.PROGRAMMING_RANDOM_NUM_LEVEL_GEN);
        // Winning the level at (1, 0) unlocks (1, 1), while (2, 0) stays locked.
        Assert.Equal(NodeMap.NODE_STATE.UNLOCKED, map.getNodeState(1, 1));
        Assert.Equal(NodeMap.NODE_STATE.LOCKED, map.getNodeState(2, 0));
    }

    [Fact]
    public void StorageKeepsScriptsStateAndSettings()
    {
        // Deletes userdata in the working directory first, so no saved file is left from an
        // earlier run.
        if (Directory.Exists("userdata"))
        {
            Directory.Delete("userdata", true);
        }
        // A script never saved loads as a single empty line.
        Assert.Equal(new List<string> { string.Empty }, Storage.loadScript(LevelLoader.LEVEL_ENUM.TUTORIAL_OUTPUT, "default.agr"));
        Assert.Empty(Storage.getScriptsInFolder(LevelLoader.LEVEL_ENUM.TUTORIAL_OUTPUT));
        Storage.saveScript(LevelLoader.LEVEL_ENUM.TUTORIAL_OUTPUT, "a.agr", new List<string> { "print(1)", "  print(2)" });
        Assert.Equal(new List<string> { "print(1)", "  print(2)" }, Storage.loadScript(LevelLoader.LEVEL_ENUM.TUTORIAL_OUTPUT, "a.agr"));
        Assert.Equal(new List<string> { "a.agr" }, Storage.getScriptsInFolder(LevelLoader.LEVEL_ENUM.TUTORIAL_OUTPUT));

        // Loading replaces the won list, and the sandbox always counts as won.
        GameState.Instance.m_wonLevels = new List<LevelLoader.LEVEL_ENUM> { LevelLoader.LEVEL_ENUM.TUTORIAL_OUTPUT };
        Storage.saveGameState();
        GameState.Instance = null;
        // With Instance set to null, loading builds the state again from the saved file.
        Storage.loadGameState();
        Assert.Equal(new List<LevelLoader.LEVEL_ENUM> { LevelLoader.LEVEL_ENUM.TUTORIAL_OUTPUT, LevelLoader.LEVEL_ENUM.SANDBOX_EMPTY },
            GameState.Instance.m_wonLevels);
        // After a reset, only the sandbox remains in the won list.
        Storage.resetGameState();
        Storage.loadGameState();
        Assert.Equal(new List<LevelLoader.LEVEL_ENUM> { LevelLoader.LEVEL_ENUM.SANDBOX_EMPTY }, GameState.Instance.m_wonLevels);

        GameSettings.Instance.m_fontSize = 3.5f;
        Storage.saveSettings();
        GameSettings.Instance = null;
        // Nulling the instance gives the default 2.5 until the saved settings are loaded.
        Assert.Equal(2.5f, GameSettings.Instance.m_fontSize);
        Storage.loadSettings();
        Assert.Equal(3.5f, GameSettings.Instance.m_fontSize);
    }
}
