using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs code the way Terminal's ctrl+R does, in a temporary working directory, since Storage writes
/// under userdata/ there.
/// </summary>
static class TestUtil
{
    [ModuleInitializer]
    internal static void enterTempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid());
        Directory.CreateDirectory(dir);
        Directory.SetCurrentDirectory(dir);
    }

    public static Level play(LevelLoader.LEVEL_ENUM e, string code)
    {
        Level level = LevelLoader.load(e);
        level.m_userMachine.insertCode(Compiler.compile(code));
        level.reset();
        level.run(false);
        return level;
    }

    /// <summary>
    /// What the user machine printed in the sandbox, without the closing "Success!".
    /// </summary>
    public static List<string> printed(string code)
    {
        List<string> messages = play(LevelLoader.LEVEL_ENUM.SANDBOX_EMPTY, code).m_userMachine.getTerminalMessages();
        Assert.Equal("Success!", messages[messages.Count - 1]);
        messages.RemoveAt(messages.Count - 1);
        return messages;
    }

    public static string compileError(string code)
    {
        return Assert.Throws<CompilerException>(() => Compiler.compile(code)).m_msg;
    }

    public static string machineError(string code)
    {
        return Assert.Throws<MachineException>(() => printed(code)).m_msg;
    }
}
