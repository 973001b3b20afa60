/*
 * Takes part of a string receiver using String.Substring. With one argument it runs from the start
 * index to the end, and with two it takes the given length.
 */
using System.Collections.Generic;

using UnityEngine;
public class SubstringStatement : NonFlowStatement
{
    NonFlowStatement m_string;
    NonFlowStatement m_start;
    NonFlowStatement m_length;

    public SubstringStatement(Statement curr, List<Statement> s)
        : base(s)
    {
        m_string = asNonFlow(curr);
        m_start = asNonFlow(s[0]);
        if (s.Count >= 2)
            m_length = asNonFlow(s[1]);
    }

    public override List<int> getAcceptableNumParams()
    {
        var tmp = new List<int>();
        tmp.Add(1);
        tmp.Add(2);
        return tmp;
    }

    protected override object execInternal(Machine m)
    {
        var subject = asString(m_string.exec(m), m);

        var startVal = asInt(m_start.exec(m), m);
        if (m_length == null) {
            return subject.Substring(startVal);
        }
        else {
            var lengthVal = asInt(m_length.exec(m), m);
            // For example, "hello" with start 1 and length 3 gives "ell".
            return subject.Substring(startVal, lengthVal);
        }
    }

}
