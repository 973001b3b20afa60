/*
 * Produces a Sleep value for the machine whose count comes from an optional argument, defaulting
 * to 1 when none is given. The argument's result is cast straight to int.
 */
using System.Collections.Generic;

using UnityEngine;
public class SleepStatement : Statement
{
    NonFlowStatement m_statement;

    public SleepStatement(List<Statement> s)
        : base(s)
    {
        if (s.Count == 1)
        {
            m_statement = asNonFlow(s[0]);
        }
        else
        {
            m_statement = new ConstStatement(1);
        }
    }

    public override List<int> getAcceptableNumParams()
    {
        var tmp = new List<int>();
        tmp.Add(0);
        tmp.Add(1);
        return tmp;
    }

    protected override object execInternal(Machine m)
    {
        var exp = m_statement.exec(m);
        return new CompilerUtils.Sleep((int)exp);
    }

}
