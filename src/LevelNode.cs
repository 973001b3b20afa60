/*
 * Map node pairing a level with the access it needs and the access it grants; its won status is
 * read from the global GameState.
 */
using UnityEngine;

public class LevelNode {

    public LevelLoader.LEVEL_ENUM m_level;
    // which access level this node lies in
    public int m_accesLevel;
    public int m_grantsLevel;

    public LevelNode(LevelLoader.LEVEL_ENUM level, int accessLevel, int grantsLevel)  {
        m_level = level;
        m_accesLevel = accessLevel;
        m_grantsLevel = grantsLevel;
    }

    public bool isWon() {
        return GameState.Instance.m_wonLevels.Contains(m_level);
    }

}
