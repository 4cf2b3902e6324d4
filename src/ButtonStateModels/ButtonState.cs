namespace ButtonStateModels
{
    /// <summary>
    /// The button state a 900U reports: a press was read, and whether it was OK or Fn.
    /// </summary>
    class ButtonState
    {
        private bool _pressed;
        
        public bool GetPressed()
        {
            return _pressed;
        }
        
        public void SetPressed(bool e)
        {
            _pressed = e;
        }
        
        private bool _okPressed;
        
        public bool GetOkPressed()
        {
            return _okPressed;
        }
        
        public void SetOkPressed(bool e)
        {
            _okPressed = e;
        }
        
        private bool _fnPressed;
        
        public bool GetFnPressed()
        {
            return _fnPressed;
        }
        
        public void SetFnPressed(bool e)
        {
            _fnPressed = e;
        }
    }
    
}
