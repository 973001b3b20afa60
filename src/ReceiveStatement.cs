/*
 * Reads one incoming message from the machine into a variable, with an optional second argument
 * naming the sender to take it from. When no message is waiting, the blocking form returns a
 * SUSPEND flow change and the non-blocking form assigns null. After a read, the sender's name, or
 * null when nothing came, is stored in the variable "last".
 */
using System.Collections.Generic;

using UnityEngine;

public class ReceiveStatement : Statement
{
    // The assignable variable.
    NonFlowStatement m_variable;

    // The sender.
    NonFlowStatement m_sender;

    // Blocking means the program won't continue to execute until a message is received.
    bool m_blocking;

    public ReceiveStatement(List<Statement> s, bool blocking = true)
        : base(s)
    {
        m_variable = asNonFlow(s[0]);
        if (s.Count >= 2)
            m_sender = asNonFlow(s[1]);

        m_blocking = blocking;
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
        // An empty sender name means a message from any sender is accepted.
        string sender = string.Empty;
        if (m_sender != null)
            sender = asString(m_sender.exec(m), m);

        if (sender != null)
        {
            Network.Message msg;
            if (sender.Length != 0)
                msg = m.getMessage(sender);
            else
                msg = m.getMessage();

            if (msg == null)
            {
                // Nothing is assigned before suspending, so the variable and "last" keep their old
                // values until a message arrives.
                if (m_blocking)
                {
                    return new CompilerUtils.FlowChange(CompilerUtils.FLOW.SUSPEND);
                }
                else
                {
                    asAssignable(m_variable, m).assign(m, null);
                    m.storeVar("last", null);
                }
            }
            else
            {
                asAssignable(m_variable, m).assign(m, msg.val);
                m.storeVar("last", msg.source.getName());
            }
            return null;
        }
        else
        throw new MachineException("Invalid machine name supplied " + sender + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_INVALID_MACHINE_NAME);
    }
}
