/*
 * Returns the m_offset field of the buffer pointer that its receiver evaluates to. It takes no
 * arguments, and any other receiver type throws MACHINE_NOT_BUFFERPTR.
 */
using System.Collections.Generic;
using UnityEngine;

public class OffsetStatement : NonFlowStatement
{
    NonFlowStatement m_statement;

    public OffsetStatement(Statement curr, List<Statement> s)
        : base(s)
    {
        m_statement = asNonFlow(curr);
    }

    public override List<int> getAcceptableNumParams()
    {
        var tmp = new List<int>();
        tmp.Add(0);
        return tmp;
    }

    protected override object execInternal(Machine m)
    {
        return asBufferPtr(m_statement.exec(m), m).m_offset;
    }

}
