// Stand-in for FgisLibV2's models (the FGIS registry client, private): the protocol as Velsabex
// builds it, and the scan file attached to it.
using FgisLibV2.Models.File;

namespace FgisLibV2.Models.Bi
{
    public class IdNameBiModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class SidNameBiModel
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public enum AddressBiType
    {
        /// <summary>Free text address (IdAddrType 2).</summary>
        Freely = 2
    }

    public class AddressBiModel
    {
        public AddressBiType IdAddrType { get; set; }
        public SidNameBiModel IdCodeOksm { get; set; }
        public bool IsUniqueAddress { get; set; }
        public string FullAddress { get; set; }
    }

    /// <summary>Consumer kinds: a person, a legal entity (ОО, an organisation, is the same), a sole trader.</summary>
    public enum ConsumerBiType
    {
        Физ = 0,
        ЮрЛицо = 1,
        ОО = ЮрЛицо,
        ИП = 2
    }

    public class ConsumerPhoneBiModel
    {
        public string Number { get; set; }
        public string? Annex { get; set; }
        public bool IsRf { get; set; }
    }

    public class ApprovedUserBiModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public IdNameBiModel Position { get; set; }
        public List<IdNameBiModel> Roles { get; set; }
    }

    public class ResearchObjInfoBiModel
    {
        public IdNameBiModel? MeasuredProperty { get; set; }
        public bool MissingMeasuredPropertyDocument { get; set; }
        public string? MeasuredPropertyText { get; set; }
        public IdNameBiModel? Mark { get; set; }
        public bool MissingMark { get; set; }
        public string? MarkText { get; set; }
        public IdNameBiModel? IdMethod { get; set; }
        public bool MissingMethodDocument { get; set; }
        public string? Method { get; set; }
        public IdNameBiModel? IdMethodik { get; set; }
        public bool MissingMethodikDocument { get; set; }
        public string? Methodik { get; set; }
        public string? FactValue { get; set; }
    }

    public class ProtocolBiModel
    {
        public int Id { get; set; }
        public int BiId { get; set; }
        public string LaboratoryRegNumber { get; set; }
        public string ProtocolNumber { get; set; }
        public DateTime ProtocolDate { get; set; }
        public DateTime ResearchStartDate { get; set; }
        public DateTime ResearchEndDate { get; set; }
        public DateTime StatementDate { get; set; }
        public DateTime ModelGetDate { get; set; }
        public ConsumerBiType ConsumerType { get; set; }
        public string ConsumerName { get; set; }
        public string? ConsumerOgrn { get; set; }
        public AddressBiModel? ConsumerAddress { get; set; }
        public List<string> ConsumerEmails { get; set; } = [];
        public List<ConsumerPhoneBiModel> ConsumerPhones { get; set; } = [];
        public int SamplesCount { get; set; }
        public FileBiModel? ProtocolScan { get; set; }
        public string FullName { get; set; }
        public List<IdNameBiModel> DocNames { get; set; } = [];
        public List<IdNameBiModel> ResearchAddress { get; set; } = [];
        public List<IdNameBiModel> Equipments { get; set; } = [];
        public List<ApprovedUserBiModel> ApprovedUsers { get; set; } = [];
        public List<ResearchObjInfoBiModel> ResearchObjInfo { get; set; } = [];
    }
}

namespace FgisLibV2.Models.File
{
    /// <summary>A file attached to a protocol (the protocol's scan).</summary>
    public class FileBiModel
    {
        public string FileName { get; set; }
        public byte[] Data { get; set; }
    }
}
