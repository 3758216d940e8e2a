/*
 * A popup keypad that shuffles its keys on each build: the digits 0 to 9 fill row 0, and the
 * letters A to Z fill rows 1 to 3 in a random order. One click handler on the grid turns the DEL,
 * AC and confirm keys into the Delete, Clear and Confirm events. The A/a key flips letter case,
 * and any other key raises Input with the clicked button as the source, leaving the caller to read
 * the pressed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Flight.Sdk;

namespace Flight.FutureTrader.Controls
{
    /// <summary>
    /// 交易区虚拟键盘
    /// </summary>
    public partial class SoftKeyBoard : Popup
    {
        public event EventHandler Delete;
        public event EventHandler Clear;
        public event EventHandler Confirm;
        public event KeyBoardInputEventHandler Input;
        public delegate void KeyBoardInputEventHandler(object sender, RoutedEventArgs e);
        /// <summary>
        /// The optional title is shown in the keyboard header; null leaves it empty.
        /// </summary>
        public SoftKeyBoard(string inputTitle = null)
        {
            this.InitializeComponent();
            Init();
            FullKeyboardTitle.Text = inputTitle;
        }

        /// <summary>
        /// 绘制软键盘
        /// </summary>
        private void Init()
        {
            // Digits go to columns 0 to 9 of row 0 in shuffled order.
            List<int> randomA = RandomSortList<int>(Enumerable.Range(0, 10).ToList());
            int count = randomA.Count();
            for (int i = 0; i < count; i++)
            {
                Button button = new Button() { Content = randomA[i].ToString() };
                button.Style = Theme.CurrentResources["btnNum"] as Style;
                ButtonGrid.AddChild(button, i, 0, 1, 1);
            }

            // Codes 65 to 90 are the letters A to Z; after shuffling they fill 10, 10 and 6 keys
            // in rows 1 to 3.
            List<int> randomB = RandomSortList<int>(Enumerable.Range(65, 26).ToList());

            for (int i = 0; i < 10; i++)
            {
                Button button = new Button() { Content = Convert.ToChar(randomB[0 + i]).ToString() };
                button.Style = Theme.CurrentResources["btnNum"] as Style;
                ButtonGrid.AddChild(button, i, 1, 1, 1);
            }
            for (int i = 0; i < 10; i++)
            {
                Button button = new Button() { Content = Convert.ToChar(randomB[10 + i]).ToString() };
                button.Style = Theme.CurrentResources["btnNum"] as Style;
                ButtonGrid.AddChild(button, i, 2, 1, 1);
            }
            for (int i = 0; i < 6; i++)
            {
                Button button = new Button() { Content = Convert.ToChar(randomB[20 + i]).ToString() };
                button.Style = Theme.CurrentResources["btnNum"] as Style;
                ButtonGrid.AddChild(button, i, 3, 1, 1);
            }
        }
        /// <summary>
        /// 点击任一软键盘按钮，将按钮中的值赋予主文本框
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonGrid_Click(object sender, RoutedEventArgs e)
        {
            // Uses OriginalSource, the clicked button, and matches its text to choose the action.
            Button button = (Button)e.OriginalSource;
            if ((string)button.Content == "DEL")
            {
                this.Delete?.Invoke(sender, e);
            }
            else if ((string)button.Content == "AC")
            {
                this.Clear?.Invoke(sender, e);
            }
            else if ((string)button.Content == "确认")
            {
                this.Confirm?.Invoke(sender, e);
                // Confirm closes the keyboard after the handlers run.
                this.IsOpen = false;
            }
            else if ((string)button.Content == "A/a")
            {
                // Grid children from index 14 onward flip case: a first character above 'Z' is
                // lower case and becomes upper, anything else is lowered, and digits stay as they
                // are.
                int btnCount = ButtonGrid.Children.Count;
                for (int i = 14; i < btnCount; i++)
                {
                    Button btn = ButtonGrid.Children[i] as Button;
                    string str = btn.Content as string;

                    btn.Content = str[0] > 'Z' ? str.ToUpper() : str.ToLower();
                }
            }
            else
                this.Input?.Invoke(sender, e);
        }

        /// <summary>
        /// 打乱数字或字母顺序
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ListT"></param>
        /// <returns></returns>
        public List<T> RandomSortList<T>(List<T> ListT)
        {
            List<T> newList = new List<T>();
            using (RNGCryptoServiceProvider random = new RNGCryptoServiceProvider())
            {
                byte[] bytes = new byte[4];
                foreach (T item in ListT)
                {
                    random.GetBytes(bytes);
                    int index = (int)(BitConverter.ToUInt32(bytes, 0) % (uint)(newList.Count + 1));
                    newList.Insert(index, item);
                }
            }
            return newList;
        }
    }
}
