/*
 * Fixed-size character buffer, plus a cursor type for reading token-separated text from it. A
 * Buffer starts filled with spaces. insertIntoBuffer writes into it and clear resets it, and its
 * Equals and GetHashCode depend on the current contents. BufferPtr pairs a Buffer reference with
 * an offset. getStringUntilToken reads from that offset up to the next token and moves the offset
 * past the token, so repeated calls walk through the buffer one token at a time.
 */
using UnityEngine;

public class Buffer : CompilerUtils.Lengthable {

    public char[] m_contents;

    public class BufferPtr {
        public Buffer m_buffer;
        public int m_offset;

        public BufferPtr(Buffer b, int offset) {
            m_buffer = b;
            m_offset = offset;
        }

        /// <summary>
        /// Buffer defines no == operator, so m_buffer is compared by reference: pointers into two
        /// different buffers with equal contents are unequal.
        /// </summary>
        public override bool Equals(System.Object obj) {
            if (!(obj is BufferPtr)) {
                return false;
            }
            BufferPtr other = (BufferPtr) obj;

            return m_buffer == other.m_buffer && m_offset == other.m_offset;
        }

        public override int GetHashCode() {
            return m_offset.GetHashCode() + m_buffer.GetHashCode();
        }

        public override string ToString() {
            return "< " + "BufferPtr " + "offset: " + m_offset + " buffer: " +
            m_buffer.ToString() + " >";
        }

        /// <summary>
        /// Example: contents "ab;cd", token ";", offset 0. The first call returns "ab" and leaves
        /// the offset at 3. The next call finds no token, moves the offset to 5 (the end) and
        /// returns null. A call after that throws MACHINE_PTR_OOB, because the offset now equals
        /// the length.
        /// </summary>
        public string getStringUntilToken(string tok, Machine m) {
            if (m_offset >=  m_buffer.m_contents.Length || m_offset < 0) {
                throw new MachineException("BufferPtr offset is out of bounds: " + m_offset +
                    " buffer: " + m_buffer.ToString() + ".",
                        m, GameException.GAME_EXCEPTION_TYPE.MACHINE_PTR_OOB);
            }
            string str = new string(m_buffer.m_contents, m_offset,
                m_buffer.m_contents.Length - m_offset).Split(new string[] {tok},
                 System.StringSplitOptions.None)[0];
            m_offset += str.Length;

            // for when eof is reached with no token
            if (m_offset >= m_buffer.m_contents.Length) {
                return null;
            }

            m_offset += tok.Length; // jump over the token
            return str;
        }


    }

    public Buffer(int size) {
        m_contents = new char[size];
        clear();
    }

    public int length() {
        return m_contents.Length;
    }

    public override bool Equals(System.Object obj) {
        if (!(obj is Buffer)) {
            return false;
        }
        Buffer other = (Buffer) obj;
        if (m_contents.Length != other.m_contents.Length) {
            return false;
        }

        for (int i = 0; i < m_contents.Length; i++) {
            if (m_contents[i] != other.m_contents[i]) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Summing is order-independent, so "ab" and "ba" hash alike; the hash changes whenever the
    /// contents change.
    /// </summary>
    public override int GetHashCode() {
        int hash = 0;
        for (int i = 0; i < m_contents.Length; i++) {
            hash += m_contents[i].GetHashCode();
        }
        return hash + m_contents.Length.GetHashCode();
    }

    public override string ToString() {
        return "< " + "Buffer " + "length: " + m_contents.Length +
            " data: \"" + new string(m_contents, 0, m_contents.Length) + "\" >";
    }

    public void clear() {
        for (int i = 0; i < m_contents.Length; i++) {
            m_contents[i] = ' ';
        }
    }

    /// <summary>
    /// Overwrites characters from offset onward and leaves the rest. offset plus val.Length must
    /// not exceed the buffer length; otherwise the array write throws IndexOutOfRangeException
    /// partway, after the earlier characters were already written.
    /// </summary>
    public void insertIntoBuffer(string val, int offset = 0) {
        char[] input = val.ToCharArray();

        for (int i = 0; i < input.Length; i++) {
            m_contents[i + offset] = input[i];
        }
    }
}
