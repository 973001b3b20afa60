/*
 * Sends a string message to a named machine, or with an empty receiver name when only the message
 * is given.
 */
using System.Collections.Generic;
using UnityEngine;

public class SendStatement : NonFlowStatement
{
    // Message
    NonFlowStatement m_message;

    // Receiver
    NonFlowStatement m_receiver;

    public SendStatement(List<Statement> s)
        : base(s)
    {
        m_message = asNonFlow(s[0]);
        if (s.Count >= 2)
            m_receiver = asNonFlow(s[1]);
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
        var message = m_message.exec(m);

        // Integer messages are sent as their decimal text, so 42 becomes "42". Other non-string
        // values fall through to the type mismatch exception.
        if (message is int)
            message = ((int)message).ToString();

        // asString never yields null, so only the message type decides between sending and
        // throwing.
        string receiver = string.Empty;
        if (m_receiver != null)
            receiver = asString(m_receiver.exec(m), m);

        if (message is string && receiver != null)
        {
            m.sendMessage((string)message, receiver);
            return null;
        }
        else
        throw new MachineException("Message and receiver must both be strings, message: " + message + " receiver: " + receiver + ".", m, GameException.GAME_EXCEPTION_TYPE.MACHINE_TYPE_MISMATCH);
    }

}
