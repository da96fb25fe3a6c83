// Stand-in for FgisLibV2's client (the FGIS registry client, private; the registry can't be reached
// from here). It asks for each laboratory's token through the caller's callback as the real client
// does, remembers the laboratories skipped, and records each created and sent protocol as a JSON file
// in LocalApplicationData/Velsabex/fgis instead of posting it.
using FgisLibV2.Models.Bi;
using FgisLibV2.Models.Protocol;
using Newtonsoft.Json;
using NLog;

namespace FgisLibV2
{
    public class FgisGetTokenArgs(string laboratoryRegNumber)
    {
        public string LaboratoryRegNumber { get; } = laboratoryRegNumber;
        public string? Token { get; set; }
        /// <summary>Set by the callback when there is no token for this laboratory.</summary>
        public bool Skip { get; set; }
    }

    public class FgisBiApi(string host, Func<FgisGetTokenArgs, Task> getToken, Logger log)
    {
        private readonly Dictionary<string, FgisSession> _sessions = new();
        private readonly HashSet<string> _skipped = new();

        public string Host { get; } = host;

        public void ClearSkippedLaboratoryRegNumbers() => _skipped.Clear();

        /// <summary>
        /// The laboratory's session and the protocol to create; null when the laboratory has no
        /// token (the callback skipped it, now or earlier).
        /// </summary>
        public async Task<Tuple<FgisSession, ProtocolBiModel>?> MakeProtocolAsync(ProtocolBiModel protocol)
        {
            var regNumber = protocol.LaboratoryRegNumber;
            if (_skipped.Contains(regNumber))
                return null;
            if (!_sessions.TryGetValue(regNumber, out var session))
            {
                var args = new FgisGetTokenArgs(regNumber);
                await getToken(args);
                if (args.Skip || string.IsNullOrWhiteSpace(args.Token))
                {
                    _skipped.Add(regNumber);
                    log.Info($"ФГИС {Host}: для лаборатории {regNumber} нет токена");
                    return null;
                }
                _sessions[regNumber] = session = new FgisSession(regNumber, args.Token!, new FgisApi(new ProtocolsApi(Host, regNumber, log)));
            }
            return Tuple.Create(session, protocol);
        }
    }

    /// <summary>One laboratory's connection to the registry.</summary>
    public class FgisSession(string laboratoryRegNumber, string token, FgisApi api)
    {
        public string LaboratoryRegNumber { get; } = laboratoryRegNumber;
        public string Token { get; } = token;
        public FgisApi Api { get; } = api;
    }

    public class FgisApi(ProtocolsApi protocols)
    {
        public ProtocolsApi Protocols { get; } = protocols;
    }

    /// <summary>Protocols of one laboratory, kept as protocol_{id}.json files.</summary>
    public class ProtocolsApi(string host, string laboratoryRegNumber, Logger log)
    {
        private static readonly object Lock = new();

        public static string Folder => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Velsabex", "fgis");

        /// <summary>Records the protocol as a draft with the next free id.</summary>
        public Task<ProtocolCreateResult> CreateAsync(ProtocolBiModel protocol)
        {
            lock (Lock)
            {
                Directory.CreateDirectory(Folder);
                var id = Directory.GetFiles(Folder, "protocol_*.json")
                    .Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f).Substring(9), out var n) ? n : 0)
                    .DefaultIfEmpty().Max() + 1;
                Save(new ProtocolRecord { Id = id, Host = host, LaboratoryRegNumber = laboratoryRegNumber, Created = DateTime.Now, Protocol = protocol });
                log.Info($"ФГИС {host}: черновик протокола {protocol.ProtocolNumber} записан как #{id} в {Folder}");
                return Task.FromResult(new ProtocolCreateResult { Id = id });
            }
        }

        /// <summary>Marks the recorded draft as sent now.</summary>
        public Task<ProtocolSendResult> SendAsync(int id)
        {
            lock (Lock)
            {
                var file = FileOf(id);
                if (!File.Exists(file))
                    throw new Utils.FgisException($"Черновик протокола #{id} не найден");
                var record = JsonConvert.DeserializeObject<ProtocolRecord>(File.ReadAllText(file))!;
                if (record.LaboratoryRegNumber != laboratoryRegNumber)
                    throw new Utils.FgisException($"Протокол #{id} принадлежит лаборатории {record.LaboratoryRegNumber}");
                record.SendDate = DateTime.Now;
                Save(record);
                return Task.FromResult(new ProtocolSendResult { Id = id, SendDate = record.SendDate });
            }
        }

        private static string FileOf(int id) => Path.Combine(Folder, $"protocol_{id}.json");

        private static void Save(ProtocolRecord record)
            => File.WriteAllText(FileOf(record.Id), JsonConvert.SerializeObject(record, Formatting.Indented));
    }
}

namespace FgisLibV2.Models.Protocol
{
    /// <summary>What a protocol file holds.</summary>
    public class ProtocolRecord
    {
        public int Id { get; set; }
        public string Host { get; set; }
        public string LaboratoryRegNumber { get; set; }
        public DateTime Created { get; set; }
        public DateTime? SendDate { get; set; }
        public ProtocolBiModel Protocol { get; set; }
    }

    public class ProtocolCreateResult
    {
        public int? Id { get; set; }
    }

    public class ProtocolSendResult
    {
        public int Id { get; set; }
        public DateTime? SendDate { get; set; }
    }
}

namespace FgisLibV2.Utils
{
    public class FgisException(string message) : Exception(message);
}
