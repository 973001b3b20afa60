/*
 * Evaluates a loop condition with CompilerUtils.evalTruth and returns a FlowChange of WHILE when
 * it holds or END_WHILE when it does not. The statement itself performs no looping.
 */
using System.Collections.Generic;

using UnityEngine;

public class WhileStatement : Statement
{
    NonFlowStatement m_statement;

    public WhileStatement(List<Statement> s)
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

        return new CompilerUtils.FlowChange(CompilerUtils.evalTruth(result, "while", m) ? CompilerUtils.FLOW.WHILE : CompilerUtils.FLOW.END_WHILE);
    }

}
