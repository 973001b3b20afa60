/*
 * Evaluates one index argument as an int, so true and false become 1 and 0, and returns the
 * machine's secret at that index.
 */
using System.Collections.Generic;

using UnityEngine;

public class SecretStatement : NonFlowStatement
{
    NonFlowStatement m_secretIndex;

    public SecretStatement(List<Statement> s)
        : base(s)
    {
        m_secretIndex = asNonFlow(s[0]);
    }

    public override List<int> getAcceptableNumParams()
    {
        var tmp = new List<int>();
        tmp.Add(1);
        return tmp;
    }

    protected override object execInternal(Machine m)
    {
        return m.getSecret(asInt(m_secretIndex.exec(m), m));
    }

}
