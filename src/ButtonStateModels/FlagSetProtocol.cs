namespace ButtonStateModels
{
    /// <summary>
    /// Holds three independent flags and builds no bytes itself.
    /// </summary>
    class FlagSetProtocol
    {
        private bool _flagOne;
        
        public bool GetFlagOne()
        {
            return _flagOne;
        }
        
        public void SetFlagOne(bool e)
        {
            _flagOne = e;
        }
        
        private bool _flagTwo;
        
        public bool GetFlagTwo()
        {
            return _flagTwo;
        }
        
        public void SetFlagTwo(bool e)
        {
            _flagTwo = e;
        }
        
        private bool _flagThree;
        
        public bool GetFlagThree()
        {
            return _flagThree;
        }
        
        public void SetFlagThree(bool e)
        {
            _flagThree = e;
        }
    }
    
}
