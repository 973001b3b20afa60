/*
 * Returns a random int from UnityEngine.Random.Range between two evaluated bounds, evaluating the
 * lower bound first.
 */
using System.Collections.Generic;

using UnityEngine;

public class RandomStatement : NonFlowStatement
{
    NonFlowStatement m_lower;
    NonFlowStatement m_upper;

    public RandomStatement(List<Statement> s)
        : base(s)
    {
        m_lower = asNonFlow(s[0]);
        m_upper = asNonFlow(s[1]);
    }

    public override List<int> getAcceptableNumParams()
    {
        var tmp = new List<int>();
        tmp.Add(2);
        return tmp;
    }

    protected override object execInternal(Machine m)
    {
        // The int overload of Range excludes the upper bound, so bounds 1 and 4 yield 1, 2 or 3.
        return UnityEngine.Random.Range(asInt(m_lower.exec(m), m), asInt(m_upper.exec(m), m));
    }

}
