/*
 * Tracks which levels count as won in one shared, lock-guarded object, and saves through
 * Storage.saveGameState after each change.
 */
using System;
using System.Collections.Generic;

[Serializable]
public sealed class GameState
{
  public List<LevelLoader.LEVEL_ENUM> m_wonLevels;

  public static GameState Instance
  {
    get
    {
      lock (padlock)
      {
        if (instance == null)
        {
          instance = new GameState();
        }
        return instance;
      }
    }
    set
    {
      lock (padlock)
      {
        instance = value;
      }
    }
  }

  private GameState()
  {
    // A new state starts with the empty sandbox already counted as won.
    this.m_wonLevels = new List<LevelLoader.LEVEL_ENUM>()
    {
      LevelLoader.LEVEL_ENUM.SANDBOX_EMPTY,
    };
  }

  public void addToWon(LevelLoader.LEVEL_ENUM l)
  {
    // An already listed level is skipped, so nothing is saved.
    if (!this.m_wonLevels.Contains(l))
    {
      GameState.Instance.m_wonLevels.Add(l);
      Storage.saveGameState();
    }
  }

  public void removeFromWon(LevelLoader.LEVEL_ENUM l)
  {
    // Saves even when the level was not listed.
    this.m_wonLevels.Remove(l);
    Storage.saveGameState();
  }

  private static GameState instance = null;
  private static readonly object padlock = new object();
}
