using System.Collections.Generic;
/*
    Assumes there is one and only one subexpression of any kind. Otherwise must throw exception.
*/
using UnityEngine;

/// <summary>
/// Negates its single argument using asBool, so null, 0 and the empty string all yield true.
/// </summary>
public class NotStatement : NonFlowStatement
{
    NonFlowStatement m_statement;

    public NotStatement(List<Statement> s)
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

    /// <summary>
    /// The argument is evaluated before negation, so its result is cached for this scope like any
    /// other statement.
    /// </summary>
    protected override object execInternal(Machine m)
    {
        return !asBool(m_statement.exec(m), m);
    }

}
