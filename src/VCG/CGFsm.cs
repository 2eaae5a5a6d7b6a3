namespace VCG
{
    /// <summary>
    /// An int state machine. The names are the states' names in order, for the analytics events.
    /// </summary>
    public class CGFsm
    {
        private readonly string[] m_stateNames;
        private int m_state;

        public CGFsm(params string[] _stateNames)
        {
            m_stateNames = _stateNames;
        }

        public void SetState(int _state)
        {
            m_state = _state;
        }

        public int GetState()
        {
            return m_state;
        }

        public string GetStateName()
        {
            return m_stateNames[m_state];
        }
    }
}
