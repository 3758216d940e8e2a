// Stand-in for the absent host platform: what a custom trading widget offers the host's widget
// frame. The entries of its settings menu (DiyMenuItem, shared by both host generations), the
// widget's saved configuration (IDiyConfig), and the board type of the three-key order board.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Hevo.Interface
{
    /// <summary>An entry of a widget's settings menu: clicking it runs the action.</summary>
    public class DiyMenuItem : MenuItem
    {
        private readonly Action _action;

        public DiyMenuItem(string header, bool isChecked, Action action, object icon = null)
        {
            Header = header;
            IsChecked = isChecked;
            Icon = icon;
            _action = action;
        }

        protected override void OnClick()
        {
            base.OnClick();
            _action?.Invoke();
        }
    }

    /// <summary>A widget that puts entries into the frame's settings menu.</summary>
    public interface IDiyMenuItemSettable
    {
        List<DiyMenuItem> MenuItems { get; }
    }
}

namespace Privotec.Interface
{
    public interface IDiyMenuItemSettable : Hevo.Interface.IDiyMenuItemSettable
    {
    }

    /// <summary>A widget whose settings the frame saves with the layout and gives back when it is restored.</summary>
    public interface IDiyConfig
    {
        string GetConfig();

        void SetConfig(string config);
    }

    public enum TradeBoardType
    {
        Undefined,
        ThreeKeyboard,
        Traditional,
    }

    /// <summary>An order board that can be switched between the three-key and the traditional layout.</summary>
    public interface IThreeKeyBoardCustomBoardSettable
    {
        TradeBoardType boardType { get; set; }
    }
}
