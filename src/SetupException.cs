/*
 * Game exception for setup errors, tagged with a caller-given type.
 */
using UnityEngine;

[System.Serializable]
public class SetupException : GameException {
    public SetupException(string msg, GAME_EXCEPTION_TYPE e) : base (msg, e) {
    }
}
