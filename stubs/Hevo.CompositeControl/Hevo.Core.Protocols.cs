// Stand-in for the absent host platform: the quote-server protocol (Hevo.Core.Protocols). Fields
// and their values, the replies and pushes of the quote server, the push jobs of subscriptions and
// QuoteDataCenter, the quote server itself as the module sees it. The data center answers only
// from what the host (or a test) puts in with its Put methods: realtime values, trades and price
// volume distributions per security. Nothing is fetched and nothing is made up; a request for a
// security that nothing was put in for answers with an empty reply.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Hevo.Core;

namespace Hevo.Core.Protocols
{
    public enum FieldDataType
    {
        Int32,
        Int64,
        Double,
        String,
        DateTime,
    }

    /// <summary>
    /// A quote field. Fields are equal when their ids are equal; id 0 is the bad field, which the
    /// module uses as a placeholder.
    /// </summary>
    public class Field : IEquatable<Field>
    {
        public Field(uint fieldId, string name, FieldDataType dataType)
        {
            FieldID = fieldId;
            Name = name ?? string.Empty;
            DataType = dataType;
        }

        public uint FieldID { get; }

        /// <summary>The display name, also the language key of its label.</summary>
        public string Name { get; }

        public FieldDataType DataType { get; }

        public bool IsBad => FieldID == 0;

        public bool Equals(Field other) => other is object && other.FieldID == FieldID;

        public override bool Equals(object obj) => Equals(obj as Field);

        public override int GetHashCode() => FieldID.GetHashCode();

        public override string ToString() => Name;
    }

    /// <summary>One row of a reply or a push: values of one security, at one time.</summary>
    public class DataRecord
    {
        public DataRecord(Security security, DateTime time, IDictionary<Field, FieldValue> values)
        {
            Security = security ?? Security.BadSecurity;
            Time = time;
            Values = values == null ? new Dictionary<Field, FieldValue>() : new Dictionary<Field, FieldValue>(values);
        }

        public Security Security { get; }

        public DateTime Time { get; }

        public Dictionary<Field, FieldValue> Values { get; }
    }

    /// <summary>A reply or push of the quote server: its rows in order.</summary>
    public class DataResponse
    {
        public DataResponse(IEnumerable<DataRecord> records)
        {
            Records = records == null ? new List<DataRecord>() : records.ToList();
        }

        public List<DataRecord> Records { get; }
    }

    public class DataResponseV2 : DataResponse
    {
        public DataResponseV2(IEnumerable<DataRecord> records) : base(records)
        {
        }

        /// <summary>The values a push carries per security; a later row overrides an earlier one.</summary>
        public Dictionary<Security, Dictionary<Field, FieldValue>> AsPushChanged()
        {
            var changed = new Dictionary<Security, Dictionary<Field, FieldValue>>();
            foreach (var record in Records)
            {
                if (!changed.TryGetValue(record.Security, out var values))
                {
                    values = new Dictionary<Field, FieldValue>();
                    changed.Add(record.Security, values);
                }
                foreach (var pair in record.Values)
                {
                    values[pair.Key] = pair.Value;
                }
            }
            return changed;
        }
    }

    /// <summary>The price volume distribution rows of a reply, one row per price.</summary>
    public class PriceVolumeStatusReplyData
    {
        public PriceVolumeStatusReplyData(DataResponse response)
        {
            data = response == null
                ? new List<Dictionary<Field, FieldValue>>()
                : response.Records.Select(r => new Dictionary<Field, FieldValue>(r.Values)).ToList();
        }

        public List<Dictionary<Field, FieldValue>> data { get; }
    }

    /// <summary>
    /// One subscription to the data center. Pushed is raised for each put-in that concerns its
    /// securities and fields, until Stop.
    /// </summary>
    public class DataPushJob
    {
        private readonly QuoteDataCenter _center;
        private readonly HashSet<Field> _fields;

