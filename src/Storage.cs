/*
 * Saves and loads the global GameState and GameSettings as JSON through Unity's JsonUtility, plus
 * plain-text level scripts, all under the relative folder userdata/. Each save creates missing
 * folders first, and each load returns unchanged when its file is missing, leaving the current
 * Instance in place. Scripts are stored as userdata/levels/<numeric level value>/<name>.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;

public static class Storage  {

    private readonly static string GAMEBASEDIR = "userdata/";
    private readonly static string LEVELSAVEFILE = GAMEBASEDIR + "levels.json";
    private readonly static string SETTINGSFILE = GAMEBASEDIR + "settings.json";

    public static void saveGameState() {
        if (!Directory.Exists(GAMEBASEDIR)) {
            Directory.CreateDirectory(GAMEBASEDIR);
        }

        // File.WriteAllText replaces any existing file but does not create folders, hence the
        // check above.
        File.WriteAllText(LEVELSAVEFILE, JsonUtility.ToJson(GameState.Instance));
    }

    public static void loadGameState() {
        if (!File.Exists(LEVELSAVEFILE)) {
            return;
        }

        // Assigns a new object to GameState.Instance; the previous instance is not updated.
        GameState.Instance = JsonUtility.FromJson<GameState>(File.ReadAllText(LEVELSAVEFILE));


        // After every successful load SANDBOX_EMPTY counts as won, so the sandbox node shows as
        // DONE.
        if (!GameState.Instance.m_wonLevels.Contains(LevelLoader.LEVEL_ENUM.SANDBOX_EMPTY)) {
            GameState.Instance.m_wonLevels.Add(LevelLoader.LEVEL_ENUM.SANDBOX_EMPTY);
        }
    }


    public static void saveSettings() {
        if (!Directory.Exists(GAMEBASEDIR)) {
            Directory.CreateDirectory(GAMEBASEDIR);
        }

        File.WriteAllText(SETTINGSFILE, JsonUtility.ToJson(GameSettings.Instance));
    }

    public static void loadSettings() {
        if (!File.Exists(SETTINGSFILE)) {
            return;
        }

        GameSettings.Instance = JsonUtility.FromJson<GameSettings>(File.ReadAllText(SETTINGSFILE));
    }

    /// <summary>
    /// Clears and saves at once; SANDBOX_EMPTY is not added back until the next loadGameState.
    /// </summary>
    public static void resetGameState() {
        GameState.Instance.m_wonLevels.Clear();
        saveGameState();
    }


    private readonly static string LEVELSDIR = GAMEBASEDIR + "levels/";

    public static void setAllWonGameState() {
        GameState.Instance.m_wonLevels.Clear();
        // Adds every playable level, from SANDBOX_EMPTY up to MAX_LEVEL; the test levels after it
        // are left out.
        for (LevelLoader.LEVEL_ENUM lev = LevelLoader.LEVEL_ENUM.SANDBOX_EMPTY;
            lev < LevelLoader.LEVEL_ENUM.MAX_LEVEL; lev++) {
            GameState.Instance.m_wonLevels.Add(lev);
        }
        saveGameState();
    }

    /// <summary>
    /// Uses the enum's integer value, so renumbering LEVEL_ENUM would point levels at other
    /// folders.
    /// </summary>
    private static string getLevelDir(LevelLoader.LEVEL_ENUM level) {
        return LEVELSDIR + (int)level + "/";
    }

    public static void saveScript(LevelLoader.LEVEL_ENUM level, string name, List<string> content) {
        if (!Directory.Exists(LEVELSDIR)) {
            Directory.CreateDirectory(LEVELSDIR);
        }

        string folder = getLevelDir(level);

        if (!Directory.Exists(folder)) {
            Directory.CreateDirectory(folder);
        }

        // Lines are joined with \n to match the split in loadScript, so a list of n lines reads
        // back as n lines.
        File.WriteAllText(folder + name, string.Join("\n", content.ToArray()));

    }

    public static List<string> loadScript(LevelLoader.LEVEL_ENUM level, string name) {
        string folder = getLevelDir(level);


        // A missing script yields one empty line, the same result "".Split('\n') gives for an
        // empty file.
        if (!File.Exists(folder + name)) {
            List<string> tmp = new List<string>();
            tmp.Add(string.Empty);
            return tmp;
        }

        return new List<string>(File.ReadAllText(folder + name).Split('\n'));
    }

    public static List<string> getScriptsInFolder(LevelLoader.LEVEL_ENUM level) {
        var dir = getLevelDir(level);

        List<string> files = new List<string>();

        if (!Directory.Exists(dir)) {
            return files;
        }

        // GetFiles returns full paths; only the bare file names are kept, matching the name
        // argument of loadScript.
        string[] scripts = Directory.GetFiles(dir);
        foreach (var f in scripts) {
            files.Add(Path.GetFileName(f));
        }
        return files;
    }
}
