/*
 * Base exception that keeps its message in m_msg and a GAME_EXCEPTION_TYPE tag in m_type. The
 * subclasses in these files add at most a Machine field and fix the message or type.
 */
using UnityEngine;

[System.Serializable]
public class GameException : System.Exception {

    public string m_msg;

    /// <summary>
    /// NOT_SET comes first, so it is the value 0 and the default of an unassigned m_type. The names
    /// are grouped by prefix into machine, level and compiler codes.
    /// </summary>
    public enum GAME_EXCEPTION_TYPE {
        NOT_SET,
        CRITICAL,

        MACHINE_NUM_EXEC_BROKEN,
        MACHINE_HACKED_SIGNAL,
        MACHINE_EVAL_TRUTH,
        MACHINE_FLOW_AS_NONFLOW,
        MACHINE_NOT_VAR_EXPR,
        MACHINE_NOT_BUFFER,
        MACHINE_NOT_BUFFERPTR,
        MACHINE_TYPE_MISMATCH,
        MACHINE_OPERATOR_INVALID,
        MACHINE_EVAL_FAILED,
        MACHINE_INVALID_MACHINE_NAME,
        MACHINE_FLOW_ERROR,
        MACHINE_VAR_NOT_FOUND,
        MACHINE_FLOW_CRITICAL_ERROR,
        MAHCINE_NETWORK_ERROR,
        MACHINE_OTHER_MACHINE_NOT_FOUND,
        MACHINE_FUNCTION_NOT_FOUND,
        MACHINE_MALFORMED_CALL,
        MACHINE_FUNCTION_CALL,
        MACHINE_INDEX_FAILURE,
        MACHINE_INPUT_ERROR,
        MACHINE_PTR_OOB,
        MACHINE_NULL_VALUE,
        MACHINE_DIV_BY_ZERO,
        MACHINE_INT_FORMAT_FAIL,
        MACHINE_INT_OVERFLOW,
        MACHINE_OUT_OF_RANGE,

        LEVEL_NOT_FOUND,
        LEVEL_GEN_FAILURE,

        COMPILER_NUM_PARAMS,
        COMPILER_COMPLETE_EXPRESSION,
        COMPILER_FUNC_REDECLARE,
        COMPILER_NONCLEAR_STACK,
        COMPILER_EMPTY_PARAN,
        COMPILER_MISSING_AIRTH_PARAM,
        COMPILER_PARSE_VALUE_ERROR,
        COMPILER_GENERAL_PARSE_ERROR,
        COMPILER_FLOW_ERROR,
        COMPILER_INTERNAL_ERROR,
        COMPILER_FLOW_AS_NONFLOW,
        COMPILER_NOT_VAR_EXPR,
        COMPILER_INVALID_DOT,
        COMPILER_DISALLOWED_VAR_NAME,
        COMPILER_MISSING_PARAN,
        COMPILER_ESCAPE_ERROR,
        COMPILER_MESSED_UP_PARAN
    }
    public GAME_EXCEPTION_TYPE m_type;

    public GameException(string msg, GAME_EXCEPTION_TYPE type) : base (msg) {
        m_msg = msg;
        m_type = type;
    }

    /// <summary>
    /// Returns only the message, without the type name, m_type or stack trace that
    /// System.Exception.ToString would include.
    /// </summary>
    public override string ToString() {
        return m_msg;
    }
}
