/*
 * Game exception for system errors, tagged with a caller-given type.
 */
using UnityEngine;

[System.Serializable]
public class SystemException : GameException {
    public SystemException(string msg, GAME_EXCEPTION_TYPE e) : base (msg, e) {
    }
}
