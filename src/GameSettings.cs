/*
 * Keeps one shared settings object holding the font size; the getter creates it on first read
 * under a lock, and the setter can replace it wholesale.
 */
using System;

[Serializable]
public sealed class GameSettings
{
  public float m_fontSize = 2.5f;

  public static GameSettings Instance
  {
    get
    {
      lock (padlock)
      {
        if (instance == null)
        {
          instance = new GameSettings();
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

  private static GameSettings instance = null;
  private static readonly object padlock = new object();
  GameSettings()
  {
  }
}
