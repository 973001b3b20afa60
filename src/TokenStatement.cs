/*
 * Reads text from a buffer-pointer receiver up to a separator string given as the single argument,
 * handing the scan to getStringUntilToken.
 */
using System.Collections.Generic;

using UnityEngine;
public class TokenStatement : NonFlowStatement
{
    NonFlowStatement m_var;
    NonFlowStatement m_separator;

    public TokenStatement(Statement curr, List<Statement> s)
        : base(s)
    {
        m_var = asNonFlow(curr);
        m_separator = asNonFlow(s[0]);
    }

    public override List<int> getAcceptableNumParams()
    {
        var tmp = new List<int>();
        tmp.Add(1);
        return tmp;
    }

    protected override object execInternal(Machine m)
    {
        // Both operands are type-checked before that call: the receiver must be a BufferPtr and
        // the separator a string.
        Buffer.BufferPtr ptr = asBufferPtr(m_var.exec(m), m);
        string sep = asString(m_separator.exec(m), m);
        return ptr.getStringUntilToken(sep, m);
    }

}
