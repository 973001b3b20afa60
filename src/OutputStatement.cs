/*
 * Evaluates its single argument and passes the raw value, without any string conversion, to the
 * machine through addToOutput, and yields null as its own result.
 */
using System.Collections.Generic;

public class OutputStatement : NonFlowStatement
{
    NonFlowStatement m_statement;

    public OutputStatement(List<Statement> s)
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
        m.addToOutput(m_statement.exec(m));

        return null;
    }

}
