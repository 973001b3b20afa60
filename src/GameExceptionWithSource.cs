/*
 * Game exception that also records the Machine it concerns, in m_machine.
 */
using UnityEngine;

[System.Serializable]
public class GameExceptionWithSource : GameException {
    public Machine m_machine;
    public GameExceptionWithSource(string msg, Machine m,
     GAME_EXCEPTION_TYPE e) : base(msg, e) {
        m_machine = m;
    }
}
