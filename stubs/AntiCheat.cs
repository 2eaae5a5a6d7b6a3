// Stand-in for the Anti-Cheat Toolkit's obscured types (CodeStage.AntiCheat.ObscuredTypes): each
// holds its value plainly (this stand-in hides nothing) and converts to and from the plain type.
using System.Text.Json.Serialization;

namespace CodeStage.AntiCheat.ObscuredTypes
{
    public struct ObscuredInt
    {
        /// <summary>
        /// The toolkit keeps this value encrypted with a key and can report memory tampering to its
        /// cheating detector, but this stub does neither, so a changed value goes unnoticed.
        /// </summary>
        [JsonInclude] private int m_value;

        public static implicit operator ObscuredInt(int _value) { return new ObscuredInt { m_value = _value }; }
        public static implicit operator int(ObscuredInt _value) { return _value.m_value; }
        public static ObscuredInt operator ++(ObscuredInt _value) { return _value.m_value + 1; }
        public static ObscuredInt operator --(ObscuredInt _value) { return _value.m_value - 1; }
        public override string ToString() { return m_value.ToString(); }
    }

    public struct ObscuredFloat
    {
        [JsonInclude] private float m_value;

        public static implicit operator ObscuredFloat(float _value) { return new ObscuredFloat { m_value = _value }; }
        public static implicit operator float(ObscuredFloat _value) { return _value.m_value; }
        public override string ToString() { return m_value.ToString(); }
    }

    public struct ObscuredBool
    {
        [JsonInclude] private bool m_value;

        public static implicit operator ObscuredBool(bool _value) { return new ObscuredBool { m_value = _value }; }
        public static implicit operator bool(ObscuredBool _value) { return _value.m_value; }
        public override string ToString() { return m_value.ToString(); }
    }

    public struct ObscuredLong
    {
        [JsonInclude] private long m_value;

        public static implicit operator ObscuredLong(long _value) { return new ObscuredLong { m_value = _value }; }
        public static implicit operator long(ObscuredLong _value) { return _value.m_value; }
        public override string ToString() { return m_value.ToString(); }
    }
}
