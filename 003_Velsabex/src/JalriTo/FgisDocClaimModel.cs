/*
 * Extends the claim document with FGIS submission data: protocol type, phone, scan folder,
 * protocol presence flag, laboratory registration number and number mask.
 */
using JalriTo.Documents;
using JalriTo.Fgis;
using System.ComponentModel.DataAnnotations;

namespace JalriTo;

public class FgisDocClaimModel : DocClaimModel
{

    public FgisProtocolType ProtocolType { get; set; }

   
    public string FgisPhone { get; set; }


    public string? PathToScanProtocols { get; set; }

    public bool HasProtocol { get; set; }

    public string LaboratoryRegNumber { get; set; }

    public string NumberMask { get; set; }
}
