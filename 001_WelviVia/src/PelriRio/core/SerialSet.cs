/*
 * Manages named serial-number counters for labels. SerialSet keeps the live nodes in MapSet and,
 * for previewing, a cloned snapshot in MapReserved. The Commit methods step or store each node and
 * persist it to the SERIAL section of IMJini, while PreviewGo steps nodes in memory only.
 * ReserveInit must run before previewing so that ReserveReset and long jumps have a snapshot to
 * return to. Each SerialNode formats its position with BRAVATIXSerial under an ini key built from
 * the label's ModelId and the serial name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using PelriRio.json;
using PelriRio.Utils;

namespace PelriRio.core
{
    public class SerialSet
    {
        private readonly Map<string, SerialNode> MapSet;
        private Map<string, SerialNode> MapReserved;
        private int CurPos;

        public SerialSet() { MapSet = new Map<string, SerialNode>(); MapReserved = new Map<string, SerialNode>(); }
        /// <summary>
        /// Returns a new list, so callers can change it without touching MapSet.
        /// </summary>
        public List<SerialNode> ToList()
        {
            List <SerialNode> nodelist = new List<SerialNode>();
            foreach (var node in MapSet.Values.ToList())
            {
                nodelist.Add(node);
            }
            return nodelist;
        }
        public bool HasSerial() { return MapSet.Count > 0; }
        public void Remove(string mCurName)
        {
            MapSet.Remove(mCurName);
        }
        public SerialNode Get(String key) { return MapSet.Get(key); }
        /// <summary>
        /// The first node stored under a key wins, and later Puts with the same key are ignored.
        /// </summary>
        public void Put(String key, SerialNode pos) { if (!MapSet.Keys.Contains(key)) { MapSet.Put(key, pos); } }

        public void CommitSerialNext()
        {
            foreach (var node in MapSet.Values)
            {
                node.CommitSerialNext();
            }
        }
        public void CommitSerialPrev()
        {
            foreach (var node in MapSet.Values)
            {
                node.CommitSerialPrev();
            }
        }

        public void CommitSerial()
        {
            foreach (var node in MapSet.Values)
            {
                node.CommitSerialNow();
            }
        }

        /// <summary>
        /// Clones each node so that later steps on MapSet leave the snapshot unchanged, and resets
        /// the preview position to 0.
        /// </summary>
        public void ReserveInit()
        {
            MapReserved = new Map<string, SerialNode>();
            CurPos = 0;
            foreach (var node in MapSet.Values)
            {
                SerialNode nclone = node.Clone();
                MapReserved.Put(nclone.Name, nclone);
            }
        }
        /// <summary>
        /// Clones again on the way back, so the snapshot can be restored any number of times.
        /// </summary>
        public void ReserveReset()
        {
            MapSet.Clear();
            foreach (var node in MapReserved.Values)
            {
                SerialNode nclone = node.Clone();
                MapSet.Put(nclone.Name, nclone);
            }
            CurPos = 0;
        }

        public List<SerialNode> ReservedToList()
        {
            List<SerialNode> nodelist = new List<SerialNode>();
            foreach (var node in MapReserved.Values.ToList())
            {
                nodelist.Add(node);
            }
            return nodelist;
        }

        /// <summary>
        /// A step of one either way moves the nodes once. Any other jump restores the snapshot and
        /// replays forward. Example: from 0 to 3 it resets and calls PreviewNext three times; from
        /// 3 to 2 it calls PreviewPrev once.
        /// </summary>
        public void PreviewGo(int npos)
        {
            if (npos == CurPos) { return; }
            if (npos == CurPos + 1) { PreviewNext(); }
            else if (npos == CurPos - 1) { PreviewPrev(); }
            else
            {
                ReserveReset();
                for (int i = 0; i < npos; i++)
                {
                    PreviewNext();
                }
            }
            CurPos = npos;
        }


        private void PreviewNext()
        {
            foreach (var node in MapSet.Values)
            {
                node.SerialNext();
            }
        }
        private void PreviewPrev()
        {
            foreach (var node in MapSet.Values)
            {
                node.SerialPrev();
            }
        }
        /// <summary>
        /// Gives the formatted Value of the first node the map enumerates, or "0" when there are
        /// none.
        /// </summary>
        public string GetSerialPos()
        {
            if (MapSet.Values.Count == 0) { return "0"; }
            return MapSet.First().Value.Value;
        }

        /// <summary>
        /// Reloads every node's position from the ini and returns true if at least one raw position
        /// string changed.
        /// </summary>
        public bool LoadPosValue(LabelModel myLabel)
        {
            bool bSerialChanged = false;
            foreach (var node in MapSet.Values)
            {
                String oldval = node.m_pos;
                node.LoadPosValue(myLabel);
                if (String.Compare(oldval, node.m_pos) != 0)
                {
                    bSerialChanged = true;
                }
            }
            return bSerialChanged;
        }
    }

    /// <summary>
    /// One counter. The stored position and format give the shown Value, the step sets the
    /// increment, and an ini key built by MakeSerialName persists it.
    /// </summary>
    public class SerialNode
    {
        public string m_name, m_format;
        [BRAVATIXField(Name = "Type", Type = "Integer", Default = "0")]
        public int Type { get { return (int)m_type; } set { m_type = (SerialType)value; } }
        public SerialType m_type;

        [BRAVATIXField(Name = "Name", Type = "String", Default = "")]
        public string Name { get { return (m_name); } set { m_name = value; } }

        [BRAVATIXField(Name = "Format", Type = "String", Default = "########")]
        public string Format { get { return m_format; } set { m_format = value; m_value = BRAVATIXSerial.FormatID(m_format, m_pos); } }
        public int m_step;
        [BRAVATIXField(Name = "Step", Type = "Integer")]
        public int Step { get { return m_step; } set { m_step = value; } }

        public string m_pos;
        [BRAVATIXField(Name = "Pos", Type = "String")]
        public string Pos { get { return (m_pos); } set { m_pos = value; m_value = BRAVATIXSerial.FormatID(m_format, value); } }

        public string m_value; 
        /// <summary>
        /// Filled lazily, for nodes built through the empty constructor that have not set Format or
        /// Pos yet.
        /// </summary>
        public string Value
        {
            get
            {
                if (m_value == null)
                {
                    m_value = BRAVATIXSerial.FormatID(m_format, m_pos);
                }
                return m_value;
            }
        }

        public readonly long createtime;

        public SerialNode() { }

        private string m_wholename;

        private const string PS_PREFIX = "SERIAL.";
        /// <summary>
        /// With bUseIni, the stored ini string may look like "pos;format;type;step", but only its
        /// first part is used as the position, and serialPos serves as the default. An empty format
        /// is derived from serialPos: "A001" gives "@###", and no value gives "#". A step of 0
        /// becomes 1.
        /// </summary>
        public SerialNode(LabelModel label, String serialName, String serialFormat, SerialType serialType, String serialPos, int step, bool bUseIni = true)
        {
            if (BRAVATIXString.IsNullOrEmpty(serialName)) { serialName = BRAVATIXString.GenDigitID("S"); }
            m_name = serialName;
            m_format = serialFormat;
            m_step = step;
            m_type = serialType;
            String uid = BRAVATIXApplication.GetInstance().GetUserID();
            m_wholename = MakeSerialName(label, m_name);

            if (bUseIni)
            {
                string pos = IMJini.GetInstance().GetString("SERIAL", m_wholename, serialPos);
                String[] ls = pos.Split(';');
                m_pos = ls[0];
            }
            else
            {
                m_pos = serialPos;
            }
            if (BRAVATIXString.IsNullOrEmpty(m_format))
            {
                if (BRAVATIXString.IsNullOrEmpty(serialPos))
                {
                    m_format = "#";
                }
                else
                {
                    m_format = BuildFormatFromVal(serialPos);
                }
            }
            if (m_step == 0) { m_step = 1; }
            m_value = BRAVATIXSerial.FormatID(m_format, m_pos);
        }
        /// <summary>
        /// Rebuilds the ini key for the given label, since it depends on the label's ModelId, and
        /// uses the current position as the fallback.
        /// </summary>
        public void LoadPosValue(LabelModel label)
        {
            m_wholename = MakeSerialName(label, Name);
            string pos = IMJini.GetInstance().GetString("SERIAL", m_wholename, m_pos);
            String[] ls = pos.Split(';');
            m_pos = ls[0];
            if (ls.Length > 0)
            {
                m_value = BRAVATIXSerial.FormatID(m_format, m_pos);
            }
        }

        public SerialNode Clone()
        {
            SerialNode nclone = new SerialNode()
            {
                m_name = m_name,
                m_format = m_format,
                m_type = m_type,
                m_step = m_step,
                m_pos = m_pos,
                m_value = m_value,
                m_wholename = m_wholename,
            };
            return nclone;
        }

        /// <summary>
        /// Names that already start with "SERIAL." are used as is. Otherwise the key becomes
        /// "SERIAL." plus the ModelId, or "GLOBAL" when there is none, then "." and the name.
        /// Example: ModelId "M1" with name "S1" gives "SERIAL.M1.S1".
        /// </summary>
        string MakeSerialName(LabelModel label, String serialName)
        {
            if (serialName == null) { serialName = BRAVATIXString.GenDigitID("S"); }
            if (serialName == null || (!serialName.StartsWith(PS_PREFIX)))
            {
                String prefix = label != null && !BRAVATIXString.IsNullOrEmpty(label.ModelId) ? label.ModelId : "GLOBAL";
                prefix = prefix + "." + serialName;
                prefix = PS_PREFIX + prefix;
                return (prefix);
            }
            else
            {
                return serialName;
            }
        }

        /// <summary>
        /// Persists the full "pos;format;type;step" record, for example "0005;####;0;1". The
        /// constructor reads back only the part before the first ';'.
        /// </summary>
        public void CommitSerialNow()
        {
            String val = m_pos + ";" + m_format + ";" + ((int)m_type).ToString() + ";" + m_step.ToString();
            IMJini.GetInstance().PutString("SERIAL", m_wholename, val).Commit();
        }
        /// <summary>
        /// Gets the code length from the format, advances by Step, and assigns through Pos so Value
        /// is refreshed. Only the bare position is written.
        /// </summary>
        public void CommitSerialNext()
        {
            int len = BRAVATIXSerial.CodeLen(m_format);
            Pos = BRAVATIXSerial.NextID(m_pos, len, m_type, m_step);
            String val = m_pos;
            IMJini.GetInstance().PutString("SERIAL", m_wholename, val).Commit();
        }
        public void CommitSerialPrev()
        {
            int len = BRAVATIXSerial.CodeLen(m_format);
            Pos = BRAVATIXSerial.NextID(m_pos, len, m_type, -m_step);
            String val = m_pos;
            IMJini.GetInstance().PutString("SERIAL", m_wholename, val).Commit();
        }

        /// <summary>
        /// Moves the position in memory only, as used by preview. Nothing is written to the ini.
        /// </summary>
        public void SerialNext()
        {
            int len = BRAVATIXSerial.CodeLen(m_format);
            String pos = BRAVATIXSerial.NextID(m_pos, len, m_type, m_step);
            Pos = pos;
        }
        public void SerialPrev()
        {
            int len = BRAVATIXSerial.CodeLen(m_format);
            String pos = BRAVATIXSerial.NextID(m_pos, len, m_type, -m_step);
            Pos = pos;
        }

        /// <summary>
        /// Digits become '#', uppercase ASCII letters become '@', and anything else is copied as
        /// is. Example: "AB-12" gives "@@-##".
        /// </summary>
        public string BuildFormatFromVal(string val)
        {
            if (val == null) { return ""; }
            char[] codes = val.ToCharArray();
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < codes.Length; i++)
            {
                char code = codes[i];
                if (code >= '0' && code <= '9') { sb.Append("#"); continue; }
                if (code >= 'A' && code <= 'Z') { sb.Append("@"); continue; }
                sb.Append(code);
            }
            return (sb.ToString());
        }


        public void FromXml(XmlNode node)
        {
            XmlNodeList nodeList = node.ChildNodes;
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlNode child = nodeList.Item(i);
                string fieldName = child.Name;
                string val = child.InnerText;
                FieldValue.SetValue(this, fieldName, val);
            }
            // A stored full key such as "SERIAL.M1.S1" is cut down to its last part, "S1", so
            // MakeSerialName can rebuild the key for the current label.
            if (Name != null && Name.StartsWith("SERIAL"))
            {
                String[] ns = Name.Split(new char[] { '.' });
                Name = ns[ns.Length - 1];
            }
        }
        public void ToXml(XmlDocument doc, XmlNode parent)
        {
            XmlElement itemRoot = doc.CreateElement("SerialInfo");
            parent.AppendChild(itemRoot);
            FieldValue.Field2Xmldoc(doc, itemRoot, this);
        }

    }
}
