// Stand-in for the absent host platform: display texts of the condition-order fields
// (Flight.Sdk.CondiOrderData) and the usage report of the trade center (CbasControl). The texts
// are the host's own labels for its order types, offsets and validity periods.
using System;
using System.Collections.Generic;
using System.Linq;
using Flight.Base;
using Flight.Sdk.Condition;
using Hevo.Cbas;

namespace Flight.Sdk
{
    public static class CondiOrderData
    {
        private static readonly int[] ValidDays = { 1, 2, 3, 5, 7, 10, 15, 30 };

        /// <summary>The validity text of a number of days: 1 is the current day only.</summary>
        public static string GetValidDay(int days) => days <= 1 ? "当日有效" : $"{days}日有效";

        /// <summary>The number of days a validity text stands for; unknown text means the current day.</summary>
        public static int GetValidDay(string text)
        {
            if (string.IsNullOrWhiteSpace(text) || text == "当日有效") return 1;
            var digits = new string(text.TakeWhile(char.IsDigit).ToArray());
            return int.TryParse(digits, out int days) && days > 0 ? days : 1;
        }

        public static List<string> GetValidDaysItems() => ValidDays.Select(GetValidDay).ToList();

        public static string GetOrderType(OrderType orderType) => orderType.GetEnumDescription();

        /// <summary>The order type a label names; "指定价" is a limit price, an unknown label the counterparty price.</summary>
        public static OrderType GetOrderType(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return OrderType.Cpt;
            if (text.StartsWith("指定价", StringComparison.Ordinal)) return OrderType.Limit;
            foreach (OrderType type in Enum.GetValues(typeof(OrderType)))
            {
                if (type.GetEnumDescription() == text) return type;
            }
            return OrderType.Cpt;
        }

        public static string GetOffset(Offset offset) => offset.GetEnumDescription();
    }
}

namespace Flight.TradeCenter
{
    /// <summary>Usage reports raised anywhere in the trade center, kept with the host's other reports.</summary>
    public static class CbasControl
    {
        public static void SendActionAnywhere(int id, string plate, CbasKeyInput keyInput = null, CbasMouseInput mouseInput = default(CbasMouseInput),
            CbasBurying burying = CbasBurying.Default, object extra = null, params string[] content)
        {
            var text = new List<string> { plate };
            if (content != null) text.AddRange(content);
            Flight.Sdk.CbasCenter.SendCbas(id, default(Flight.Sdk.FKeyInput), default(Flight.Sdk.FMouseInput), text.ToArray());
        }
    }
}

namespace Hevo.Sdk
{
    /// <summary>Login state of a multi-account row, shown as an int.</summary>
    public enum UserStatus
    {
        Log_In, Loging_In, Been_In,
    }
}

namespace Flight.TradeCore.Base
{
    /// <summary>The host's window base: finds the window an element is shown in.</summary>
    public class BaseWindow : System.Windows.Window
    {
        public static BaseWindow GetParentWindow(System.Windows.DependencyObject element)
            => element == null ? null : System.Windows.Window.GetWindow(element) as BaseWindow;
    }

    public static class WindowsApi
    {
        /// <summary>Reads an INI value into the buffer, as the Windows call of the same name does; returns its length.</summary>
        public static int GetPrivateProfileString(string section, string key, string defaultValue, System.Text.StringBuilder buffer, int size, string filePath)
        {
            string value = Hevo.Util.IniHelpers.GetPrivateProfileString(section, key, defaultValue, filePath) ?? string.Empty;
            if (value.Length >= size) value = value.Substring(0, Math.Max(0, size - 1));
            buffer.Clear().Append(value);
            return value.Length;
        }
    }
}
