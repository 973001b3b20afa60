/*
 * Converts its argument to text with ToString and replaces null with CompilerUtils.NULL_STRING.
 */
using System.Collections.Generic;

using UnityEngine;
public class ToStringStatement : NonFlowStatement
{
    NonFlowStatement m_statement;

    public ToStringStatement(List<Statement> s)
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
        var result = m_statement.exec(m);
        if (result == null)
            return CompilerUtils.NULL_STRING;
        return result.ToString();
    }

}