        internal DataPushJob(QuoteDataCenter center, bool tradeHistory, IEnumerable<Security> securities, IEnumerable<Field> fields)
        {
            _center = center;
            IsTradeHistory = tradeHistory;
            Securities = new HashSet<Security>(securities.Where(s => !Security.IsNullOrBad(s)));
            _fields = new HashSet<Field>(fields ?? Enumerable.Empty<Field>());
        }

        internal bool IsTradeHistory { get; }

        public HashSet<Security> Securities { get; }

        public IEnumerable<Field> Fields => _fields;

        public bool IsRunning { get; private set; } = true;

        public event Action<DataPushJob, DataResponse> Pushed;

        public void Stop()
        {
            IsRunning = false;
            _center.Remove(this);
        }

        /// <summary>Pushes the requested fields of a record; a record with none of them is not pushed.</summary>
        internal void Push(DataRecord record)
        {
            if (!IsRunning || !record.Values.Keys.Any(_fields.Contains))
            {
                return;
            }
            var values = QuoteDataCenter.Select(record.Values, _fields, record.Time);
            Pushed?.Invoke(this, new DataResponseV2(new[] { new DataRecord(record.Security, record.Time, values) }));
        }
    }

    public static class DataPushJobExtensions
    {
        public static void Stop(this IEnumerable<DataPushJob> jobs)
        {
            foreach (var job in jobs.ToList())
            {
                job?.Stop();
            }
        }

        /// <summary>A pushed value that carries nothing, so the value already shown stays.</summary>
        public static bool IsPushNoUpdate(this double value) => double.IsNaN(value);

        public static bool IsPushNoUpdate(this string value) => value == null;
    }

    /// <summary>
    /// The quote server as the module sees it. The host or a test puts realtime values, trades and
    /// price volume distributions in; requests answer from them and subscriptions are pushed what
    /// is put in after they start.
    /// </summary>
    public class QuoteDataCenter
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Security, Dictionary<Field, FieldValue>> _realtime = new Dictionary<Security, Dictionary<Field, FieldValue>>();
        private readonly Dictionary<Security, List<DataRecord>> _trades = new Dictionary<Security, List<DataRecord>>();
        private readonly Dictionary<Security, List<Dictionary<Field, FieldValue>>> _priceVolumes = new Dictionary<Security, List<Dictionary<Field, FieldValue>>>();
        private readonly List<DataPushJob> _jobs = new List<DataPushJob>();

        /// <summary>The data center the host's protocol entry points hand out.</summary>
        public static QuoteDataCenter Instance { get; } = new QuoteDataCenter();

        /// <summary>Merges realtime values of a security and pushes them to its realtime subscriptions.</summary>
        public void PutRealtime(Security security, IDictionary<Field, FieldValue> values)
        {
            if (Security.IsNullOrBad(security) || values == null)
            {
                return;
            }
            var record = new DataRecord(security, DateTime.Now, values);
            List<DataPushJob> jobs;
            lock (_lock)
            {
                if (!_realtime.TryGetValue(security, out var held))
                {
                    held = new Dictionary<Field, FieldValue>();
                    _realtime.Add(security, held);
                }
                foreach (var pair in record.Values)
                {
                    held[pair.Key] = pair.Value;
                }
                jobs = _jobs.Where(j => !j.IsTradeHistory && j.Securities.Contains(security)).ToList();
            }
            jobs.ForEach(j => j.Push(record));
        }

        /// <summary>Appends one trade of a security and pushes it to its trade subscriptions.</summary>
        public void PutTrade(Security security, DateTime time, IDictionary<Field, FieldValue> values)
        {
            if (Security.IsNullOrBad(security) || values == null)
            {
                return;
            }
            var record = new DataRecord(security, time, values);
            List<DataPushJob> jobs;
            lock (_lock)
            {
                if (!_trades.TryGetValue(security, out var list))
                {
                    list = new List<DataRecord>();
                    _trades.Add(security, list);
                }
                list.Add(record);
                jobs = _jobs.Where(j => j.IsTradeHistory && j.Securities.Contains(security)).ToList();
            }
            jobs.ForEach(j => j.Push(record));
        }

