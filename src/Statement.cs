/*
 * Base class for all statement nodes. The constructor checks the argument count against
 * getAcceptableNumParams. exec runs the subclass's execInternal and caches the result per scope
 * under the node's id. The as* helpers turn child nodes or evaluated values into the types a
 * subclass needs and throw compiler or machine exceptions on a mismatch. Subclasses call asNonFlow
 * on their children at construction and exec them inside their own execInternal.
 */
using System.Collections.Generic;
public abstract class Statement
{
    /// <summary>
    /// Shared counter that hands out ids. After resetCounter sets it back to 0, new statements
    /// reuse ids from 0 upward.
    /// </summary>
    static int m_idGen;
    /// <summary>
    /// Key for the scope result cache in exec, so statements sharing an id would read each other's
    /// cached results.
    /// </summary>
    public int m_id = m_idGen++;

    public Statement(List<Statement> s)
    {
        // This virtual call runs before the subclass constructor body, so overrides must not
        // depend on subclass fields. The overrides here build a fresh list from constants only.
        var acceptable = getAcceptableNumParams();
        // A null list together with a null acceptable set, as VarStatement passes, skips the
        // check. A null on only one side is an internal error.
        if (s == null && acceptable == null)
            return;
        else if (s == null)
            throw new GameException("Bug, s-null.", GameException.GAME_EXCEPTION_TYPE.COMPILER_INTERNAL_ERROR);
        else if (acceptable == null)
            throw new GameException("Bug, acc-null.", GameException.GAME_EXCEPTION_TYPE.COMPILER_INTERNAL_ERROR);

        // The statement accept any number of parameters.
        else if (acceptable.Count == 1 && acceptable[0] == -1)
            return;

        else if (!acceptable.Contains(s.Count))
        {
            // Builds the message from the allowed counts. For example, acceptable {1, 2} with
            // three arguments gives "Expected 1, 2 parameters got 3.".
            var tmp = string.Empty;
            for (int i = 0; i < acceptable.Count; i++)
            {
                if (i != 0)
                    tmp += ", ";

                tmp += acceptable[i];
            }

            throw new CompilerException("Expected " + tmp + " parameters got " + s.Count + ".", GameException.GAME_EXCEPTION_TYPE.COMPILER_NUM_PARAMS);
        }

    }

    public virtual List<int> getAcceptableNumParams()
    {
        return null;
    }

    public object exec(Machine m)
    {
        var scope = m.getScope();
        // Once a statement has a result in the current scope, that result is returned without
        // running execInternal again, so side effects happen once per scope. Null results are
        // cached too, because the check uses ContainsKey.
        if (scope.m_statementResults.ContainsKey(m_id))
            return scope.m_statementResults[m_id];

        var result = execInternal(m);
        scope.m_statementResults[m_id] = result;
        return result;
    }

    protected abstract object execInternal(Machine m);

    public static NonFlowStatement asNonFlow(Statement s)
    {
        if (s is NonFlowStatement)
            return (NonFlowStatement)s;

        throw new CompilerException("Can't use flow statement inside sub expressions.", GameException.GAME_EXCEPTION_TYPE.COMPILER_FLOW_AS_NONFLOW);
    }

    public static VarStatement asVariable(Statement s)
    {
        if (s is VarStatement)
            return ((VarStatement)s);
        throw new CompilerException("Expression must be a variable.", GameException.GAME_EXCEPTION_TYPE.COMPILER_NOT_VAR_EXPR);
    }

    /// <summary>
    /// Runtime variant that turns the compile-time CompilerException into a MachineException tied
    /// to m.
    /// </summary>
    public static VarStatement asVariable(Statement s, Machine m)
    {
        try {
            return asVariable(s);
        }
        catch (CompilerException) {
            throw new MachineException("Expression must be a variable.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_NOT_VAR_EXPR);
        }
    }

    /// <summary>
    /// Null, 0 and the empty string are false, while other ints and strings are true. Any other
    /// type throws.
    /// </summary>
    public bool asBool(object obj, Machine m)
    {
        if (obj == null)
            return false;

        if (obj is bool)
            return (bool)obj;
        else if (obj is int)
            return ((int)obj != 0);
        else if (obj is string)
            return (((string)obj).Length != 0);
        else
        throw new MachineException("Invalid value attempted converted to bool " + obj.ToString() + ".", m, GameException.GAME_EXCEPTION_TYPE.COMPILER_PARSE_VALUE_ERROR);
    }

    public Assignable asAssignable(object obj, Machine m)
    {
        if (obj is Assignable)
            return (Assignable)obj;

        throw new MachineException((obj != null ? obj.GetType().ToString() : CompilerUtils.NULL_STRING) + " is not assignable!", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_NOT_VAR_EXPR);
    }

    /// <summary>
    /// A bool maps to 1 or 0 and null throws MACHINE_NULL_VALUE. Strings are not parsed and also
    /// throw.
    /// </summary>
    public int asInt(object obj, Machine m)
    {
        if (obj == null)
            throw new MachineException("Can't implicitly convert null to int.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_NULL_VALUE);
        else if (obj is bool)
            return (bool)obj ? 1 : 0;
        else if (obj is int)
            return (int)obj;

        throw new MachineException("Invalid value attempted converted to int " + obj.ToString() + ".", m, GameException.GAME_EXCEPTION_TYPE.COMPILER_PARSE_VALUE_ERROR);
    }

    /// <summary>
    /// Performs no conversion: only an actual string passes, so the result is never null.
    /// </summary>
    public string asString(object obj, Machine m)
    {
        if (obj is string)
            return (string)obj;
        throw new MachineException("Invalid value attempted to be used as string " + (obj != null ? obj.ToString() : CompilerUtils.NULL_STRING) + ".", m, GameException.GAME_EXCEPTION_TYPE.COMPILER_PARSE_VALUE_ERROR);
    }

    public Buffer asBuffer(object obj, Machine m)
    {
        if (obj is Buffer)
            return (Buffer)obj;
        throw new MachineException("Variable must be a buffer.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_NOT_BUFFER);
    }

    public Buffer.BufferPtr asBufferPtr(object obj, Machine m)
    {
        if (obj is Buffer.BufferPtr)
            return (Buffer.BufferPtr)obj;
        throw new MachineException("Variable must be a bufferptr.", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_NOT_BUFFERPTR);
    }

    public static void resetCounter()
    {
        m_idGen = 0;
    }

}
