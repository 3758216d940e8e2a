// Stand-in for the absent host platform: the host's data, read at start from hostdata.json beside
// the program and put in through the stand-ins' own calls: the company list server's companies
// (QuerySupport.ServerCompanies), the varieties and the quote side's contracts the login
// initialises from, one quote per contract, and the counter's accounts with their funds, bank and
// margin and fee rates.
using System.Collections.Generic;
using System.IO;
using Flight.Base;
using Flight.Quote;
using Flight.Sdk;
using Flight.TradeCenter;
using Flight.TradeCore;
using Newtonsoft.Json;
using Ths.Sdk.FuturePro;

namespace Flight.Host
{
    internal sealed class HostData
    {
        public List<ServerCompany> Companies { get; set; }

        public List<VarietyInfo> Varieties { get; set; }

        public List<ContractInfo> Contracts { get; set; }

        /// <summary>Quotes by contract symbol.</summary>
        public Dictionary<string, QuoteInfo> Quotes { get; set; }

        public List<HostAccount> Accounts { get; set; }

        public static HostData Load(string path) => JsonConvert.DeserializeObject<HostData>(File.ReadAllText(path));

        /// <summary>Puts in everything but the quotes.</summary>
        public void PutIn()
        {
            QuerySupport.ServerCompanies.AddRange(Companies);
            foreach (var variety in Varieties)
                QuerySupport.VarietyInfos[variety.Type] = variety;
            QuerySupport.ContractInfosFromQuotes.AddRange(Contracts);
            foreach (var account in Accounts)
            {
                var state = CounterServer.GetAccount(account.Account);
                state.Deposit(account.Funds);
                state.AddBank(account.Bank, account.BankBalance, account.BankPassword);
                foreach (var rate in account.MarginRates) state.MarginRates[rate.Key] = rate.Value;
                foreach (var fee in account.Commissions) state.Commissions[fee.Key] = fee.Value;
            }
        }

        public void PutQuotes()
        {
            foreach (var quote in Quotes)
                QuoteManager.Instance.PutQuote(quote.Key, quote.Value);
        }
    }

    /// <summary>An account at the counter: its funds, the bank account signed to it and its rates by variety.</summary>
    internal sealed class HostAccount
    {
        public BrokerAccount Account { get; set; }

        public double Funds { get; set; }

        public ContractBank Bank { get; set; }

        public double BankBalance { get; set; }

        public string BankPassword { get; set; }

        /// <summary>Margin ratio by variety code (fraction of the contract value).</summary>
        public Dictionary<string, double> MarginRates { get; set; }

        /// <summary>Fee per lot by variety code.</summary>
        public Dictionary<string, double> Commissions { get; set; }
    }
}
