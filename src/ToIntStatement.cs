/*
 * Converts its argument to an int by parsing its ToString text, returns 0 for null, and maps parse
 * failures to machine exceptions.
 */
using System.Collections.Generic;

using UnityEngine;

public class ToIntStatement : NonFlowStatement
{
    NonFlowStatement m_statement;

    public ToIntStatement(List<Statement> s)
        : base(s)
    {
        m_statement = asNonFlow(s[0]);
    }

    public override List<int> getAcceptableNumParams()
    {
        var tmp = new List<int>();
        tmp.Add(1);
        return tmp;
    }

    protected override object execInternal(Machine m)
    {
        var exp = m_statement.exec(m);
        if (exp == null)
            return 0;
        // Ints round-trip through their text. A bool becomes "True" or "False" and fails as
        // malformed, and "3000000000" exceeds int.MaxValue and raises MACHINE_INT_OVERFLOW.
        try { return int.Parse(exp.ToString()); }
        catch (System.OverflowException) {
            throw new MachineException("Int too large, must be within " + int.MinValue + " and " + int.MaxValue,
                m, GameException.GAME_EXCEPTION_TYPE.MACHINE_INT_OVERFLOW);
        }
        catch (System.FormatException) { throw new MachineException("Malformed string given to int(): " + exp, m, GameException.GAME_EXCEPTION_TYPE.MACHINE_INT_FORMAT_FAIL); }
    }

}
