/*
 * Finds futures companies by fetching a list of names from a web endpoint and matching them
 * against the locally loaded CompanyCollection. GetFromUrl downloads and parses the JSON. Search
 * filters names by substring and can drop Normal companies; SearchAll maps every fetched name;
 * SearchByID picks from SearchAll's result by ID. Each call fetches the list again, and a null
 * result means empty input, a failed fetch or no data.
 */
using Flight.Base;
using Flight.Company;
using Flight.Util;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Flight.FutureTrader.Controls
{
    public class SearchCompany
    {

        public static async Task<List<ICompany>> Search(string companyName, bool includeNormal = false)
        {
            // Blank input and the bare words for futures return null rather than matching.
            if (string.IsNullOrWhiteSpace(companyName) || companyName == "期" || companyName == "货" || companyName == "期货")
                return null;
            var coms = await GetFromUrl();


            if (coms == null || coms.Count == 0)
                return null;

            // FindAll returns an empty list, never null, so no match yields an empty result list
            // rather than null.
            var companies = coms.FindAll(x => x.Contains(companyName));
            if (companies == null)
                return null;

            List<ICompany> tmp = new List<ICompany>();
            foreach (var item in companies)
            {
                // Each fetched name maps to the first local company whose name contains it. Names
                // with no local match are skipped, and two names that match the same company add
                // it twice.
                var com = CompanyCollection.Companies.Find(x => x.CompanyName.Contains(item));
                if (com == null)
                    continue;
                // Normal companies are kept only when includeNormal is true.
                if (com.CompanyType == CompanyType.Normal && !includeNormal)
                    continue;
                tmp.Add(com);
            }
            return tmp;
        }


        public static async Task<ICompany> SearchByID(string companyID)
        {
            var coms = await SearchAll();
            if (coms == null)
                return null;
            // Matches against the IDs of local companies, not the ID sent by the server.
            return coms.Find(x => x.CompanyID == companyID);
        }


        public static async Task<List<ICompany>> SearchAll()
        {
            var coms = await GetFromUrl();
            if (coms == null || coms.Count == 0)
                return null;

            List<ICompany> tmp = new List<ICompany>();
            foreach (var item in coms)
            {
                var com = CompanyCollection.Companies.Find(x => x.CompanyName.Contains(item));
                if (com == null)
                    continue;

                tmp.Add(com);
            }
            return tmp;
        }

        public static async Task<List<string>> GetFromUrl()
        {
            try
            {

                var text = await new FlightHttpRequest().get("http://futures.example/future/company");
                // The response body is read from text.@string and deserialized into ServerResult,
                // whose LIST entries supply the names.
                var serverResult = new JsonCovert().GetObjectByClass<ServerResult>(text.@string);
                if (serverResult == null || serverResult.ListItem == null)
                    return null;

                return serverResult.ListItem.Select(x => x.Name).ToList();
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "查询期货公司");
                return null;
            }
        }

        public class ServerResult
        {
            [JsonProperty("LIST")]
            public List<ServerCompany> ListItem { set; get; }

            public string SUCCESSMSG { set; get; }

            public int SUCCESSCODE { set; get; }
        }

        public class ServerCompany
        {

            [JsonProperty("ID")]
            public string ID { get; set; }

            [JsonProperty("NAME")]
            public string Name { get; set; }


            /// <summary>
            /// Filled from the JSON key COMPANYMAKER.
            /// </summary>
            [JsonProperty("COMPANYMAKER")]
            public string CompanyMark { get; set; }
        }
    }
}
