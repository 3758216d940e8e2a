/*
 * Hosts a KeyBoardOrderControl, created with argument 1, as a Widget's content, and disposes that
 * control when the widget is disposed; Dispose also suppresses finalization.
 */
using System;
using System.Windows.Controls;
using Flight.Base;
using Flight.FutureTrader.Controls;
using Privotec.Interface;

namespace Flight.FutureTrader
{
    public class KeyBoardOrderWidget : Widget, IDisposable
    {
        private KeyBoardOrderControl _keyboardControl;

        public KeyBoardOrderWidget()
        {
            _keyboardControl = new KeyBoardOrderControl(1);
            this.Content = _keyboardControl;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            _keyboardControl?.Dispose();
        }
    }
}
