/*
 * Exception with fixed message and type MACHINE_HACKED_SIGNAL, carrying a machine.
 */
using UnityEngine;


[System.Serializable]
public class HackedSignal : GameExceptionWithSource {
    public HackedSignal(Machine m) : base("Communication daemon starting.", m, GAME_EXCEPTION_TYPE.MACHINE_HACKED_SIGNAL) {
    }
}
