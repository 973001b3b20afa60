/*
 * Exception with fixed message and type MACHINE_FUNCTION_CALL, carrying a machine.
 */
using UnityEngine;


[System.Serializable]
public class FunctionCallSignal : GameExceptionWithSource {
    public FunctionCallSignal(Machine m) : base("Function call", m, GAME_EXCEPTION_TYPE.MACHINE_FUNCTION_CALL) {
    }
}
