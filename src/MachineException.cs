/*
 * Game exception with a source machine and caller-given type.
 */
using UnityEngine;


[System.Serializable]
public class MachineException : GameExceptionWithSource {
    public MachineException(string msg, Machine m, GAME_EXCEPTION_TYPE e) :
           base(msg, m, e) {
    }
}
