/*
 * Holds one row of a kind list for WPF binding: kind, type, market and price unit strings, an Edit
 * visibility and a default lot count. Only Edit and DefaultOrderLotsNum raise PropertyChanged, and
 * each raises it only when the new value differs from the stored one.
 */
using System;
using System.Windows;

namespace Flight.FutureTrader
{    
    class KindListItem : System.ComponentModel.INotifyPropertyChanged
    {
        private String _kind;

        private String _type;
        private String _market;

        private String _priceUnit;

        private Visibility _edit;

        // 最小默认手数
        private int _defaultOrderLotsNum;

        /// <summary>
        /// Kind, Type, Market and PriceUnit are plain get/set and raise no change event, so a
        /// binding shows whatever value it read most recently.
        /// </summary>
        public String Kind
        {
            get { return _kind; }
            set { _kind = value; }
        }

        public String Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public String Market
        {
            get { return _market; }
            set { _market = value; }
        }

        public String PriceUnit
        {
            get { return _priceUnit; }
            set { _priceUnit = value; }
        }

        public Visibility Edit
        {
            get { return _edit; }

            set
            {
                // The equality check means setting the same Visibility twice raises no second
                // notification.
                if (value != _edit)
                {
                    _edit = value;
                    NotifyPropertyChanged("Edit");
                }                
            }
        }

        public Int32 DefaultOrderLotsNum
        {
            get { return _defaultOrderLotsNum; }
            set
            {
                if (value != _defaultOrderLotsNum)
                {
                    _defaultOrderLotsNum = value;
                    NotifyPropertyChanged("DefaultOrderLotsNum");
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers pass the property name explicitly; called with no argument, CallerMemberName
        /// supplies the caller's member name. With no subscribers the null check makes this a
        /// no-op.
        /// </summary>
        void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = "")
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
