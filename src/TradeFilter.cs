/*
 * Throttles requests to change the application's current contract. Accepted codes are pushed onto
 * a stack, and a 500 timer tick sends only the most recently pushed one while discarding the rest.
 * The first code after an idle period is sent at once, and the timer stops itself on the first
 * tick that finds the stack empty.
 */
using Flight.Base;
using System.Collections.Generic;
using System.Timers;
using Jalsavan.Sdk;

namespace Flight.FutureTrader
{
    public class TradeFilter
    {
        Timer timer = null;
        /// <summary>
        /// Pop returns the newest code, so only the latest request survives.
        /// </summary>
        Stack<Code_F> codes = new Stack<Code_F>();
        object objLock = new object();
        public TradeFilter()
        {
            timer = new Timer(500);
            timer.Elapsed += Timer_Elapsed;
            timer.Enabled = false;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {

            if (codes.Count == 0)
            {
                timer.Enabled = false;
                return;
            }

            Code_F code = null;
            lock (objLock)
            {
                // Clearing under the same lock drops the older pending codes, so pushes of A, B, C
                // between ticks send C only.
                code = codes.Pop();
                codes.Clear();
            }

           SendApplicationCode(code);
        }


        public void AddApplicationCode(Code_F code)
        {
            // Codes that are empty, equal to the current main contract, or an option or arbitrage
            // product the trade side does not support are never queued.
            if (code == null || string.IsNullOrEmpty(code.InstrumentId))
            {
                return;
            }

            //主合约
            if (code.InstrumentId == UserManger.Current.MainCode.InstrumentId)
            {
                return;
            }

            if (code.ProductClass == ProductClass.Option && !TradeHelper.SupportOption(null))
            {
                return;
            }

            if (code.ProductClass == ProductClass.Arbitrage && !TradeHelper.SupportArbitrage(null))
            {
                return;
            }

            lock (objLock)
            {
                codes.Push(code);
            }

            if (!timer.Enabled)
            {
                timer.Enabled = true;
                // Calls the handler directly when starting, so an idle filter sends the first code
                // immediately instead of waiting 500.
                Timer_Elapsed(null,null);
            }

        }

        void SendApplicationCode(Code_F code)
        {
            if (code==null)
            {
                return;
            }

            // IsNeedSendParent is false, so the change is applied through SetApplicationCode
            // without that flag set.
            var args = new MainCodeArgs { newCode = code, IsNeedSendParent = false };

            UserManger.Current.SetApplicationCode(args);

        }


    }
}
