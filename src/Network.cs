/*
 * Keeps machines by name and carries string messages between them with a delay counted in ticks.
 * send and broadcast wrap each payload in a Message. actualSend puts a message straight into the
 * target's inbox when its delay is zero or less, and otherwise buffers it until tick has counted
 * the delay down. With the default delay of 1, a message arrives on the next tick.
 */
using System.Collections.Generic;

public class Network
{
    public class Message
    {
        public int delay;
        public Machine target;
        public Machine source;

        public string val;

        public Message(Machine t, Machine s, string v, int d)
        {
            target = t;
            source = s;
            val = v;
            delay = d;
        }

        public void deliver()
        {
            target.addMessageToQueue(this);
        }
    }

    const int DEFAULT_NETWORK_DELAY = 1;

    /// <summary>
    /// Keyed by machine name, so a later machine with the same name replaces the earlier one.
    /// </summary>
    public Dictionary<string, Machine> m_machines = new Dictionary<string, Machine>();
    /// <summary>
    /// One delay for every pair of machines, since getNetworkDelay ignores its arguments.
    /// </summary>
    public int m_networkDelay = DEFAULT_NETWORK_DELAY;
    private List<Message> m_buffered = new List<Message>();

    public Network()
    {

    }

    public void addMachine(Machine m)
    {
        m_machines[m.getName()] = m;
    }

    public void tick()
    {
        // Delivered messages are removed after the loop, because removing from a list while
        // enumerating it with foreach throws.
        List<Message> removed = new List<Message>();
        foreach (Message m in m_buffered)
        {
            m.delay--;
            if (m.delay <= 0)
            {
                m.deliver();
                removed.Add(m);
            }
        }
        foreach (Message m in removed)
        {
            m_buffered.Remove(m);
        }
    }

    public int getNetworkDelay(Machine target, Machine src)
    {
        return m_networkDelay;
    }

    public void send(string name, string msg, Machine m)
    {
        Machine target;
        // An empty name sends to some machine other than the sender.
        if(name.Length == 0)
        {
            target = getDefaultMachine(m);
        }
        else
        {
            target = getMachine(name, m);
        }
        actualSend(new Message(target, m, msg, getNetworkDelay(target, m)));
    }

    public void broadcast(string msgContent, Machine src)
    {
        // Every registered machine except the sender gets its own Message.
        foreach (Machine m in m_machines.Values)
        {
            if (m == src)
            {
                continue;
            }
            Message msg = new Message(m, src, msgContent, getNetworkDelay(m, src));
            actualSend(msg);
        }
    }

    public void actualSend(Message msg)
    {
        if (msg.delay <= 0)
        {
            msg.deliver();
            return;
        }
        else
        {
            m_buffered.Add(msg);
        }
    }

    private Machine getMachine(string name, Machine m)
    {
        if (!m_machines.ContainsKey(name))
        {
            throw new MachineException("Machine not found: " + name, m,
                GameException.GAME_EXCEPTION_TYPE.MACHINE_INVALID_MACHINE_NAME);
        }
        return m_machines[name];
    }

    private Machine getDefaultMachine(Machine sender)
    {
        // Returns the first machine in dictionary enumeration order that is not the sender; it
        // throws when the sender is the only machine.
        foreach(Machine m in m_machines.Values)
        {
            if(sender != m)
            {
                return m;
            }
        }
        throw new MachineException("Other machine not found for " + sender.getName(), sender,
                GameException.GAME_EXCEPTION_TYPE.MACHINE_OTHER_MACHINE_NOT_FOUND);
    }

    public void reset()
    {
        m_machines.Clear();
        m_networkDelay = DEFAULT_NETWORK_DELAY;
        softReset();
    }

    /// <summary>
    /// Drops undelivered messages but keeps the machines and the delay.
    /// </summary>
    public void softReset()
    {
        m_buffered.Clear();
    }
}
