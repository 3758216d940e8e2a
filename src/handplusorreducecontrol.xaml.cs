/*
 * Edits one hand plus/reduce entry (direction, hand count and key) held in the shared
 * HandPlusOrReduces list. The constructor fixes the order kind to Plus, bounds the hand box with
 * SetMaxAndMin(999999, 1) and loads fields only when an entry is passed. Init then wires the
 * handlers, and UpdateConfig registers the entry before the same object is given to
 * SetParentKeyboardConfig. Each edit to the direction, hand count or key writes into the entry and
 * saves at once. Keys are captured through TxtKey_PreviewKeyDown, and a clashing key is cleared
 * when focus leaves. Deleting removes the entry, saves and calls DeleteKeyInputControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Input.StylusPlugIns;

namespace Flight.FutureTrader
{
    /// <summary>
    /// HandPlusOrReduceControl.xaml 的交互逻辑
    /// </summary>
    public partial class HandPlusOrReduceControl : BaseKeyControl
    {
        Privotec.Interface.HandPlusOrReduce _handPlusOrReduce = new Privotec.Interface.HandPlusOrReduce();

        public HandPlusOrReduceControl(Privotec.Interface.HandPlusOrReduce handPlusOrReduce)
        {
            // The kind is Plus for every entry, whatever its direction; the direction itself is
            // kept in HandPlusOrReduceEnum.
            _keyBoardOrderEnum = Privotec.Interface.KeyBoardOrder.Plus;
            InitializeComponent();
            baselinePositionCtl.SetMaxAndMin(999999, 1);

            // With null, the new default entry is kept and the controls keep their XAML values.
            // UpdateConfig then adds this default entry to the shared list.
            if (handPlusOrReduce != null)
            {
                _handPlusOrReduce = handPlusOrReduce;
                // The SelectionChanged handler is not attached yet, so loading the value does not
                // trigger a save.
                this.cbHandPlusOrReduce.SelectedValue = Convert.ToInt32(handPlusOrReduce.HandPlusOrReduceEnum);
                baselinePositionCtl.Text = handPlusOrReduce.Hands.ToString();
                this.txtKey.Text = handPlusOrReduce.Key;
            }
            Init();
            SetParentKeyboardConfig(_handPlusOrReduce);
            this.Loaded += HandPlusOrReduceControl_Loaded;
        }

        private void HandPlusOrReduceControl_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Input.Keyboard.Focus(this.txtKey.KeyBoardInputTextBox);
        }

        private void Init()
        {
            System.Windows.Input.InputMethod.SetIsInputMethodEnabled(txtKey, false);

            cbHandPlusOrReduce.SelectionChanged += CbHandPlusOrReduce_SelectionChanged;
            txtKey.KeyBoardInputTextBox.PreviewKeyDown += TxtKey_PreviewKeyDown;
            txtKey.KeyBoardInputTextBox.LostKeyboardFocus += TxtKey_LostKeyboardFocus;
            txtKey.KeyBoardInputTextBox.TipMessage = "键值冲突,请重新设置";
            txtKey.SetMarkContent("请输入键值");
            baselinePositionCtl.TextBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
            UpdateConfig();
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txtHand = (sender as System.Windows.Controls.TextBox);
            int hand;
            // Only a whole number updates Hands. Text like "" or "2.5" keeps the previous count
            // and saves nothing, and this parse does not itself apply the 1–999999 range.
            if (int.TryParse(txtHand.Text, out hand))
            {
                _handPlusOrReduce.Hands = hand;
                Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
            }
        }

        private void TxtKey_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var txtKey = sender as System.Windows.Controls.TextBox;
            // Leaving with the stored key unchanged, e.g. still "F3", returns without saving.
            if (txtKey.Text.Equals(_handPlusOrReduce.Key))
            {
                return;
            }
            // If IsKeyRepeat reports the key is in use, the entry is saved with an empty key
            // instead of a duplicate.
            if (IsKeyRepeat(txtKey.Text))
            {
                txtKey.Text = string.Empty;
            }
            _handPlusOrReduce.Key = txtKey.Text;
            Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
        }

        private void UpdateConfig()
        {
            var sourceHandPlusOrReduces = Privotec.Sdk.KeyBoradTradeManager.KeyBoardOrderKeys.HandPlusOrReduces;
            // Contains prevents a second copy of the same entry object when the control is rebuilt
            // for an entry already in the list.
            if (!sourceHandPlusOrReduces.Contains(_handPlusOrReduce))
            {
                sourceHandPlusOrReduces.Add(_handPlusOrReduce);
                Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
            }
        }

        private void CbHandPlusOrReduce_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as System.Windows.Controls.ComboBox;

            // SelectedValue holds the enum's integer, which Enum.Parse accepts as a numeric
            // string.
            _handPlusOrReduce.HandPlusOrReduceEnum = (Privotec.Interface.HandPlusOrReduceType)Enum.Parse(typeof(Privotec.Interface.HandPlusOrReduceType), comboBox.SelectedValue.ToString());

            Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
        }

        private void iconDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var sourceHandPlusOrReduces = Privotec.Sdk.KeyBoradTradeManager.KeyBoardOrderKeys.HandPlusOrReduces;
            // The save and DeleteKeyInputControl run even when the entry was not in the list.
            if (sourceHandPlusOrReduces.Contains(_handPlusOrReduce))
            {
                sourceHandPlusOrReduces.Remove(_handPlusOrReduce);
            }
            Privotec.Sdk.KeyBoradTradeManager.SaveKeyBoardOrderKeysConfig();
            DeleteKeyInputControl();
        }
    }
}
