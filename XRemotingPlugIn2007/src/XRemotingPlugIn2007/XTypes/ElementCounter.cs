/*
 * Keeps an integer count per string key in a public Hashtable, which callers can also read or
 * change directly.
 */
using System.Collections;

namespace XRemotingPlugIn2007.XTypes
{
    public class ElementCounter
    {
        public Hashtable ElemCountHT;

        public ElementCounter()
        {
            ElemCountHT = new Hashtable();
        }

        /// <summary>
        /// A new key starts at 1; an existing key goes up by one.
        /// </summary>
        public void Increment(string instr)
        {
            if (ElemCountHT.ContainsKey(instr))
                ElemCountHT[instr] = (int)ElemCountHT[instr] + 1;
            else
                ElemCountHT.Add(instr, 1);
        }

        /// <summary>
        /// Returns the new count, or -1 for an unknown key. A key is removed only on the call after
        /// it reaches 0. After two Increment calls, Decrement returns 1, then 0 with the key kept,
        /// then 0 again with the key removed, then -1.
        /// </summary>
        public int Decrement(string instr)
        {
            if (ElemCountHT.ContainsKey(instr))
            {
                if ((int)ElemCountHT[instr] == 0)
                {
                    // elimina riga
                    ElemCountHT.Remove(instr);
                    return 0;
                }
                else
                {
                    int val = (int)ElemCountHT[instr] - 1;
                    ElemCountHT[instr] = val;
                    return val;
                }
            }
            else
                return -1;
        }

        /// <summary>
        /// Unknown keys give -1, so a missing key can be told apart from a stored 0.
        /// </summary>
        public int GetValue(string instr)
        {
            if (ElemCountHT.ContainsKey(instr))
                return (int)ElemCountHT[instr];
            else
                return -1;
        }

    }

}
