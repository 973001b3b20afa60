/*
 * Evaluates one argument and appends its text to the machine's terminal messages, returning null.
 */
using System.Collections.Generic;

using UnityEngine;

public class PrintStatement : NonFlowStatement
{
    NonFlowStatement m_statement;

    public PrintStatement(List<Statement> s)
        : base(s)
    {
        m_statement = asNonFlow(s[0]);
    }

    public Statement getStatement()
    {
        return m_statement;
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
        // Null is shown as CompilerUtils.NULL_STRING instead of failing on the ToString call
        // below.
        if (result == null)
            result = CompilerUtils.NULL_STRING;
        m.addToTerminalMessages(result.ToString());
        return null;
    }

}