        /// <summary>
        /// Replaces the price volume distribution of a security. Each row is one price: the price
        /// (QuoteFields.latest) with its volume, outer volume, trade count and unusual-type columns.
        /// </summary>
        public void PutPriceVolumeDistribution(Security security, IEnumerable<IDictionary<Field, FieldValue>> rows)
        {
            if (Security.IsNullOrBad(security) || rows == null)
            {
                return;
            }
            var copy = rows.Where(r => r != null).Select(r => new Dictionary<Field, FieldValue>(r)).ToList();
            lock (_lock)
            {
                _priceVolumes[security] = copy;
            }
        }

        /// <summary>The held realtime values of the requested fields; no rows when nothing is held.</summary>
        public Task<DataResponseV2> RequestRealtimeV2(Security security, IEnumerable<Field> fields)
        {
            var records = new List<DataRecord>();
            lock (_lock)
            {
                if (!Security.IsNullOrBad(security) && _realtime.TryGetValue(security, out var held))
                {
                    records.Add(new DataRecord(security, DateTime.Now, Select(held, fields, DateTime.Now)));
                }
            }
            return Task.FromResult(new DataResponseV2(records));
        }

        /// <summary>
        /// The held trades of a security, oldest first, with the requested fields. Start skips that
        /// many of the oldest trades; a count of 0 or less means all the rest.
        /// </summary>
        public Task<DataResponseV2> RequestTradeHistoryV2(Security security, int start, int count, IEnumerable<Field> fields)
        {
            var records = new List<DataRecord>();
            lock (_lock)
            {
                if (!Security.IsNullOrBad(security) && _trades.TryGetValue(security, out var list))
                {
                    var rows = list.Skip(Math.Max(0, start));
                    if (count > 0)
                    {
                        rows = rows.Take(count);
                    }
                    records.AddRange(rows.Select(r => new DataRecord(r.Security, r.Time, Select(r.Values, fields, r.Time))));
                }
            }
            return Task.FromResult(new DataResponseV2(records));
        }

        /// <summary>The held distribution rows, whole: a row is only meaningful with all its columns.</summary>
        internal Task<DataResponseV2> RequestPriceVolumeDistribution(Security security)
        {
            var records = new List<DataRecord>();
            lock (_lock)
            {
                if (!Security.IsNullOrBad(security) && _priceVolumes.TryGetValue(security, out var rows))
                {
                    records.AddRange(rows.Select(r => new DataRecord(security, DateTime.Now, r)));
                }
            }
            return Task.FromResult(new DataResponseV2(records));
        }

        internal DataPushJob Subscribe(bool tradeHistory, IEnumerable<Security> securities, IEnumerable<Field> fields)
        {
            var job = new DataPushJob(this, tradeHistory, securities ?? Enumerable.Empty<Security>(), fields);
            lock (_lock)
            {
                _jobs.Add(job);
            }
            return job;
        }

        internal void Remove(DataPushJob job)
        {
            lock (_lock)
            {
                _jobs.Remove(job);
            }
        }

        /// <summary>The values of the requested fields; the date_time field, if asked for, is the row's time.</summary>
        internal static Dictionary<Field, FieldValue> Select(IDictionary<Field, FieldValue> values, IEnumerable<Field> fields, DateTime time)
        {
            var selected = new Dictionary<Field, FieldValue>();
            foreach (var field in fields ?? Enumerable.Empty<Field>())
            {
                if (field == null || selected.ContainsKey(field))
                {
                    continue;
                }
                if (values.TryGetValue(field, out var value))
                {
                    selected.Add(field, value);
                }
                else if (field.Equals(QuoteFields.date_time))
                {
                    selected.Add(field, new FieldValue(time));
                }
            }
            return selected;
        }
    }
}
