/*
 * Game exception for compiler errors, tagged with a caller-given type.
 */
using UnityEngine;

[System.Serializable]
public class CompilerException : GameException {
    public CompilerException(string msg, GAME_EXCEPTION_TYPE e) : base(msg, e) {
    }
}
