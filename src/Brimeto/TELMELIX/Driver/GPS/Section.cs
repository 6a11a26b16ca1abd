/*
 * Holds one section's string key/value pairs in a dictionary that starts empty and can be replaced
 * as a whole through Values.
 */
using System.Collections.Generic;

using Brimeto.TELMELIX.Driver.GPS;

namespace Brimeto.TELMELIX.Driver.GPS
{
    public class Section
    {
        public Dictionary<string, string> Values
        {
            get { return m_Values; }
            set { m_Values = value; }
        }
        private Dictionary<string, string> m_Values = new Dictionary<string, string>();
    }
}
